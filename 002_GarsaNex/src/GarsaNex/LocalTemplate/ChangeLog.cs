/*
 * Pairs a template version string with its change-log text; both are plain settable properties.
 */
using System;

namespace GarsaNex.LocalTemplate
{
    public class ChangeLog
    {
        public string Version { get; set; }
        public string Log { get; set; }

        public ChangeLog()
        {
        }

        public ChangeLog(string version, string log)
        {
            this.Version = version;
            this.Log = log;
        }
    }

}
