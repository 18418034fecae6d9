/*
 * Turns a comma-separated release-version attribute into observable lists and back into a
 * delimited string, using the same four-list layout as the OS selection but holding
 * ReleaseVersionInfo items taken from ReleaseVersion.DicReleaseVer. On construction each
 * dictionary entry goes to IncludeOSCollection if its id appears as a token and otherwise to
 * OtherOsCollection, and a separate copy always goes to AllOsCollection. Parsing recognises only
 * exact tokens, so ExcludeOSCollection starts empty and is filled only by the Move methods.
 * GetSelectedReleaseVersionList serialises the include and exclude lists, and OriginalValue keeps
 * the raw attribute text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections.ObjectModel;
using GarsaNex.Common;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.Model
{
    public class ReleaseVersionSelectionModel : ViewModelBase
    {
        /// <summary>
        /// Same separator characters as OSSelectionModel: OSNameDelim between entries, OSIdDelim
        /// between id and name.
        /// </summary>
        public const char OSNameDelim = (char)0x2;
        public const char OSIdDelim = (char)0x4;

        public ObservableCollection<ReleaseVersionInfo> AllOsCollection { get; set; }
        public ObservableCollection<ReleaseVersionInfo> OtherOsCollection { get; set; }
        public ObservableCollection<ReleaseVersionInfo> IncludeOSCollection { get; set; }
        public ObservableCollection<ReleaseVersionInfo> ExcludeOSCollection { get; set; }

        public string OriginalValue
        {
            get
            {
                return originalAttributeValue;
            }
        }

        private string originalAttributeValue = string.Empty;

        /// <summary>
        /// The collections are created before parsing because the parser adds to them.
        /// </summary>
        public ReleaseVersionSelectionModel(XmlAttribute runOnOsAttribute)
        {
            AllOsCollection = new ObservableCollection<ReleaseVersionInfo>();
            OtherOsCollection = new ObservableCollection<ReleaseVersionInfo>();
            ExcludeOSCollection = new ObservableCollection<ReleaseVersionInfo>();
            IncludeOSCollection = new ObservableCollection<ReleaseVersionInfo>();

            ConvertXMLInputToCollection(runOnOsAttribute);
        }

        /// <summary>
        /// Example with keys R1, R2, R3 and attribute "R2,R9": R2 goes to Include, R1 and R3 to
        /// Other, R9 is ignored, and All receives R1, R2, R3 in dictionary order. Comparison is
        /// exact and case-sensitive, with no trimming.
        /// </summary>
        private void ConvertXMLInputToCollection(XmlAttribute runOnOsAttribute)
        {
            string xmlValue = string.Empty;

            // A null attribute leaves OriginalValue empty.
            if (runOnOsAttribute != null)
            {
                xmlValue = originalAttributeValue = runOnOsAttribute.Value;
            }

            string[] osArr = xmlValue.Split(',');

            //Iterate through all defined OS.
            for (int i = 0; i < ReleaseVersion.DicReleaseVer.Count; i++)
            {
                var keyName = ReleaseVersion.DicReleaseVer.ElementAt(i).Key;
                var value = ReleaseVersion.DicReleaseVer.ElementAt(i).Value;

                bool bFound = false;

                //Look for the OS in the list.
                foreach (var tempVal in osArr)
                {
                    // break stops at the first matching token, so a repeated id adds the entry
                    // only once.
                    if (tempVal.Equals(keyName))
                    {                        
                        IncludeOSCollection.Add(new ReleaseVersionInfo(keyName, value));
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    OtherOsCollection.Add(new ReleaseVersionInfo(keyName, value));
                }

                AllOsCollection.Add(new ReleaseVersionInfo(keyName, value));
            }
        }

        /// <summary>
        /// With Include [R1/Name1] and Exclude [R2/Name2] the result is
        /// R1&lt;OSIdDelim&gt;Name1&lt;OSNameDelim&gt;-R2&lt;OSIdDelim&gt;Name2. Include entries
        /// carry no "+", and exclusions mark only the id with "-". With exclusions alone the string
        /// starts with the "*" entry; with both lists empty it is empty.
        /// </summary>
        public string GetSelectedReleaseVersionList()
        {
            string SelectedOSList = string.Empty;

            if (ExcludeOSCollection.Count > 0 && IncludeOSCollection.Count == 0)
            {
                SelectedOSList = "*" + OSIdDelim + "+ Any Operating System";
            }
            foreach (var osInfo in IncludeOSCollection)
            {
                if (SelectedOSList.Equals(string.Empty))
                {
                    SelectedOSList = osInfo.ReleaseVersionId + OSIdDelim + osInfo.ReleaseVersionName;
                }
                else
                {
                    SelectedOSList = SelectedOSList + OSNameDelim + osInfo.ReleaseVersionId + OSIdDelim + osInfo.ReleaseVersionName;
                }
            }
            foreach (var osInfo in ExcludeOSCollection)
            {
                SelectedOSList = SelectedOSList + OSNameDelim + "-" + osInfo.ReleaseVersionId + OSIdDelim + osInfo.ReleaseVersionName;
            }
            return SelectedOSList;
        }

        private void SelectNextItemInList(IList<ReleaseVersionInfo> Collection, ReleaseVersionInfo osInfoObj)
        {
            if (Collection.Count == 1) return;
        }

        #region Button Event
        /// <summary>
        /// A null argument does nothing; the item moves only if Remove finds it in
        /// OtherOsCollection.
        /// </summary>
        public void MoveToIncludeList(ReleaseVersionInfo osInfoObj)
        {
            if (osInfoObj == null)
            {
                return;
            }

            SelectNextItemInList(OtherOsCollection, osInfoObj);

            // Adding the object in Include List.
            if (OtherOsCollection.Remove(osInfoObj))
            {
                IncludeOSCollection.Add(osInfoObj);
            }
        }

        /// <summary>
        /// Appends all Other items to the include list in order, then clears Other once enumeration
        /// has ended.
        /// </summary>
        public void MoveAllToIncludeList()
        {
            foreach (var item in OtherOsCollection)
            {
                IncludeOSCollection.Add(item);
            }

            OtherOsCollection.Clear();
        }

        /// <summary>
        /// Same rule as MoveToIncludeList, targeting the exclude list.
        /// </summary>
        public void MoveToExcludeList(ReleaseVersionInfo osInfoObj)
        {
            if (osInfoObj == null)
            {
                return;
            }

            SelectNextItemInList(OtherOsCollection, osInfoObj);

            if (OtherOsCollection.Remove(osInfoObj))
            {
                ExcludeOSCollection.Add(osInfoObj);
            }
        }

        public void MoveAllToExcludeList()
        {
            foreach (var item in OtherOsCollection)
            {
                ExcludeOSCollection.Add(item);
            }

            OtherOsCollection.Clear();
        }

        /// <summary>
        /// Moved items are appended to the end of Other, not restored to their earlier position.
        /// </summary>
        public void MoveToOSListFromInclude(ReleaseVersionInfo osInfoObj)
        {
            if (osInfoObj == null)
            {
                return;
            }

            SelectNextItemInList(IncludeOSCollection, osInfoObj);

            // Adding the object in All OS List.
            if (IncludeOSCollection.Remove(osInfoObj))
            {
                OtherOsCollection.Add(osInfoObj);
            }
        }

        public void MoveAllToOSListFromInclude()
        {
            foreach (var item in IncludeOSCollection)
            {
                OtherOsCollection.Add(item);
            }

            IncludeOSCollection.Clear();
        }

        public void MoveToOSListFromExclude(ReleaseVersionInfo osInfoObj)
        {
            if (osInfoObj == null)
            {
                return;
            }

            SelectNextItemInList(ExcludeOSCollection, osInfoObj);

            if (ExcludeOSCollection.Remove(osInfoObj))
            {
                OtherOsCollection.Add(osInfoObj);
            }
        }

        /// <summary>
        /// Clearing the exclude list also drops the "*" entry from the next serialised string when
        /// the include list is empty.
        /// </summary>
        public void MoveAllToOSListFromExclude()
        {
            foreach (var item in ExcludeOSCollection)
            {
                OtherOsCollection.Add(item);
            }

            ExcludeOSCollection.Clear();
        }
        #endregion
    }
}
