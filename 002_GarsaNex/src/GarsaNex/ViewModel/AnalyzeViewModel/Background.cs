/*
 * Holds the background tab's options. Each flag setter raises its change event and records the
 * matching template of the Background tab. The constructor sets the defaults, a solid background
 * that the user may not change, then clears ValueUpdated. The two comparisons report a change only
 * once ValueUpdated is set.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class Background : DependencyModel
    {
        private bool _allowSolidBackground;
        private bool _allowUserChangeBackground;
        private string _colorValue;

        public bool AllowSolidBackground
        {
            get { return _allowSolidBackground; }
            set
            {
                _allowSolidBackground = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AllowSolidBackground"));
                UpdateExecTemplateRecords(TabType.Background, value ? "AllowSolidBackground" : "DisallowSolidBackground", "_SolidBackground");
            }
        }

        public bool AllowUserChangeBackground
        {
            get { return _allowUserChangeBackground; }
            set
            {
                _allowUserChangeBackground = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AllowUserChangeBackground"));
                UpdateExecTemplateRecords(TabType.Background, value ? "AllowUserChangeBackground" : "NotAllowUserChangeBackground", "_NotAllowUserChangeBackground");
            }
        }

        /// <summary>
        /// The solid color as "#RRGGBB".
        /// </summary>
        public string ColorValue
        {
            get { return _colorValue; }
            set
            {
                // The color records no template; a color change is reported only through
                // CompareSolidBackground.
                _colorValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ColorValue"));
            }
        }

        public Background()
        {
            this.ColorValue = "#0064b1";
            this.AllowSolidBackground = true;
            this.AllowUserChangeBackground = false;
            // Cleared after the defaults so that a fresh object compares as unchanged.
            base.ValueUpdated = false;
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareSolidBackground(Background lastRecord)
        {
            // With ValueUpdated false the answer is false even when the values differ from
            // lastRecord.
            if (!ValueUpdated) return false;
            // The color is compared as an exact string, so "#0064B1" against "#0064b1" counts as a
            // change.
            return AllowSolidBackground != lastRecord.AllowSolidBackground || ColorValue != lastRecord.ColorValue;
        }

        public bool CompareUserChangeBackground(Background lastRecord)
        {
            if (!ValueUpdated) return false;
            return AllowUserChangeBackground != lastRecord.AllowUserChangeBackground;
        }
    }
}
