/*
 * The same answer-file fields as AnswerFileSetting, with plain strings in place of ComboBoxOption
 * values.
 */
namespace GarsaNex.ViewModel.GeneralizeModel
{
    public class SimpleAnswerFileSetting
    {
        public string TimeZone { get; set; }
        public string InputLocale { get; set; }
        public string SystemLocale { get; set; }
        public string AdminUsername { get; set; }
        public string AdminPassword { get; set; }
        public bool Autologon { get; set; }
        public bool CopyProfile { get; set; }
    }
}
