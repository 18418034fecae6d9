/*
 * Reads one named property of Win32_OperatingSystem through WMI and returns it as a string,
 * reporting a ManagementException through the result text and a false return.
 */
using System.Linq;
using System.Management;

namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Handles collection of the OS attributes
    /// </summary>
    class WMIOSCollector : IAbstractOSCollector
    {
        ManagementObjectSearcher _searcher;
        private string _errorMessage;
        private bool _isConnected = true;

        public WMIOSCollector()
        {
            _errorMessage = "";
            _searcher = new ManagementObjectSearcher("root\\CIMV2", "Select * from Win32_OperatingSystem");
        }

        public override bool Collect(string attributeToCollect, ref string Result)
        {
            bool ret;

            if (_isConnected)
            {
                try
                {
                    foreach (ManagementObject o in _searcher.Get())
                    {
                        // With several instances the last one's value is kept, and
                        // Convert.ToString turns a null property into an empty string.
                        Result = System.Convert.ToString(o[attributeToCollect]);
                    }
                    ret = true;
                }
                catch (ManagementException exp)
                {
                    Result = exp.Message;
                    ret = false;
                }
            }
            else
            {
                Result = _errorMessage;
                return false;
            }
            return ret;
        }
    }
}
