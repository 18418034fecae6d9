#region USING NAMESPACES

using System;

#endregion

namespace OSOT.CollectorMechanism
{
    /// <summary>
    /// Error codes that would be set as tagvalue for collection_error_code[optimization tag] in optimizedtemplate.
    /// </summary>
    public enum CollectionErrorCodes : uint
    {
        /// <summary>
        /// Numeric values written into results. Keep them stable.
        /// </summary>
        COLLECTION_SUCCESS = 0x0, //Collection successful.
        COLLECTION_FAIL = 0x1, //Collection failed.
        COLLECION_SKIPPED = 0x2 //Collection was skipped.
    };

    /// <summary>
    /// Enum for type of value read from windows registry.
    /// </summary>
    public enum ValueType
    {
        BINARY,
        DWORD,
        EXPANDED_STRING,
        MULTI_STRING,
        STRING
    };

    /// <summary>
    /// Enum for type of base key in windows registry.
    /// </summary>
    public enum BaseKey : uint
    {
        /// <summary>
        /// The values equal the predefined Win32 root key handles (for example HKEY_CLASSES_ROOT is
        /// 0x80000000). 0x80000004 is not listed.
        /// </summary>
        HKEY_CLASSES_ROOT = 0x80000000,
        HKEY_CURRENT_USER = 0x80000001,
        HKEY_LOCAL_MACHINE = 0x80000002,
        HKEY_USERS = 0x80000003,
        HKEY_CURRENT_CONFIG = 0x80000005
    };
}
