/*
 * Flat text holder for a template node's group name and description and its step name, category
 * and description; each starts null.
 */
namespace GarsaNex.Model
{
    public class TemplateNodeInformationModel
    {
        public string GroupName { get; set; }

        public string GroupDescription { get; set; }

        public string StepName { get; set; }
        
        public string Category { get; set; }
        
        public string Description { get; set; }
    }
}
