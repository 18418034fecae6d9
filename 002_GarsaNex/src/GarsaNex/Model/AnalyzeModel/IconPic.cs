/*
 * Maps template setting categories and the error state to icon image paths, and mandatory and
 * error share the critical image.
 */
#region USING NAMESPACES


#endregion

namespace GarsaNex.Model.AnalyzeModel
{
    static class IconPic
    {
        public const string MandatoryTemplate = "/Images/st_critical_16.png";
        public const string RecommendedTemplate = "/Images/st_warning_16.png";
        public const string OptionalTemplate = "/Images/st_info_16.png";
        public const string ErrorTemplate = "/Images/st_critical_16.png";
        public const string DefaultTemplate = "/Images/st_normal_16.png";
    }
}
