/*
 * Serializable enumerations used by configuration: the tab kinds, visual-effect quality levels,
 * notification on or off, and whether built-in apps are removed or kept.
 */
namespace GarsaNex.View.Configuration
{
    [System.Serializable]
    public enum TabType
    {
        Overview,
        VisualEffect,
        Notification,
        WindowsUpdate,
        WindowsSearch,
        BuildInApp,
        Cleanup,
        Background,
        Security,
    }

    [System.Serializable]
    public enum VisualEffect
    {
        BestQuality,
        Balanced,
        BestPerformance,
    }


    [System.Serializable]
    public enum Notification
    {
        Enable,
        Disable,
    }

    [System.Serializable]
    public enum RemoveAllBuildInApps
    {
        Remove,
        Keep,
    }

}
