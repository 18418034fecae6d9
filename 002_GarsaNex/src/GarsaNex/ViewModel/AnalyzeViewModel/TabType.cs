/*
 * Lists the analysis view tabs and is marked Serializable; members take values from 0 in order, so
 * inserting one shifts the values of later tabs.
 */
#region USING NAMESPACES

using System;

#endregion
namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public enum TabType
    {
        Overview,
        VisualEffect,
        Notification,
        WindowsUpdate,
        WindowsSearch,
        OfficeUpdate,
        BuildInApp,
        Background,
        Security,
        HardwareAcceleration,
        CortanaSearch,
        SearchFuncInTaskbar,
    };
}
