using System;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// The common options, one part per tab. It is saved with an optimization record as JSON, and
    /// each part's setters record the matching common-options template.
    /// </summary>
    [Serializable]
    public class CommonOptionsModel
    {
        /// <summary>
        /// Whether registry changes under HKCU are also written to the default user profile.
        /// </summary>
        public static bool SyncToDefaultUser { get; set; } = true;

        public Overview Overview { get; set; }
        public VisualEffect VisualEffect { get; set; }
        public Notification Notification { get; set; }
        public WindowsUpdate WindowsUpdate { get; set; }
        public OfficeUpdate OfficeUpdate { get; set; }
        public WindowsSearch WindowsSearch { get; set; }
        public BuildInApp BuildInApp { get; set; }
        public Background Background { get; set; }
        public Security Security { get; set; }

        public CommonOptionsModel()
        {
            Overview = new Overview();
            VisualEffect = new VisualEffect();
            Notification = new Notification();
            WindowsUpdate = new WindowsUpdate();
            OfficeUpdate = new OfficeUpdate();
            WindowsSearch = new WindowsSearch();
            BuildInApp = new BuildInApp();
            Background = new Background();
            Security = new Security();
        }
    }
}
