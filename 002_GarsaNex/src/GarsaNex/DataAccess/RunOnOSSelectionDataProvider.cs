/*
 * Turns a comma-separated list of OS ids from a sequence step into a dictionary for display. Each
 * key is a signed label and each value is the original token. Names are looked up among the
 * osEntry elements of the document's osCollection. A null or empty step string returns an empty
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GarsaNex.DataAccess
{
    public class RunOnOSSelectionDataProvider
    {
        public Dictionary<string, string> GetOSFilterlist(XmlDocument xmlDoc, string xmlNodeStep)
        {
            Dictionary<string, string> osFilterList = new Dictionary<string, string>();

            if (xmlNodeStep != null && xmlNodeStep != string.Empty)
            {
                // OS collection 
                XmlNode osCollection = null;
                osCollection = xmlDoc.SelectSingleNode("sequence//globalVarList//osCollection");

                List<string> osList = new List<string>(xmlNodeStep.Split(','));
                foreach (string osId in osList)
                {
                    string osIdStr = osId;
                    bool isNeg = false;
                    if (osId.StartsWith("-"))
                    {
                        isNeg = true;
                        // For a token such as "-5", splitting on '-' yields "" and "5", so index 1
                        // is the bare id used in the lookup.
                        osIdStr = osIdStr.Split('-')[1];
                    }
                    // The id goes into the XPath predicate unquoted, so the attribute is compared
                    // with the token as written.
                    string xpath = "//osEntry[@osId=" + osIdStr + "]";
                    XmlNode osNodeRef = osCollection.SelectSingleNode(xpath);

                    // Add negasign: -
                    if (isNeg == true)
                    {                                              
                        // Dictionary.Add throws ArgumentException if a label repeats, for example
                        // when the same id appears twice with the same sign.
                        osFilterList.Add("-" + osNodeRef.Attributes["name"].Value, osId);                       
                    }
                    // Any operating system
                    else if (osId == "*")
                    {
                        osFilterList.Add("+ Any Operating System", osId);
                    }
                    // Add + sign
                    else
                    {                     
                        // The value stays the raw token, so "-5" and "5" both keep their original
                        // form for the caller.
                        osFilterList.Add("+" + osNodeRef.Attributes["name"].Value, osId);                     
                    }
                }
            }

            return osFilterList;
        }
    }
}
