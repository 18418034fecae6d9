/*
 * Defines shared enums for Windows versions and architectures, result codes, global variable names
 * and action types.
 */
namespace GarsaNex.Common
{
    enum OSVERSION
    {
        WINDOWS_2000,
        WINDOWS_XP,
        WINDOWS_2003,
        WINDOWS_VISTA,
        WINDOWS_SERVER_2008,
        WINDOWS_7,
        WINDOWS_SERVER_2008_R2,
        WINDOWS_8,
        WINDOWS_SERVER_2012,
        WINDOWS_8_1,
        WINDOWS_SERVER_2012_R2,
        WINDOWS_10,
        WINDOWS_SERVER_2016,
        WINDOWS_SERVER_2019,
        UNKNOWN
    };

    enum OS_ARCHITECTURE
    {
        AMD64,
        x86
    };

    /// <summary>
    /// Values are not contiguous: 0, 1 and 2, then -3 for UNKNOWN and 3010 for REBOOT_REQUIRED, so
    /// members cannot serve as array indexes.
    /// </summary>
    enum ResultValue
    {
        SUCCESS = 0x0,
        FAILED = 0x1,
        SKIPPED = 0x2,
        /// This will be added by the tool 
        UNKNOWN = -3,
        REBOOT_REQUIRED = 3010,  // 0xBC2
    };

    enum GlobalVarList
    {
        globalVarList, lastRebootId, autoLogin, alUserName, alPassword
    };

    enum ActionType
    {
        Registry,
        Service,
        SchTasks,
        ShellExecute,
    }
}
