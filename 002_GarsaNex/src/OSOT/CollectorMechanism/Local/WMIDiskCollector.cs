/*
 * Queries WMI's Win32_DiskDrive class for the local drives and reports how many there are and how
 * large each one is, serving the disk-count and disk-space custom checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Handles collection of the disk attributes
    /// </summary>
    class WMIDiskCollector : IAbstractDiskCollector
    {
        ManagementObjectSearcher _searcher;

        public WMIDiskCollector()
        {
            // Built once; each Get call below reruns the query at call time.
            _searcher = new ManagementObjectSearcher("root\\CIMV2", "Select * from  Win32_DiskDrive");
        }

        public override int GetDiskCount()
        {
            return _searcher.Get().Count;
        }

        public override List<double> GetDiskSpace(ref string Result)
        {
            List<string> diskSpaces = new List<string>();
            List<double> diskSpaceNumbers = new List<double>();
            foreach (ManagementObject o in _searcher.Get())
            {
                if (o["Size"] == null) // no media, e.g. an empty card reader
                {
                    continue;
                }
                var caption = o["Caption"].ToString();
                var size = Convert.ToDouble(o["Size"].ToString());
                var diskSpaceFormat = "0.00 GB";
                // Sizes above 1 GiB are shown in GB, sizes above 1 MiB in MB, and smaller ones in
                // KB, and the number stored is in that unit. For example, 256060514304 bytes /
                // 1073741824 = 238.47, giving "Caption: 238.47 GB".
                if (size > 1073741824L) // GB
                {
                    size = size / (1073741824L);
                }
                else if (size > 1048576) // MB
                {
                    size = size / (1048576);
                    diskSpaceFormat = "0.00 MB";
                }
                else //KB
                {
                    size = size / 1024;
                    diskSpaceFormat = "0.00 KB";
                }
                diskSpaceNumbers.Add(size);
                var diskSpace = caption + ": " + size.ToString(diskSpaceFormat);
                diskSpaces.Add(diskSpace);
            }

            // Drives without a Size appear in neither the joined text nor the returned list.
            Result = String.Join(",", diskSpaces.ToArray());

            return diskSpaceNumbers;
        }
    }
}
