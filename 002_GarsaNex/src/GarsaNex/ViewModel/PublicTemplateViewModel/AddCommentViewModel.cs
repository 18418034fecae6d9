using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.PublicTemplateViewModel
{
    /// <summary>
    /// The add-comment dialog shows the text that ties a comment on the community page to the
    /// template, "Name (#id#)".
    /// </summary>
    class AddCommentViewModel : ViewModelBase
    {
        public AddCommentViewModel(string content)
        {
            Content = content;
        }

        public string Content { get; private set; }
    }
}
