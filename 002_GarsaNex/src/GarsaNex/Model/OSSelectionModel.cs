/*
 * Turns a comma-separated run-on-OS attribute into four observable lists and back into a delimited
 * display string. On construction every entry of OS.DicOS goes to exactly one of
 * IncludeOSCollection (plain id in the attribute), ExcludeOSCollection (id prefixed with '-') or
 * OtherOsCollection (not mentioned), and a separate copy of each goes into AllOsCollection. The
 * Move methods then shift OSInfo objects between Other and the include or exclude list, leaving
 * AllOsCollection untouched. GetSelectedOSList serialises the current include and exclude lists,
 * and OriginalValue keeps the unparsed attribute text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using GarsaNex.Common;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.Model
{
    public class OSSelectionModel : ViewModelBase
    {
        /// <summary>
        /// Control characters used as separators in GetSelectedOSList: OSNameDelim goes between
        /// entries, OSIdDelim between an id and its name.
        /// </summary>
        public const char OSNameDelim = (char)0x2;
        public const char OSIdDelim = (char)0x4;

        public ObservableCollection<OSInfo> AllOsCollection { get; set; }
        public ObservableCollection<OSInfo> OtherOsCollection { get; set; }
        public ObservableCollection<OSInfo> IncludeOSCollection { get; set; }
        public ObservableCollection<OSInfo> ExcludeOSCollection { get; set; }

        public string OriginalValue
        {
            get
            {
                return originalAttributeValue;
            }
        }

        private string originalAttributeValue = string.Empty;

        /// <summary>
        /// The collections are created before parsing because ConvertXMLInputToCollection adds to
        /// them.
        /// </summary>
        public OSSelectionModel(XmlAttribute runOnOsAttribute)
        {
            AllOsCollection = new ObservableCollection<OSInfo>();
            OtherOsCollection = new ObservableCollection<OSInfo>();
            ExcludeOSCollection = new ObservableCollection<OSInfo>();
            IncludeOSCollection = new ObservableCollection<OSInfo>();

            ConvertXMLInputToCollection(runOnOsAttribute);
        }

        /// <summary>
        /// Example with dictionary keys A, B, C and attribute "A,-B": A goes to Include, B to
        /// Exclude, C to Other, and All receives A, B, C in dictionary order. Tokens are compared
        /// exactly, case-sensitive and untrimmed, so " A" would not match A; tokens naming no
        /// dictionary key are ignored.
        /// </summary>
        private void ConvertXMLInputToCollection(XmlAttribute runOnOsAttribute)
        {
            string xmlValue = string.Empty;

            // A null attribute leaves xmlValue and OriginalValue empty.
            if (runOnOsAttribute != null)
            {
                xmlValue = originalAttributeValue = runOnOsAttribute.Value;
            }

            string[] osArr = xmlValue.Split(',');

            //Iterate through all defined OS.
            for (int i = 0; i < OS.DicOS.Count; i++)
            {
                var keyName = OS.DicOS.ElementAt(i).Key;
                var value = OS.DicOS.ElementAt(i).Value;

                bool bFound = false;

                //Look for the OS in the list.
                foreach (var tempVal in osArr)
                {
                    // The first token that matches the key decides its list, and break ends the
                    // search, so with "-A,A" the key A lands in Exclude.
                    if (tempVal.StartsWith("-"))
                    {
                        if (tempVal.Substring(1).Equals(keyName))
                        {
                            ExcludeOSCollection.Add(new OSInfo(keyName, value));
                            bFound = true;
                            break;
                        }
                    }
                    else
                    {
                        if (tempVal.Equals(keyName))
                        {
                            IncludeOSCollection.Add(new OSInfo(keyName, value));
                            bFound = true;
                            break;
                        }
                    }
                }

                if (!bFound)
                {
                    OtherOsCollection.Add(new OSInfo(keyName, value));
                }

                // All receives a new OSInfo rather than the instance placed in the other list, so
                // selecting one leaves the other unchanged.
                AllOsCollection.Add(new OSInfo(keyName, value));
            }
        }

        /// <summary>
        /// Builds the string from the current lists. With Include [A/NameA] and Exclude [B/NameB]
        /// the result is A&lt;OSIdDelim&gt;+NameA&lt;OSNameDelim&gt;-B&lt;OSIdDelim&gt;-NameB. When
        /// only exclusions exist it starts with a "*" entry labelled "+ Any Operating System" so
        /// the exclusions follow something; with both lists empty it returns an empty string.
        /// </summary>
        public string GetSelectedOSList()
        {
            string SelectedOSList = string.Empty;

            if (ExcludeOSCollection.Count > 0 && IncludeOSCollection.Count == 0)
            {
                SelectedOSList = "*" + OSIdDelim + "+ Any Operating System";
            }

            foreach (var osInfo in IncludeOSCollection)
            {
                // The first include entry gets no leading separator; later ones are prefixed with
                // OSNameDelim.
                if (SelectedOSList.Equals(string.Empty))
                {
                    SelectedOSList = osInfo.OSId + OSIdDelim + "+" + osInfo.OsName;
                }
                else
                {
                    SelectedOSList = SelectedOSList + OSNameDelim + osInfo.OSId + OSIdDelim + "+" + osInfo.OsName;
                }
            }

            foreach (var osInfo in ExcludeOSCollection)
            {
                // Every exclusion is prefixed with OSNameDelim, and both its id and its name get a
                // "-" mark.
                SelectedOSList = SelectedOSList + OSNameDelim + "-" + osInfo.OSId + OSIdDelim + "-" + osInfo.OsName;
            }

            return SelectedOSList;
        }

        private void SelectNextItemInList(IList<OSInfo> Collection, OSInfo osInfoObj)
        {
            if (Collection.Count == 1) return;
        }

        #region Button Event
        /// <summary>
        /// A null argument does nothing; the object moves only if Remove finds it in
        /// OtherOsCollection, so an object that is not there is never added to the include list.
        /// </summary>
        public void MoveToIncludeList(OSInfo osInfoObj)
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
        /// Copies every Other entry to the end of the include list in order, then empties Other;
        /// Clear runs after the loop ends, so the collection is not changed while it is enumerated.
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
        public void MoveToExcludeList(OSInfo osInfoObj)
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
        /// Returns an included object to OtherOsCollection, appended at the end rather than at its
        /// earlier position.
        /// </summary>
        public void MoveToOSListFromInclude(OSInfo osInfoObj)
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

        public void MoveToOSListFromExclude(OSInfo osInfoObj)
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
        /// Empties the exclude list into Other; afterwards GetSelectedOSList no longer emits the
        /// "*" entry unless exclusions are added again.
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
