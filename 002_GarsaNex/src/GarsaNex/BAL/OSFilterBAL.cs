using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using System;
using System.Text.RegularExpressions;
using System.Xml;
using GarsaNex.DAL;
using GarsaNex.Model;

namespace GarsaNex.BAL
{
    /// <summary>
    /// Removes or marks steps that do not apply to the current machine, using a step's runOnOs list
    /// and its osReleaseId range.
    /// </summary>
    public class OSFilterBAL
    {
        #region Class member variables

        /// <summary>
        /// Read once, when the class is first used. Every filter call compares against this same
        /// snapshot of the OS version.
        /// </summary>
        private static SystemInfoModel sysInfo = SystemInfoDAL.getOperatingSystemInfo();

        private IAbstractCollectorFactory _collectorFactory;
        private IAbstractOSCollector _osCollector;

        #endregion // Class member variables

        #region Default constructor

        public OSFilterBAL()
        {
            // Initialize the collector using WMI collector factory
            _collectorFactory = new WMICollectorFactory();
            _osCollector = _collectorFactory.CreateOSCollector();
        }

        #endregion // Default constructor 
		
		/// <summary>
        /// Method to validate the XML based on the source attribute and remove non suitable OS
        /// </summary>
        /// <param name="templateDoc">template document</param>
        /// <param name="skipStep">mark unsuitable steps as skipped instead of removing them</param>
        /// <returns>always true</returns>
        public bool GetFilteredTemplate(XmlDocument templateDoc, bool skipStep)
       {
            // calculate the current OS attribute value
            var osAttributes = new System.Collections.Generic.List<string>();
            // The keys of Common.OS.DicOS are the tokens a runOnOs list is matched against.
            // Matching is exact and case-sensitive.
            foreach (var key in Common.OS.DicOS.Keys)
            {
                osAttributes.Add(key);
            }

            // select all steps which be filtered in this template
            XmlNodeList currentNodeList = templateDoc.SelectNodes(".//step");

            // Snapshot the steps into a list so that removing nodes from the document below does
            // not disturb the enumeration.
            var stepNodes = new System.Collections.Generic.List<XmlNode>();
            foreach (XmlNode stepNode in currentNodeList)
                stepNodes.Add(stepNode);

            foreach (XmlNode node in stepNodes)
            {
                string templatenode = string.Empty;
                string targetnode = string.Empty;
                try
                {
                    XmlAttribute runOnOsAttr = node.Attributes["runOnOs"];
                    if (runOnOsAttr != null)
                    {
                        templatenode = runOnOsAttr.Value;
                    }
                    else
                        templatenode = string.Empty;
                }
                catch (Exception)
                {
                    // A step whose attributes cannot be read is left untouched, and its
                    // osReleaseId check is skipped as well.
                    continue;
                }

                // A missing or empty runOnOs means this check lets the step through.
                if (!string.IsNullOrEmpty(templatenode))
                {
                    bool runStep = false;
                    // Tokens are processed left to right and are not trimmed, so "A, B" tests "
                    // B". An exclusion "-X" that matches the current OS ends the scan with false.
                    // An inclusion match ends it with true. "*" sets true but keeps scanning, so
                    // on OS X "*,-X" gives false while "X,-X" gives true.
                    string[] osAttrList = templatenode.Split(',');
                    foreach (string att in osAttrList)
                    {
                        if (att.StartsWith("-"))
                        {
                            if (osAttributes.IndexOf(att.Substring(1)) == -1)
                                continue;
                            runStep = false;
                            break;
                        }
                        else if (att.Equals("*"))
                        {
                            runStep = true;
                        }
                        else
                        {
                            if (osAttributes.IndexOf(att) != -1)
                            {
                                runStep = true;
                                break;
                            }
                        }
                    }

                    if (!runStep)
                    {
                        // With skipStep the node stays, marked skipStep="true". Appending it again
                        // in the release-id check replaces the attribute instead of adding a
                        // second one.
                        if (skipStep)
                        {
                            XmlAttribute objAttr = templateDoc.CreateAttribute("skipStep");
                            objAttr.Value = "true";
                            node.Attributes.Append(objAttr);
                        }
                        else
                        {
                            // Remove the node as the step is not applicable for template
                            node.ParentNode.RemoveChild(node);
                            // The node is detached, so its release-id check is skipped.
                            continue;
                        }
                    }
                }

                try
                {
                    XmlAttribute releaseIdAttr = node.Attributes["osReleaseId"];
                    if (releaseIdAttr != null)
                    {
                        targetnode = releaseIdAttr.Value;
                    }
                    else
                        targetnode = string.Empty;
                }
                catch (Exception)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(targetnode))
                {
                    // A value that fails ValidateAttributeSyntax leaves runStep true, so a
                    // malformed osReleaseId never filters a step out.
                    bool runStep = true;

                    int osReleaseId = int.Parse(sysInfo.Version);

                    if (ValidateAttributeSyntax(targetnode))
                    {
                        if (!ValidateOSReleaseIdWithTargetConfiguration(targetnode, osReleaseId))
                        {
                            runStep = false;
                        }
                    }
                    

                    if (!runStep)
                    {
                        if (skipStep)
                        {
                            XmlAttribute objAttr = templateDoc.CreateAttribute("skipStep");
                            objAttr.Value = "true";
                            node.Attributes.Append(objAttr);
                        }
                        else
                        {
                            // Remove the node as the step is not applicable for template
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validate the build string to be in correct build string pattern
        /// supported patterns:
        ///     Opened range
        ///         10240+
        ///         10240+, !(10247, 10249)
        ///     Closed Range
        ///         10240-10250
        ///         10240-10250, !(10247, 10249)
        /// </summary>
        /// <param name="value">Source string</param>
        /// <returns>True OR False</returns>
        public static bool ValidateAttributeSyntax(string value)
        {
            // Each release id must be exactly four digits. Accepted forms are 1000+, 1000+,
            // !(1100, 1200), 1000-2000 and 1000-2000, !(1100). Whitespace is allowed only around
            // the comma and inside the parentheses.
            string strOpenedRange =                         @"^\d{4,4}[+]$";
            string strOpenedWithExcludedRange =             @"^\d{4,4}[+][\s]*[,][\s]*[!][(]([\s]*\d{4,4}[\s]*[,]?[\s]*)+[)]$";
            string strClosedRange =                         @"^\d{4,4}[-]\d{4,4}$";
            string strClosedRangeWithExcludedRange =        @"^\d{4,4}[-]\d{4,4}[\s]*[,][\s]*[!][(]([\s]*\d{4,4}[\s]*[,]?[\s]*)+[)]$";


            if (Regex.IsMatch(value, strOpenedRange) 
                || Regex.IsMatch(value, strOpenedWithExcludedRange)
                || Regex.IsMatch(value, strClosedRange) 
                || Regex.IsMatch(value, strClosedRangeWithExcludedRange)
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validate the build number string to be existed in the current configuration range
        /// </summary>
        /// <param name="osReleaseIdAttr">string, target configuration OR range</param>
        /// <param name="curOSReleaseId">int, current OS release id</param>
        /// <returns>True or False</returns>
        public static bool ValidateOSReleaseIdWithTargetConfiguration(string osReleaseIdAttr, int curOSReleaseId)
        {
            // Without a comma there is no exclusion list. A '+' suffix means an open range and a
            // '-' means a closed range. Anything else falls through to false.
            if (!osReleaseIdAttr.Contains(","))
            {
                if (osReleaseIdAttr.EndsWith("+"))
                    return ProcessOpenedRange(osReleaseIdAttr, curOSReleaseId, null);
                else if (osReleaseIdAttr.Contains("-"))
                    return ProcessClosedRange(osReleaseIdAttr, curOSReleaseId, null);
            }
            else
            {
                // With a '!', only the part following it is scanned for excluded ids, and
                // Split(',')[0] yields the bare range. Example: "1000-2000, !(1500)" gives range
                // "1000-2000" and excluded [1500].
                int split = osReleaseIdAttr.Contains("!") ? 1 : 0;
                int[] excludedIdArr = GetExcludedReleaseIds(osReleaseIdAttr.Split('!')[split]);
                // '+' is tested before '-', so a value with both is treated as an open range.
                if (osReleaseIdAttr.Contains("+"))
                    return ProcessOpenedRange(osReleaseIdAttr.Split(',')[0], curOSReleaseId, excludedIdArr);
                else if (osReleaseIdAttr.Contains("-"))
                    return ProcessClosedRange(osReleaseIdAttr.Split(',')[0], curOSReleaseId, excludedIdArr);
            }

            // Invalid attribute by default
            return false;        
        }

        /// <summary>
        /// For osReleaseId attribute of format 10123+
        /// </summary>
        /// <param name="osReleaseIdAttr">Attribute Value</param>
        /// <param name="curOSReleaseId">Current OS ReleaseId</param>
        /// <param name="excludedIdArr">Array of excluded ids</param>
        /// <returns>true or false if the within opened range</returns>
        public static bool ProcessOpenedRange(string osReleaseIdAttr, int curOSReleaseId, int[] excludedIdArr)
        {
            int actualReleaseId;
            if (int.TryParse(osReleaseIdAttr.Replace('+', '\0'), out actualReleaseId))
            {
                if (excludedIdArr != null)
                {
                    // The lower bound is inclusive: with 1000+, ids from 1000 upward pass unless
                    // they are listed as excluded.
                    if (curOSReleaseId >= actualReleaseId && !IsIdInExcludedArr(curOSReleaseId, excludedIdArr))
                    {
                        return true;
                    }
                }
                else if (curOSReleaseId >= actualReleaseId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// For osReleaseId attribute of format 10231-15123
        /// </summary>
        /// <param name="osReleaseIdAttr">Attribute Value</param>
        /// <param name="curOSReleaseId">Current OS ReleaseId</param>
        /// <param name="excludedIdArr">Array of excluded ids</param>
        /// <returns>true or false if the within closed range</returns>
        public static bool ProcessClosedRange(string osReleaseIdAttr, int curOSReleaseId, int[] excludedIdArr)
        {
            string[] splitArray = osReleaseIdAttr.Split('-');

            int startReleaseId, endReleaseId;
            // Requires exactly one '-'. Both bounds are inclusive, and a start above the end
            // matches nothing. Example: 1000-2000 with 1500 excluded accepts 1000 and 2000 but not
            // 1500.
            if (splitArray.Length == 2 
                && int.TryParse(splitArray[0], out startReleaseId) 
                && int.TryParse(splitArray[1], out endReleaseId))
            {
                if (excludedIdArr != null)
                {
                    if (curOSReleaseId <= endReleaseId && curOSReleaseId >= startReleaseId && !IsIdInExcludedArr(curOSReleaseId, excludedIdArr))
                    {
                        return true;
                    }
                }
                else if (curOSReleaseId <= endReleaseId && curOSReleaseId >= startReleaseId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Method to check if the id exists in the excluded array else return false
        /// </summary>
        /// <param name="curOsReleaseId">current release id</param>
        /// <param name="excludedIdArr">array of excluded ids</param>
        /// <returns>true if already excluded, false if not</returns>
        private static bool IsIdInExcludedArr(int curOsReleaseId, int[] excludedIdArr)
        {
            // An empty array excludes nothing.
            foreach (int excludedId in excludedIdArr)
            {
                if (curOsReleaseId == excludedId)
                {
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Extract only the release Ids from the osReleaseId attribute
        /// Will associate with using "!(10123, 10234)"
        /// </summary>
        /// <param name="excludedIds">String with excluded range</param>
        /// <returns>array of excluded release ids</returns>
        public static int[] GetExcludedReleaseIds(string excludedIds)
        {
            // Regex to extract the release ids from the osReleaseId attribute
            string pattern = @"\d{4,4}";
            // Every four-digit run is taken, including one inside a longer number, so "12345"
            // yields 1234. "!(1100, 1200)" yields [1100, 1200], and text without digits yields an
            // empty array.
            Regex regEx = new Regex(pattern);

            MatchCollection matches = regEx.Matches(excludedIds);
            int[] listReleaseIds = new int[matches.Count];
            int j = 0;
            foreach (Match m in matches)
            {
                listReleaseIds[j++] = int.Parse(m.Value.ToString());
            }
            return listReleaseIds;
        }
    }
}
