/*
 * Visual-effect choices for the analyze view: three quality presets and a hardware-acceleration
 * switch. Each setter stores the value, raises PropertyChanged and records the choice through
 * UpdateExecTemplateRecords. The presets record only when set to true, while the switch records
 * its state either way. The Compare methods report whether the current presets or switch differ
 * from a previous record, but only once ValueUpdated is true.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class VisualEffect : DependencyModel
    {
        private bool _bestQuality;
        private bool _balanced;
        private bool _bestPerformance;
        private bool _disableHardwareAcceleration;

        /// <summary>
        /// Setters do not clear the other presets; keeping only one of BestQuality, Balanced and
        /// BestPerformance true is left to the caller or binding.
        /// </summary>
        public bool BestQuality
        {
            get { return _bestQuality; }
            set
            {
                _bestQuality = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BestQuality"));
                if (value)
                {
                    UpdateExecTemplateRecords(TabType.VisualEffect, "BestQuality", null);
                }
            }
        }

        public bool Balanced
        {
            get { return _balanced; }
            set
            {
                _balanced = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Balanced"));
                if (value)
                {
                    UpdateExecTemplateRecords(TabType.VisualEffect, "Balanced", null);
                }
            }
        }

        public bool BestPerformance
        {
            get { return _bestPerformance; }
            set
            {
                _bestPerformance = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BestPerformance"));
                if (value)
                {
                    UpdateExecTemplateRecords(TabType.VisualEffect, "BestPerformance", null);
                }
            }
        }

        public bool DisableHardwareAcceleration
        {
            get { return _disableHardwareAcceleration; }
            set
            {
                _disableHardwareAcceleration = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DisableHardwareAcceleration"));
                if (value)
                {
                    // Unlike the presets, both states are recorded, as Disable or
                    // EnableHardwareAcceleration under the HardwareAcceleration tab.
                    UpdateExecTemplateRecords(TabType.HardwareAcceleration, "DisableHardwareAcceleration", null);
                }
                else
                {
                    UpdateExecTemplateRecords(TabType.HardwareAcceleration, "EnableHardwareAcceleration", null);
                }
            }
        }


        public VisualEffect()
        {
            this.BestQuality = false;
            this.BestPerformance = false;
            // Assigned through the properties, so the defaults Balanced and
            // DisableHardwareAcceleration are recorded as well.
            this.Balanced = true;
            this.DisableHardwareAcceleration = true;
            // Reset after the defaults so both Compare methods return false until ValueUpdated
            // becomes true again.
            base.ValueUpdated = false;
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <param name="lastRecord">VisualEffect last record</param>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareBasicVisualEffect(VisualEffect lastRecord)
        {
            // lastRecord must be non-null once ValueUpdated is true.
            if (!ValueUpdated) return false;

            var curValue = new Dictionary<string, bool>()
            {
                { "BestQuality", BestQuality},              
                { "BestPerformance", BestPerformance},
                {"Balanced",Balanced},
            };
            var lastValue = new Dictionary<string, bool>()
            {
                { "BestQuality", lastRecord.BestQuality},
                { "BestPerformance", lastRecord.BestPerformance},
                {"Balanced",lastRecord.Balanced},
            };
            // Except keeps current key/value pairs absent from the last record; with identical
            // keys any differing value survives. E.g. current Balanced=true against last
            // Balanced=false, BestQuality=true leaves ("Balanced", true), so the result is true.
            return curValue.Except(lastValue).Any();
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <param name="lastRecord">VisualEffect last record</param>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareHardwareAcceleration(VisualEffect lastRecord)
        {
            if (!ValueUpdated) return false;

            var curValue = new Dictionary<string, bool>()
            {
                { "DisableHardwareAcceleration", DisableHardwareAcceleration}
            };
            var lastValue = new Dictionary<string, bool>()
            {
                { "DisableHardwareAcceleration", lastRecord.DisableHardwareAcceleration}
            };
            // Same Except test on a single entry: true exactly when DisableHardwareAcceleration
            // differs from lastRecord.
            return curValue.Except(lastValue).Any();
        }

    }
}
