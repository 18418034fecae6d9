/*
 * Internal enumerations shared by helper code: operating system versions, processor architecture,
 * operation result codes, and names of global variables. Most members have explicit integer
 * values, so each one keeps a fixed number.
 */
using System.Windows.Controls;


namespace Helper
{
    internal enum OSVERSION
    {
        WINDOWS_2000 = 0,
        WINDOWS_XP = 1,
        WINDOWS_2003 = 2,
        WINDOWS_VISTA = 3,
        WINDOWS_SERVER_2008 = 4,
        WINDOWS_7 = 5,
        WINDOWS_SERVER_2008_R2 = 6,
        WINDOWS_8 = 7,
        WINDOWS_SERVER_2012 = 8,
        WINDOWS_8_1 = 9,
        WINDOWS_SERVER_2012_R2 = 10,
        WINDOWS_10 = 11,
        WINDOWS_SERVER_2016 = 12,
        WINDOWS_SERVER_2019 = 13,
        /// <summary>
        /// With no initializer, UNKNOWN takes the value after 13, which is 14.
        /// </summary>
        UNKNOWN
    }
    internal enum OS_ARCHITECTURE
    {
        AMD64 = 0,
        x86 = 1,
    }

    internal enum ResultValue
    {
        SUCCESS = 0,
        FAILED = 1,
        SKIPPED = 2,
        UNKNOWN = -3,
        REBOOT_REQUIRED = 3010
    }
    internal enum GlobalVarList { globalVarList, lastRebootId, autoLogin, alUserName, alPassword };
}
