/*
 * Holds the built-in apps tab: one flag to keep all apps, one to remove all, and one per app.
 * Every setter goes through Set, which raises the change event and returns the value to store; no
 * setter records a template. The constructor keeps all apps and clears ValueUpdated, and no member
 * compares against an earlier record.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Removing all built-in apps rewrites the removal commands of the template itself, so these
    /// settings record no template of their own. An app flag set to true keeps that app.
    /// </summary>
    [Serializable]
    public class BuildInApp : DependencyModel
    {
        private bool _keepAllBuildInApps;
        private bool _removeAllBuildInApps;
        private bool _alarmsClock;
        private bool _screenSketch;
        private bool _camera;
        private bool _soundRecorder;
        private bool _calculator;
        private bool _stickyNotes;
        private bool _msPaint;
        private bool _webExtensions;
        private bool _photos;
        private bool _cortana;

        /// <summary>
        /// Setting one of KeepAllBuildInApps and RemoveAllBuildInApps does not change the other, so
        /// both can be true at once.
        /// </summary>
        public bool KeepAllBuildInApps { get { return _keepAllBuildInApps; } set { _keepAllBuildInApps = Set(value, "KeepAllBuildInApps"); } }
        public bool RemoveAllBuildInApps { get { return _removeAllBuildInApps; } set { _removeAllBuildInApps = Set(value, "RemoveAllBuildInApps"); } }
        public bool AlarmsClock { get { return _alarmsClock; } set { _alarmsClock = Set(value, "AlarmsClock"); } }
        public bool ScreenSketch { get { return _screenSketch; } set { _screenSketch = Set(value, "ScreenSketch"); } }
        public bool Camera { get { return _camera; } set { _camera = Set(value, "Camera"); } }
        public bool SoundRecorder { get { return _soundRecorder; } set { _soundRecorder = Set(value, "SoundRecorder"); } }
        public bool Calculator { get { return _calculator; } set { _calculator = Set(value, "Calculator"); } }
        public bool StickyNotes { get { return _stickyNotes; } set { _stickyNotes = Set(value, "StickyNotes"); } }
        public bool MsPaint { get { return _msPaint; } set { _msPaint = Set(value, "MsPaint"); } }
        public bool WebExtensions { get { return _webExtensions; } set { _webExtensions = Set(value, "WebExtensions"); } }
        public bool Photos { get { return _photos; } set { _photos = Set(value, "Photos"); } }
        public bool Cortana { get { return _cortana; } set { _cortana = Set(value, "Cortana"); } }

        private bool Set(bool value, string propertyName)
        {
            // The event is raised before the caller stores the returned value, so a handler that
            // reads the property during the event gets the old value.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            return value;
        }

        public BuildInApp()
        {
            // Only KeepAllBuildInApps is set here; the other flags start false.
            this.KeepAllBuildInApps = true;
            base.ValueUpdated = false;
        }
    }
}
