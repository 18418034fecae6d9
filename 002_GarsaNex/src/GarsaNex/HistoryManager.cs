/*
 * Records optimization and rollback runs inside the XML documents it archives, and rebuilds a
 * time-ordered history list from the archived documents. Both save methods find or create a
 * globalVarList under the document's sequence element, stamp it with the machine name and a
 * date/time element, then hand the document to the archiver. GetHistoryDetails walks the
 * archiver's file names, reads those stamps back and turns each one into a HistoryDetails entry.
 * The single instance owns one list that GetHistoryDetails clears and refills in place, so
 * HistoryEntriesList and GetEnumerator both see whatever the last rebuild produced.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using GarsaNex.Common;
using GarsaNex.Model;
using _Logger;

#endregion

namespace GarsaNex
{
    /// <summary>
    /// Only one instance exists, created lazily through Instance; the constructor is private, so
    /// callers never construct it directly.
    /// </summary>
    internal class HistoryManager
    {
        #region Variables declaration

        /// <summary>
        /// volatile keeps the double-checked locking in Instance from handing another thread a
        /// reference to a partly constructed object.
        /// </summary>
        private static volatile HistoryManager instance;
        private static object syncRoot = new Object();
        private XMLArchiver _archiveObj;
        private string _archiveFolder;
        /// <summary>
        /// Shared result list that every GetHistoryDetails call clears and refills but never
        /// replaces, so references handed out earlier see later rebuilds.
        /// </summary>
        private List<HistoryDetails> _lstHistoryDetails; 
        #endregion

        #region Methods
        /// <summary>
        /// Singleton implementation
        /// </summary>
        public static HistoryManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both passed the outer check from creating two instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new HistoryManager();
                    }
                }

                return instance;
            }
        }

        public string ArchiveFolder
        {
            get
            {
                return _archiveFolder;
            }
            set
            {
                _archiveFolder = value;
                // Setting the folder also pushes it to the archiver, so the path this class
                // reports is the same one that files are written to and read from.
                _archiveObj.FolderPath = value;
            }
        }
        
        public List<HistoryDetails> HistoryEntriesList
        {
            get
            {
                // Returns the live list, not a copy; its contents are only as fresh as the last
                // GetHistoryDetails call, and it is empty before the first one.
                return _lstHistoryDetails;
            }
        }

        HistoryManager()
        {
            // The field is typed XMLArchiver but holds a FileArchiver; every save and read goes
            // through it.
            _archiveObj = new FileArchiver();
            _lstHistoryDetails = new List<HistoryDetails>();
        }

        public IEnumerator<HistoryDetails> GetEnumerator()
        {
            // Because this is an iterator, the rebuild runs on the first MoveNext, not when
            // GetEnumerator is called. If another GetHistoryDetails call changes the shared list
            // during enumeration, the List enumerator throws InvalidOperationException.
            GetHistoryDetails();
            foreach (HistoryDetails entry in _lstHistoryDetails)
                yield return entry;
        }

        public bool AddFileToArchive(XmlDocument docNode, string fileName)
        {
            // The result is the archiver's own success flag for storing the document under
            // fileName.
            return _archiveObj.AddFile(docNode, fileName);
        }

        public bool SaveOptimizeResult(XmlDocument xmlDoc, string fileName)
        {
            try
            {
                // The path starts from the document node, so it matches a globalVarList below a
                // sequence element at any depth; the fallback lookup of sequence likewise takes
                // the first match.
                XmlNode globalNode =
                    xmlDoc.SelectSingleNode(".//sequence//globalVarList");
                if (globalNode == null)
                {
                    XmlNode sequenceNode = xmlDoc.SelectSingleNode(".//sequence");
                    // Without a sequence element there is nowhere to attach the stamps, so nothing
                    // is archived and false is returned.
                    if (sequenceNode == null)
                        return false;

                    globalNode = xmlDoc.CreateElement("globalVarList");
                    if (globalNode == null)
                        return false;

                    XmlNode machineNameNode = xmlDoc.CreateElement("machineName");
                    if (machineNameNode != null)
                    {
                        machineNameNode.InnerText = Environment.MachineName;
                        globalNode.AppendChild(machineNameNode);
                    }

                    XmlNode optDetailsNode = xmlDoc.CreateElement("optDetails");
                    if (optDetailsNode == null)
                        return false;

                    XmlAttribute dateAttr = xmlDoc.CreateAttribute("date");
                    // The invariant culture keeps the slash literal whatever the user's date
                    // separator is, so the value matches the MM/dd/yyyy HH:mm:ss format that
                    // GetHistoryDetails tries first.
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    optDetailsNode.Attributes.Append(dateAttr);

                    XmlAttribute timeAttr = xmlDoc.CreateAttribute("time");
                    timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    optDetailsNode.Attributes.Append(timeAttr);

                    globalNode.AppendChild(optDetailsNode);
                    // globalVarList is attached only after its children are built, as the last
                    // child of the sequence element.
                    sequenceNode.AppendChild(globalNode);
                }
                else
                {
                    // Each save reuses an existing machineName and optDetails, since readers only
                    // take the first match.
                    XmlNode machineNameNode = globalNode.SelectSingleNode(".//machineName") ?? xmlDoc.CreateElement("machineName");
                    if (machineNameNode != null)
                    {
                        machineNameNode.InnerText = Environment.MachineName;
                        // AppendChild on a node already in the tree moves it, so an existing
                        // machineName becomes the last child of globalVarList instead of being
                        // duplicated.
                        globalNode.AppendChild(machineNameNode);
                    }
                    XmlNode optDetailsNode = globalNode.SelectSingleNode(".//optDetails") ?? xmlDoc.CreateElement("optDetails");
                    if (optDetailsNode == null)
                        return false;

                    XmlAttribute dateAttr = xmlDoc.CreateAttribute("date");
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    // XmlAttributeCollection.Append replaces an attribute of the same name, so
                    // re-stamping an existing optDetails overwrites its date and time instead of
                    // adding second copies.
                    optDetailsNode.Attributes.Append(dateAttr);

                    XmlAttribute timeAttr = xmlDoc.CreateAttribute("time");
                    timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    optDetailsNode.Attributes.Append(timeAttr);

                    globalNode.AppendChild(optDetailsNode);
                }

                // Any exception from the XML edits or from archiving is caught below and reported
                // as false, by which point the document may already be partly modified.
                return AddFileToArchive(xmlDoc, fileName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same structure as SaveOptimizeResult, but it writes a rollbackDetails element, which
        /// GetHistoryDetails reports as a Rollback entry.
        /// </summary>
        public bool SaveRollbackResult(XmlDocument xmlDoc, string fileName)
        {
            try
            {
                var globalNode =
                    xmlDoc.SelectSingleNode(".//sequence//globalVarList");
                if (globalNode == null)
                {
                    var sequenceNode = xmlDoc.SelectSingleNode(".//sequence");
                    if (sequenceNode == null)
                        return false;

                    globalNode = xmlDoc.CreateElement("globalVarList");
                    if (globalNode == null)
                        return false;

                    XmlNode machineNameNode = xmlDoc.CreateElement("machineName");
                    if (machineNameNode != null)
                    {
                        machineNameNode.InnerText = Environment.MachineName;
                        globalNode.AppendChild(machineNameNode);
                    }

                    var optDetailsNode = xmlDoc.CreateElement("rollbackDetails");
                    if (optDetailsNode == null)
                        return false;

                    var dateAttr = xmlDoc.CreateAttribute("date");
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    optDetailsNode.Attributes.Append(dateAttr);

                    var timeAttr = xmlDoc.CreateAttribute("time");
                    timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    optDetailsNode.Attributes.Append(timeAttr);

                    globalNode.AppendChild(optDetailsNode);
                    sequenceNode.AppendChild(globalNode);
                }
                else
                {
                    // When globalVarList already exists, each call appends a new rollbackDetails
                    // element and leaves machineName untouched.
                    var optDetailsNode = xmlDoc.CreateElement("rollbackDetails");
                    if (optDetailsNode == null)
                        return false;

                    var dateAttr = xmlDoc.CreateAttribute("date");
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    optDetailsNode.Attributes.Append(dateAttr);

                    var timeAttr = xmlDoc.CreateAttribute("time");
                    timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    optDetailsNode.Attributes.Append(timeAttr);

                    globalNode.AppendChild(optDetailsNode);
                }

                return AddFileToArchive(xmlDoc, fileName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public List<HistoryDetails> GetHistoryDetails()
        {
            // Clearing first means the list holds only what this pass finds; a file for which
            // GetFile returns null contributes nothing.
            _lstHistoryDetails.Clear();
            foreach (string file in _archiveObj)
            {
                XmlDocument doc = _archiveObj.GetFile(file);
                if (doc != null)
                {
                    // This path is relative to the document node, so it only matches when sequence
                    // is the root element.
                    XmlNode globalVarNode = doc.SelectSingleNode("sequence//globalVarList");
                    string description = string.Empty;
                    if (globalVarNode != null)
                    {
                        if (globalVarNode.ParentNode != null)
                        {
                            // The description comes from the element that directly contains
                            // globalVarList; without that attribute it stays empty.
                            XmlAttribute descriptionAttr = globalVarNode.ParentNode.Attributes["description"];
                            if (descriptionAttr != null)
                                description = descriptionAttr.Value;
                        }

                        var machineNameNode = globalVarNode.SelectSingleNode(".//machineName");
                        // A globalVarList without machineName yields an empty machine name.
                        string machineName = machineNameNode != null ? machineNameNode.InnerText : string.Empty;

                        XmlNode optimizeDetailNode = globalVarNode.SelectSingleNode(".//optDetails");
                        if (optimizeDetailNode != null)
                        {
                            // Both date and time attributes are read without a null check, relying
                            // on the save methods always writing them.
                            string dateVal = optimizeDetailNode.Attributes["date"].Value;
                            string timeVal = optimizeDetailNode.Attributes["time"].Value;

                            DateTime timeStamp;
                            try
                            {
                                // Date and time are joined with one space so that a single
                                // combined format can parse them, for example a time of 14:05:09
                                // after the date.
                                timeStamp = DateTime.ParseExact(dateVal + " " + timeVal,
                                    "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                // A failed parse shows a dialog and then retries with dashes as
                                // the date separator; if that also fails, the whole file is
                                // skipped.
                                CommonHelper.ShowDialog("Failed", "GetHistoryDetails: " + ex.Message);
                                try
                                {
                                    timeStamp = DateTime.ParseExact(dateVal + " " + timeVal,
                                        "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                                }
                                catch (Exception ex1)
                                {
                                    Logger.Write(LogLevel.Debug, ex1);
                                    // continue leaves the rest of this file's processing, so no
                                    // Rollback entry is produced for it either.
                                    continue;
                                }
                            }
                            HistoryDetails histDetails = new HistoryDetails();
                            histDetails.TemplateName = file;
                            histDetails.Description = description;
                            histDetails.MachineName = machineName;
                            histDetails.TimeStamp = timeStamp;
                            histDetails.OperationType = "Optimization";
                            histDetails.IsTemplateRollback = false;

                            _lstHistoryDetails.Add(histDetails);
                        }

                        XmlNode rollbackDetailNode = globalVarNode.SelectSingleNode(".//rollbackDetails");
                        if (rollbackDetailNode != null)
                        {
                            string dateVal = rollbackDetailNode.Attributes["date"].Value;
                            string timeVal = rollbackDetailNode.Attributes["time"].Value;
                            DateTime timeStamp;
                            try
                            {
                                timeStamp = DateTime.ParseExact(dateVal + " " + timeVal,
                                    "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(LogLevel.Debug, ex);
                                // A bad rollback timestamp drops only this file's Rollback entry,
                                // because its Optimization entry has already been added.
                                continue;
                            }

                            HistoryDetails histDetails = new HistoryDetails();
                            histDetails.TemplateName = file;
                            histDetails.Description = description;
                            histDetails.MachineName = machineName;
                            histDetails.TimeStamp = timeStamp;
                            histDetails.OperationType = "Rollback";
                            histDetails.IsTemplateRollback = false;
                            // Marks the entry added just before this one: this file's Optimization
                            // entry when it had one, otherwise the last entry from an earlier
                            // file.
                            if (_lstHistoryDetails.Count > 0)
                            {
                                _lstHistoryDetails[_lstHistoryDetails.Count - 1].IsTemplateRollback = true;
                            }

                            _lstHistoryDetails.Add(histDetails);
                        }
                    }
                }
            }
            // Sorting ascending by timestamp after all files are read makes the order independent
            // of the archiver's enumeration order; List.Sort is not stable, so entries with equal
            // timestamps may come out in either order.
            _lstHistoryDetails.Sort((entry1, entry2) => DateTime.Compare(entry1.TimeStamp, entry2.TimeStamp));

            return _lstHistoryDetails;
        }
        #endregion
    }
}
