/*
 * Runs a Win32_DiskDrive query against the local root\CIMV2 namespace through one searcher built
 * in the constructor. Each call to GetDiskCount or GetDiskSpace runs the query again with Get(),
 * so each result shows the drives present at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using OSOT;

namespace OSOT.CollectorMechanism.Remote
{
    class WMIDiskCollector : IAbstractDiskCollector
    {
        ManagementObjectSearcher _searcher;
        public WMIDiskCollector()
        {
            _searcher = new ManagementObjectSearcher(@"root\CIMV2", "Select * from  Win32_DiskDrive");
        }
        public override int GetDiskCount()
        {
            return _searcher.Get().Count;
        }

        public override List<double> GetDiskSpace(ref string Result)
        {
            List<string> enumResult = new List<string>();
            List<double> enumResultSize = new List<double>();
            foreach (ManagementObject _managementObject in _searcher.Get())
            {
                string Caption = _managementObject["Caption"].ToString();
                double size = Convert.ToDouble(_managementObject["Size"]);
                string conversionMode = "0.00 GB";
                // Size is in bytes and is scaled to the largest unit it strictly exceeds. For
                // example, 500107862016 bytes gives about 465.76 GB, while exactly 1073741824
                // bytes falls to the MB branch and gives 1024.00 MB.
                if (size > 1073741824.0)
                {
                    size = size / 1073741824.0;
                }
                else if (size > 1048576.0)
                {
                    size = size / 1048576.0;
                    conversionMode = "0.00 MB";
                }
                else
                {
                    size = size / 1024.0;
                    conversionMode = "0.00 KB";
                }
                // The returned numbers are in mixed units with no unit marker; only the Result
                // string, joined with commas, carries the GB, MB or KB suffix.
                enumResultSize.Add(size);
                enumResult.Add(Caption + ": " + size.ToString(conversionMode));

            }
            Result = string.Join(",", enumResult.ToArray());
            return enumResultSize;
        }
    }
}
