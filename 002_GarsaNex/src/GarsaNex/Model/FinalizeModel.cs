/*
 * Holds a set of on/off choices for final cleanup steps and passes every change to FinalizeDAL at
 * once, so the data layer always follows the model. Each option setter stores its flag, raises
 * PropertyChanged for bound views, and then calls FinalizeDAL.BatchSelectStep with the option's
 * name and new value. Sdelete and LGPO instead look up a tool folder through FinalizeDAL and send
 * that path along with the flag. The constructor and the bulk methods work only through these
 * setters, so any of them also pushes every value back to the data layer.
 */
using Newtonsoft.Json.Linq;
using System;
using GarsaNex.DAL;
using System.ComponentModel;


namespace GarsaNex.Model
{
    /// <summary>
    /// Implements INotifyPropertyChanged so a bound view refreshes when a setter runs, including
    /// setters called from the bulk methods below.
    /// </summary>
    public class FinalizeModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies nothing and checks for null first, so with no subscribers a setter still reaches
        /// its FinalizeDAL call without throwing.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        //Final Settings Start
        private bool _NGEN;
        private bool _SideBySideComponentCleanup;
        private bool _Compact;
        private bool _DiskCleanUp;
        private bool _ClearSystemEventLogs;
        private bool _ClearKMSSetting;
        private bool _FlushDNSCache;
        private bool _ReleaseIPAddress;
        private bool _DisableSuperfetch;
        private bool _CleanDefaultUserProfile;
        private bool _Sdelete;
        /// <summary>
        /// Gate flag for Sdelete; it keeps no link to the data layer itself and acts only through
        /// the Sdelete setter when turned off.
        /// </summary>
        private bool _EnableSdelete;
        private bool _LGPO;
        /// <summary>
        /// Gate flag for LGPO, used the same way as EnableSdelete.
        /// </summary>
        private bool _EnableLGPO;
        private bool _Others;
        /// <summary>
        /// Every plain option below follows the same order: store the field, notify, then report to
        /// FinalizeDAL under a name that matches the property name.
        /// </summary>
        public bool NGEN
        {
            get { return _NGEN; }
            set
            {
                _NGEN = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NGEN"));
                FinalizeDAL.BatchSelectStep("NGEN", value);
            }
        }
        public bool SideBySideComponentCleanup
        {
            get { return _SideBySideComponentCleanup; }
            set
            {
                _SideBySideComponentCleanup = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SideBySideComponentCleanup"));
                FinalizeDAL.BatchSelectStep("SideBySideComponentCleanup", value);
            }
        }
        public bool Compact
        {
            get { return _Compact; }
            set
            {
                _Compact = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Compact"));
                FinalizeDAL.BatchSelectStep("Compact", value);
            }
        }
        public bool DiskCleanUp
        {
            get { return _DiskCleanUp; }
            set
            {
                _DiskCleanUp = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DiskCleanUp"));
                FinalizeDAL.BatchSelectStep("DiskCleanUp", value);
            }
        }
        public bool ClearSystemEventLogs
        {
            get { return _ClearSystemEventLogs; }
            set
            {
                _ClearSystemEventLogs = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ClearSystemEventLogs"));
                FinalizeDAL.BatchSelectStep("ClearSystemEventLogs", value);
            }
        }
        public bool ClearKMSSetting
        {
            get { return _ClearKMSSetting; }
            set
            {
                _ClearKMSSetting = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ClearKMSSetting"));
                FinalizeDAL.BatchSelectStep("ClearKMSSetting", value);
            }
        }
        public bool FlushDNSCache
        {
            get { return _FlushDNSCache; }
            set
            {
                _FlushDNSCache = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FlushDNSCache"));
                FinalizeDAL.BatchSelectStep("FlushDNSCache", value);
            }
        }
        public bool ReleaseIPAddress
        {
            get { return _ReleaseIPAddress; }
            set
            {
                _ReleaseIPAddress = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ReleaseIPAddress"));
                FinalizeDAL.BatchSelectStep("ReleaseIPAddress", value);
            }
        }
        public bool DisableSuperfetch
        {
            get { return _DisableSuperfetch; }
            set
            {
                _DisableSuperfetch = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DisableSuperfetch"));
                FinalizeDAL.BatchSelectStep("DisableSuperfetch", value);
            }
        }
        public bool CleanDefaultUserProfile
        {
            get { return _CleanDefaultUserProfile; }
            set
            {
                _CleanDefaultUserProfile = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CleanDefaultUserProfile"));
                FinalizeDAL.BatchSelectStep("CleanDefaultUserProfile", value);
            }
        }

        public bool Sdelete
        {
            get { return _Sdelete; }
            set
            {
                _Sdelete = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Sdelete"));
                // The tool path is read again on every set, so a folder configured after startup
                // is picked up the next time this flag changes.
                string _path = FinalizeDAL.GetSdeletePath();
                // With no path, the data layer is always told false, even when value is true; the
                // field above still keeps value, so the getter can return true while the step
                // stays off.
                if (string.IsNullOrEmpty(_path))
                {
                    FinalizeDAL.UpdateSdeleteStep(_path, false);
                    return;
                }
                else
                {
                    // Adds one trailing backslash only when missing, e.g. "C:\Tools" becomes
                    // "C:\Tools\" and "C:\Tools\" stays as it is, so the path can be joined with a
                    // file name.
                    _path += _path.EndsWith("\\") ? string.Empty : "\\";
                    FinalizeDAL.UpdateSdeleteStep(_path, value);                 
                }
            }
        }

