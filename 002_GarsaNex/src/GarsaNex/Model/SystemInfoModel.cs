/*
 * Plain container of descriptive system details, all strings set by callers; only OfficeVersion
 * transforms its value, and it does so on read.
 */
using System;
using System.Linq;

namespace GarsaNex.Model
{
    public class SystemInfoModel
    {
        string _officeInfo = null;
        public string OsName { get; set; }
        public string Version { get; set; }
        public string VersionName { get; set; }
        public string SystemName { get; set; }
        public string Processor { get; set; }
        public string SystemType { get; set; }
        public string WinDirectory { get; set; }
        public string SystemDirectory { get; set; }
        public string RAM { get; set; }
        public string Locate { get; set; }
        public string DisplayControl { get; set; }
        public string DisplayAdapterRAM { get; set; }
        public string NetworkAdapter { get; set; }
        public string OsEdition { get; set; }
        /// <summary>
        /// The setter stores the raw text, and the getter returns what follows the last '.', so
        /// "1.2.3" reads as "3" and "1.2." as an empty string. Null, or text with no dot, is
        /// returned unchanged.
        /// </summary>
        public string OfficeVersion
        {
            get
            {
                if (_officeInfo != null && _officeInfo.Contains('.'))
                {
                    return _officeInfo.Substring(_officeInfo.LastIndexOf(".") + 1);
                }
                else
                {
                    return _officeInfo;
                }
            }
            set
            {
                _officeInfo = value;
            }
        }
    }
}
