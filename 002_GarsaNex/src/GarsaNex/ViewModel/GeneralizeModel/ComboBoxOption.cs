/*
 * Pairs the text a combo box shows with the value stored for that choice.
 */
namespace GarsaNex.ViewModel.GeneralizeModel
{
    public class ComboBoxOption
    {
        public string DisplayText { get; set; }
        public string FieldValue { get; set; }
    
        public ComboBoxOption(string text, string val)
        {
            DisplayText = text;
            FieldValue = val;
        }
       
    }
}
