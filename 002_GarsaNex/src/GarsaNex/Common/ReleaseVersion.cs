/*
 * Maps Windows ReleaseId strings to display labels. GetCurrentOSReleaseVersion returns the
 * ReleaseId as an int, which has to be turned back into a string to look it up here.
 */
using System.Collections.Generic;

namespace GarsaNex.Common
{
    public class ReleaseVersion
    {
        public static readonly Dictionary<string, string> DicReleaseVer;
        static ReleaseVersion()
        {
            DicReleaseVer = new Dictionary<string, string>();
            DicReleaseVer["1507"] = "Build 1507";
            DicReleaseVer["1511"] = "Build 1511";
            DicReleaseVer["1607"] = "Build 1607";
            DicReleaseVer["1703"] = "Build 1703";
            DicReleaseVer["1709"] = "Build 1709";
            DicReleaseVer["1803"] = "Build 1803";
            DicReleaseVer["1809"] = "Build 1809";
            DicReleaseVer["1903"] = "Build 1903";
            DicReleaseVer["1909"] = "Build 1909";
            DicReleaseVer["2004"] = "Build 2004";
            // This key's label is not "Build " followed by the key.
            DicReleaseVer["2009"] = "Build 20H2";
        }
    }
}
