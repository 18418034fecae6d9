/*
 * Holds five security feature switches, and Set records each one separately for the Security tab.
 * The constructor turns all five off, which passes a Disable name for each to
 * UpdateExecTemplateRecords, then clears ValueUpdated. Each comparison checks one feature against
 * lastRecord and reports nothing before an update.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class Security : DependencyModel
    {
        private bool _firewall;
        private bool _antivirus;
        private bool _securityCenter;
        private bool _smartscreen;
        private bool _hvci;

        public bool Firewall
        {
            get { return _firewall; }
            set { _firewall = Set(value, "Firewall", "Firewall"); }
        }

        public bool Antivirus
        {
            get { return _antivirus; }
            set { _antivirus = Set(value, "Antivirus", "Antivirus"); }
        }

        public bool SecurityCenter
        {
            get { return _securityCenter; }
            set { _securityCenter = Set(value, "SecurityCenter", "SecurityCenter"); }
        }

        public bool Smartscreen
        {
            get { return _smartscreen; }
            set { _smartscreen = Set(value, "Smartscreen", "Smartscreen"); }
        }

        public bool Hvci
        {
            get { return _hvci; }
            // The recorded name uses "HVCI" while the property is "Hvci": setting Hvci to true
            // records "EnableHVCI" with "_HVCI".
            set { _hvci = Set(value, "Hvci", "HVCI"); }
        }

        /// <summary>
        /// Each feature is recorded under its own key, as Security.EnableX or Security.DisableX.
        /// </summary>
        private bool Set(bool value, string propertyName, string feature)
        {
            // As in the built-in apps tab, the event comes before the setter stores the returned
            // value, so handlers see the old value.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            UpdateExecTemplateRecords(TabType.Security, (value ? "Enable" : "Disable") + feature, "_" + feature);
            return value;
        }

        public Security()
        {
            this.Firewall = false;
            this.Antivirus = false;
            this.SecurityCenter = false;
            this.Smartscreen = false;
            this.Hvci = false;
            // Cleared last, after the five setters, so the defaults do not count as an update.
            base.ValueUpdated = false;
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareSecurityFirewall(Security lastRecord)
        {
            // This gives the same answer as the early return in the other tabs: false whenever
            // ValueUpdated is false.
            return ValueUpdated && Firewall != lastRecord.Firewall;
        }

        public bool CompareSecurityAntivirus(Security lastRecord)
        {
            return ValueUpdated && Antivirus != lastRecord.Antivirus;
        }

        public bool CompareSecuritySecurityCenter(Security lastRecord)
        {
            return ValueUpdated && SecurityCenter != lastRecord.SecurityCenter;
        }

        public bool CompareSecuritySmartscreen(Security lastRecord)
        {
            return ValueUpdated && Smartscreen != lastRecord.Smartscreen;
        }

        public bool CompareSecurityHvci(Security lastRecord)
        {
            return ValueUpdated && Hvci != lastRecord.Hvci;
        }
    }
}
