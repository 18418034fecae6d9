/*
 * Holds a fixed lookup from numeric string codes to Windows product names, filled once by the
 * static constructor.
 */
using System.Collections.Generic;

namespace GarsaNex.Common
{
    public class OS
    {
        /// <summary>
        /// Keys are strings, so lookups need "7" rather than 7; readonly fixes only the field
        /// reference, not the entries.
        /// </summary>
        public static readonly Dictionary <string, string> DicOS;
        static OS()
        {
            DicOS = new Dictionary<string, string>();
            // Codes come in runs of three per product: the plain name, then 32-bit, then 64-bit.
            // Example: code 22 gives (22-1)/3 = 7 with remainder 0, which is the plain name of the
            // eighth product, Windows Server 2012 R2; remainder 1 would be 32-bit and remainder 2
            // would be 64-bit.
            DicOS["1"] = "Windows 7";
            DicOS["2"] = "Windows 7 32-bit";
            DicOS["3"] = "Windows 7 64-bit";
            DicOS["4"] = "Windows 8";
            DicOS["5"] = "Windows 8 32-bit";
            DicOS["6"] = "Windows 8 64-bit";
            DicOS["7"] = "Windows Server 2008 R2";
            DicOS["8"] = "Windows Server 2008 R2 32-bit";
            DicOS["9"] = "Windows Server 2008 R2 64-bit";
            DicOS["10"] = "Windows Server 2008";
            DicOS["11"] = "Windows Server 2008 32-bit";
            DicOS["12"] = "Windows Server 2008 64-bit";
            DicOS["13"] = "Windows 8.1";
            DicOS["14"] = "Windows 8.1 32-bit";
            DicOS["15"] = "Windows 8.1 64-bit";
            DicOS["16"] = "Windows 10";
            DicOS["17"] = "Windows 10 32-bit";
            DicOS["18"] = "Windows 10 64-bit";
            DicOS["19"] = "Windows Server 2012";
            DicOS["20"] = "Windows Server 2012 32-bit";
            DicOS["21"] = "Windows Server 2012 64-bit";
            DicOS["22"] = "Windows Server 2012 R2";
            DicOS["23"] = "Windows Server 2012 R2 32-bit";
            DicOS["24"] = "Windows Server 2012 R2 64-bit";
            DicOS["25"] = "Windows Server 2016";
            DicOS["26"] = "Windows Server 2016 32-bit";
            DicOS["27"] = "Windows Server 2016 64-bit";
        }
    }
}