        public bool EnableSdelete
        {
            get { return _EnableSdelete; }
            set
            {
                _EnableSdelete = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EnableSdelete"));
                // Turning the gate off forces Sdelete off, which also updates the data layer;
                // turning it on leaves Sdelete as it was.
                if (!value) Sdelete = false;
            }
        }

        /// <summary>
        /// Same path lookup, empty-path handling and backslash rule as Sdelete, sent through
        /// UpdateLGPOStep.
        /// </summary>
        public bool LGPO
        {
            get { return _LGPO; }
            set
            {
                _LGPO = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LGPO"));
                string _path = FinalizeDAL.GetLGPOPath();
                if (string.IsNullOrEmpty(_path))
                {
                    FinalizeDAL.UpdateLGPOStep(_path, false);
                    return;
                }
                else
                {
                    _path += _path.EndsWith("\\") ? string.Empty : "\\";
                    FinalizeDAL.UpdateLGPOStep(_path, value);
                }
            }
        }

        public bool EnableLGPO
        {
            get { return _EnableLGPO; }
            set
            {
                _EnableLGPO = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EnableLGPO"));
                // Mirrors EnableSdelete: a false gate clears LGPO, a true gate changes nothing.
                if (!value) LGPO = false;
            }
        }
        /// <summary>
        /// Unlike the other options, this setter raises no PropertyChanged; it only stores the flag
        /// and reports it to FinalizeDAL.
        /// </summary>
        public bool Others
        {
            get { return _Others; }
            set
            {
                _Others = value;
                FinalizeDAL.BatchSelectStep("Others", value);
            }
        }
        //Final Settings End

        public FinalizeModel()
        {
            // Assigning through the properties instead of the fields makes construction report
            // every default to FinalizeDAL and look up both tool paths.
            SideBySideComponentCleanup = true;
            NGEN = true;
            Compact = true;
            DiskCleanUp = true;
            ClearSystemEventLogs = true;
            ClearKMSSetting = true;
            FlushDNSCache = true;
            ReleaseIPAddress = true;
            DisableSuperfetch = true;
            CleanDefaultUserProfile = true;
            // If no Sdelete path is configured at construction time, this sends false to the data
            // layer while the field is still true.
            Sdelete = true;
            LGPO = true;
            Others = true;
        }
        
        /// <summary>
        /// Runs every setter with true, so each one notifies and reports again even if it was
        /// already true; the gate flags EnableSdelete and EnableLGPO are left as they are.
        /// </summary>
        public void EnableAllOptions()
        {
            this.SideBySideComponentCleanup = true;
            this.NGEN = true;
            this.Compact = true;
            this.DiskCleanUp = true;
            this.ClearSystemEventLogs = true;
            this.ClearKMSSetting = true;
            this.FlushDNSCache = true;
            this.ReleaseIPAddress = true;
            this.DisableSuperfetch = true;
            this.CleanDefaultUserProfile = true;
            this.Sdelete = true;
            this.LGPO = true;
            this.Others = true;
        }

        /// <summary>
        /// Runs every setter with false; this clears Sdelete and LGPO directly, without going
        /// through their gate flags.
        /// </summary>
        public void DisableAllOptions()
        {
            this.SideBySideComponentCleanup = false;
            this.NGEN = false;
            this.Compact = false;
            this.DiskCleanUp = false;
            this.ClearSystemEventLogs = false;
            this.ClearKMSSetting = false;
            this.FlushDNSCache = false;
            this.ReleaseIPAddress = false;
            this.DisableSuperfetch = false;
            this.CleanDefaultUserProfile = false;
            this.Sdelete = false;
            this.LGPO = false;
            this.Others = false;
        }

        /// <summary>
        /// Others is not part of this check, so the method returns true when only Others is still
        /// on; it reads the fields through the getters and calls no FinalizeDAL method.
        /// </summary>
        public bool IsAllOptionDisabled()
        {
            return !this.SideBySideComponentCleanup && !this.NGEN && !this.Compact && !this.DiskCleanUp
                && !this.ClearSystemEventLogs && !this.ClearKMSSetting && !this.FlushDNSCache && !this.ReleaseIPAddress
                && !this.DisableSuperfetch && !this.CleanDefaultUserProfile && !this.Sdelete && !this.LGPO;
        }

        /// <summary>
        /// Assigns each property its own current value, which changes no flag but runs each setter
        /// again: views are notified and FinalizeDAL receives the present state, with fresh path
        /// lookups for Sdelete and LGPO.
        /// </summary>
        public void RetriveCurrentValue()
        {
            this.SideBySideComponentCleanup = this._SideBySideComponentCleanup;
            this.NGEN= this._NGEN;
            this.Compact = this._Compact;
            this.DiskCleanUp = this._DiskCleanUp;
            this.ClearSystemEventLogs = this._ClearSystemEventLogs;
            this.ClearKMSSetting = this._ClearKMSSetting;
            this.FlushDNSCache = this._FlushDNSCache;
            this.ReleaseIPAddress = this._ReleaseIPAddress;
            this.DisableSuperfetch = this._DisableSuperfetch;
            this.CleanDefaultUserProfile = this._CleanDefaultUserProfile;
            // Others and the two gate flags are not re-sent here; only the options listed above
            // are pushed again.
            this.Sdelete = this._Sdelete;
            this.LGPO = this._LGPO;
        }
    }
}
