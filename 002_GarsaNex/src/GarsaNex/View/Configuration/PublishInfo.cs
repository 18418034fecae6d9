using OSOT.CloudTemplate;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// What the publish worker of the Templates page sends: the template's info, its type and the
    /// path of its file.
    /// </summary>
    public class PublishInfo
    {
        public TemplateInfo Info { get; set; }
        public OSOT.Common.TemplateType Type { get; set; }
        public string Path { get; set; }
    }
}
