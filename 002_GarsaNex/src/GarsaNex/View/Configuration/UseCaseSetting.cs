using System;
using System.Collections.Generic;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Every class held by UseCaseSetting carries this attribute, because runtime serialization
    /// fails on any field whose type lacks it.
    /// </summary>
    [Serializable]
    public class WindowsUpdate
    {
        #region Constructor.
        /// <summary>
        /// Initialize an instance of WindowsUpdate
        /// </summary>
        public WindowsUpdate()
        {
            // A new use case starts with Windows Update disabled in the image.
            this.DisableWindowsUpdate = true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Flag, if set/get true windows update will be Disable in image.
        /// </summary>
        public bool DisableWindowsUpdate { get; set; }
        #endregion
    }

    [Serializable]
    public class WindowsSearch
    {
        #region Constructor.
        /// <summary>
        /// Initialize an instance of WindowsSearch
        /// </summary>
        public WindowsSearch()
        {
            // Both search options start off, so neither is applied unless the user turns it on.
            this.KeepCortanaSearch = false;
            this.SearchBoxAsIcon = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Flag, if set/get true KeepCortanaSearch will be enabled in image.
        /// </summary>
        public bool KeepCortanaSearch { get; set; }

        /// <summary>
        /// Flag, if set/get true SearchBoxAsIcon will be configured in image.
        /// </summary>
        public bool SearchBoxAsIcon { get; set; }
        #endregion
    }

    [Serializable]
    public class Security
    {
        #region Constructor.
        /// <summary>
        /// Initialize an instance of Security
        /// </summary>
        public Security()
        {
            // A new use case starts with every security flag false; each must be switched on
            // explicitly.
            this.Bitlocker = false;
            this.Firewall = false;
            this.Antivirus = false;
            this.Smartscreen = false;
            this.HVCI = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Flag, if set/get true Bitlocker will be enabled in image.
        /// </summary>
        public bool Bitlocker { get; set; }

        /// <summary>
        /// Flag, if set/get true Firewall will be configured in image.
        /// </summary>
        public bool Firewall { get; set; }

        /// <summary>
        /// Flag, if set/get true Antivirus will be configured in image.
        /// </summary>
        public bool Antivirus { get; set; }
        
        /// <summary>
        /// Flag, if set/get true Smartscreen will be configured in image.
        /// </summary>
        public bool Smartscreen { get; set; }
        
        /// <summary>
        /// Flag, if set/get true HVCI will be enabled in image.
        /// </summary>
        public bool HVCI { get; set; }
        #endregion
    }

    [Serializable]
    public class BuildInApp
    {
        #region Constructor.
        /// <summary>
        /// Initialize an instance of BuildInApp
        /// </summary>
        public BuildInApp()
        {
            // All starts true while each single app starts false. The single flags are not set to
            // match All here, so the two can disagree.
            this.All = true;
            this.AlarmsClock = false;
            this.ScreenSketch = false;
            this.Camera = false;
            this.SoundRecorder = false;
            this.Calculator = false;
            this.StickyNotes = false;
            this.MSPaint = false;
            this.Photos = false;
            this.WebExtensions = false;
            this.Cortana = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Flag, if set/get true All build in will be return back to image.
        /// </summary>
        public bool All { get; set; }

        /// <summary>
        /// Flag, if set/get true AlarmsClock will be return back to image.
        /// </summary>
        public bool AlarmsClock { get; set; }

        /// <summary>
        /// Flag, if set/get true ScreenSketch will be return back to image.
        /// </summary>
        public bool ScreenSketch { get; set; }

        /// <summary>
        /// Flag, if set/get true Camera will be return back to image.
        /// </summary>
        public bool Camera { get; set; }

        /// <summary>
        /// Flag, if set/get true SoundRecorder will be return back to image.
        /// </summary>
        public bool SoundRecorder { get; set; }

        /// <summary>
        /// Flag, if set/get true Calculator will be return back to image.
        /// </summary>
        public bool Calculator { get; set; }

        /// <summary>
        /// Flag, if set/get true StickyNotes will be return back to image.
        /// </summary>
        public bool StickyNotes { get; set; }

        /// <summary>
        /// Flag, if set/get true MSPaint will be return back to image.
        /// </summary>
        public bool MSPaint { get; set; }

        /// <summary>
        /// Flag, if set/get true Photos will be return back to image.
        /// </summary>
        public bool Photos { get; set; }

        /// <summary>
        /// Flag, if set/get true WebExtensions will be return back to image.
        /// </summary>
        public bool WebExtensions { get; set; }

        /// <summary>
        /// Flag, if set/get true Cortana will be return back to image.
        /// </summary>
        public bool Cortana { get; set; }
        #endregion
    }

    [Serializable]
    public class SystemCleanup
    {
        #region Constructor

        /// <summary>
        /// Initialize an instance of SystemCleanup
        /// </summary>
        public SystemCleanup()
        {
            // All cleanup steps start off, so IsChanged returns false on a fresh instance.
            this.DISM = false;
            this.NGEN = false;
            this.Compact = false;
            this.DiskCleanup = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Flag, if set/get true DISM will be executed in image.
        /// </summary>
        public bool DISM { get; set; }

        /// <summary>
        /// Flag, if set/get true NGEN will be executed in image.
        /// </summary>
        public bool NGEN { get; set; }

        /// <summary>
        /// Flag, if set/get true Compact will be executed in image.
        /// </summary>
        public bool Compact { get; set; }

        /// <summary>
        /// Flag, if set/get true DiskCleanup will be executed in image.
        /// </summary>
        public bool DiskCleanup { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// This method check for any optimized property selected for application in machine.
        /// </summary>
        /// <returns>True, if atleast one option selected.Else false</returns>
        public bool IsChanged()
        {
            // Any one flag set is enough. For example, only Compact true still returns true.
            if (this.DISM || this.NGEN || this.Compact || this.DiskCleanup)
                return true;
            return false;
        }
        #endregion
    }

    [Serializable]
    public class Background
    {
        #region Constructor
        /// <summary>
        /// Initialize an instance of Background
        /// </summary>
        public Background()
        {
            // Solid background is allowed and user changes are blocked by default. The color
            // strings start empty rather than null.
            this.AllowSolidBackground = true;
            this.AllowUserChangeBackground = false;
            this.ColorName = string.Empty;
            this.ColorValue = string.Empty;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Set or Get AllowSolidBackground
        /// </summary>
        public bool AllowSolidBackground { get; set; }
        /// <summary>
        /// Set or Get AllowUserChangeBackground
        /// </summary>
        public bool AllowUserChangeBackground { get; set; }
        /// <summary>
        /// Set or Get ColorName
        /// </summary>
        public string ColorName { get; set; }
        /// <summary>
        /// Set or Get ColorValue
        /// </summary>
        public string ColorValue { get; set; }
        #endregion
    }

    [Serializable]
    public class UseCaseSetting
    {
        #region Constructor
        /// <summary>
        /// Initialize an instance of UseCaseSetting
        /// </summary>
        public UseCaseSetting()
        {
            //List for saving history of visited optimization tabs.
            this.EditedTabRec = new HashSet<string>();
            //initalize all setting set to its default values.
            this.VisualEffect = Configuration.VisualEffect.Balanced;
            // Each nested setting object is created here, so none is null on a new instance.
            this.WindowsUpdate = new WindowsUpdate();
            // Notification starts as Disable and VisualEffect as Balanced.
            this.Notification = Configuration.Notification.Disable;
            this.SystemCleanup = new SystemCleanup();
            this.BuildInApp = new BuildInApp();
            this.WindowsSearch = new WindowsSearch();
            this.Background = new Background();
            this.Security = new Security();
            // A new use case opens on the "Overview" tab.
            this.CurrentTab = "Overview";
            // Both edit records are sets, so each tab or property name is kept once; adding it
            // again has no effect.
            this.SecurityEditedProps = new HashSet<string>();
            // RemoveAllBuildInApps is the only property not set here, so it keeps its type's
            // default value.
            this.DisableHardwareAcceleration = true;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Set or Get VisualEffect
        /// </summary>
        public VisualEffect VisualEffect { get; set; }

        /// <summary>
        /// Set or Get WindowsUpdate
        /// </summary>
        public WindowsUpdate WindowsUpdate { get; set; }

        /// <summary>
        /// Set or Get Notification
        /// </summary>
        public Notification Notification { get; set; }

        /// <summary>
        /// Set or Get SystemCleanup
        /// </summary>
        public SystemCleanup SystemCleanup { get; set; }

        /// <summary>
        /// Set or Get Security
        /// </summary>
        public Security Security { get; set; }

        /// <summary>
        /// Set or Get BuildInApp
        /// </summary>
        public BuildInApp BuildInApp { get; set; }

        /// <summary>
        /// Set or Get Background
        /// </summary>
        public Background Background { get; set; }

        /// <summary>
        /// Set or Get WindowsSearch
        /// </summary>
        public WindowsSearch WindowsSearch { get; set; }
        /// <summary>
        /// Set or Get RemoveAllBuildInApps
        /// </summary>
        public RemoveAllBuildInApps RemoveAllBuildInApps { get; set; }

        /// <summary>
        /// Flag, if set/get true HardwareAcceleration will be Disable in linked clone.
        /// </summary>
        public bool DisableHardwareAcceleration { get; set; }

        /// <summary>
        /// Set or Get EditedTabRec
        /// </summary>
        public HashSet<string> EditedTabRec { get; set; }

        /// <summary>
        /// Set or Get CurrentTab
        /// </summary>
        public string CurrentTab { get; set; }

        /// <summary>
        /// Set or Get SecurityEditedProps
        /// </summary>
        public HashSet<string> SecurityEditedProps { get; set; }

        #endregion

    }
}
