/*
 * Walks every action element of a loaded template XmlDocument, reads the machine's current state
 * for it through collectors obtained from the injected IAbstractCollectorFactory, and writes the
 * findings back into the same document as a collection child of each action. SetCollectionValues
 * drives the run. It loads the default user's NTUSER.DAT into HKEY_USERS\temp, reports progress
 * per action, and calls SetNodeCollection for the action and for a nested customOptimization
 * element. Its finally block unloads the hive. SetNodeCollection dispatches on the action's type
 * text to a registry, service, scheduled-task or custom-check branch. The registry, service and
 * scheduler collectors it creates are cached in fields and reused across actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Xml;
using OSOT.CollectorMechanism.Local;
using GarsaNex.Common;
using GarsaNex.ConditionVerify;
using GarsaNex.OptimizerMechanism;
using GarsaNex.ViewModel;
using AnalyzeViewModel = GarsaNex.ViewModel.AnalyzeViewModel;

namespace OSOT.CollectorMechanism
{
    /// <summary>
    /// This class is used to perform the collection of a specific optimization setting
    /// in the guest OS
    /// </summary>
    class CollectorXMLParser
    {
        /// <summary>
        /// The template being annotated. It is modified in place and also returned by
        /// SetCollectionValues, and is set to null if collection throws.
        /// </summary>
        private XmlDocument _templateXMLDocNode;
        /// <summary>
        /// True only when the constructor received a non-null document; SetCollectionValues returns
        /// null while it is false.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Optional; while it is null, SetCollectionValues skips progress reporting.
        /// </summary>
        private IProgressReporter _statusUpdate;

        // Private member variables
        private IAbstractCollectorFactory collectorClass;               // collector factory
        /// <summary>
        /// These three collectors are created on first use by SetNodeCollection and kept for later
        /// actions, whereas the disk and program collectors below are replaced on every custom
        /// check that needs them.
        /// </summary>
        private IAbstractRegistryCollector registryCollector = null;
        private IAbstractServicesCollector servicesCollector = null;
        private IAbstractSchedulerCollector schedulerCollector = null;
        private IAbstractDiskCollector diskCollector = null;
        private IAbstractProgramCollector programCollector = null;

        public bool IsLoaded
        {
            get { return _isLoaded; }
        }

        /// <summary>
        /// A null document leaves the parser unloaded rather than throwing; the factory is stored
        /// as given and is first used when an action needs a collector.
        /// </summary>
        public CollectorXMLParser(XmlDocument xmlDocNode, IAbstractCollectorFactory collectorFactory)
        {
            this.collectorClass = collectorFactory;

            if (xmlDocNode != null)
            {
                _templateXMLDocNode = xmlDocNode;
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Register a progress reporter to be used for reporting changes in the CollectorXMLParser object
        /// </summary>
        /// <param name="reporter"></param>
        public void SetProgressUpdateHandler(IProgressReporter reporter)
        {
            // Passing null turns progress reporting off for later runs.
            _statusUpdate = reporter;
        }


        /// <summary>
        /// This function takes a template XML file loaded and does a collection for each action node in the template XML
        /// </summary>
        /// <returns></returns>
        public XmlDocument SetCollectionValues()
        {
            try
            {
                // A parser built without a document returns null here; because this return sits
                // inside the try, the finally block still runs.
                if (_isLoaded == false)
                {
                    return null;
                }

                // The //action query matches action elements at any depth, in document order, so
                // nested actions are visited as well.
                XmlNodeList actionNodeList = _templateXMLDocNode.SelectNodes("//action");
                if (actionNodeList == null)
                {
                    return null;
                }

                var totalActions = actionNodeList.Count;
                int processedActionCount = 0;

                // Load the default user registry hive
                Int32 dwError;
                string strResult;
                // Mounts the default user profile's NTUSER.DAT under HKEY_USERS\temp for the
                // duration of the loop, and the finally block below unmounts it. The error code
                // and message returned here are not examined.
                RegistryHelper.Instance.Load(".", OptimizationManager.ModuleName, "HKEY_USERS\\temp", "C:\\Users\\Default\\NTUSER.DAT", out dwError, out strResult); 


                foreach (XmlNode actionNode in actionNodeList)
                {
                    // Sets the individual value and expected values for the settings - based on setting type
                    if (_statusUpdate != null)
                    {
                        // Progress is computed before the counter advances, so it reports the
                        // share already finished. With 4 actions the reports are 0, 25, 50 and 75,
                        // and 100 is never sent from here.
                        var percentComplete = ((double)processedActionCount / (double)totalActions) * 100.0f;
                        var settingNode = actionNode.ParentNode;
                        // The label comes from the name attribute of the action's parent element;
                        // a parent without that attribute makes this line throw while a reporter
                        // is set.
                        var sub_setting = settingNode.Attributes["name"].Value;
                        _statusUpdate.ReportProgress(Convert.ToInt32(percentComplete), sub_setting);
                    }
                    // The action's own collection element is built before any custom optimization
                    // beneath it, and only actions advance the progress counter.
                    SetNodeCollection(actionNode);
                    processedActionCount++;

                    // Check for custom actions and create collectors for an child nodes
                    var customActionNode = actionNode.SelectSingleNode(".//customOptimization");
                    if (customActionNode != null)
                    {
                        SetNodeCollection(customActionNode);
                    }
                }
            }
            catch (Exception exc)
            {
                // Drops the reference to the partly annotated document before rethrowing, so the
                // caller gets the exception rather than a half-filled result.
                _templateXMLDocNode = null;
                throw exc;
            }
            finally
            {
                int statusCode;
                string strStatusStr;
                // Runs on every exit from the try block, including the early null returns and
                // exceptions, so the temporary hive under HKEY_USERS\temp is released.
                RegistryHelper.Instance.Unload(".", OptimizationManager.ModuleName, "HKEY_USERS\\temp", out statusCode, out strStatusStr);
            }
            // This is the same XmlDocument that was passed to the constructor, now carrying a
            // collection element under each processed action.
            return _templateXMLDocNode;
        }

        /// <summary>
        /// Builds one collection element for the given node and appends it as the node's last
        /// child. The element holds, in order, a pass element (custom checks only), actualValue,
        /// expectedValue, meetCondition and, for some failures, an error element. Every branch
        /// below communicates through three locals: strLogMessage ends up as the actual value,
        /// strResult as the expected value, and ret decides the error element.
        /// </summary>
        void SetNodeCollection(XmlNode actionNode)
        {
            if (actionNode != null)
            {
                // Nodes without a type child are left untouched and get no collection element.
                XmlNode typeNode = actionNode.SelectSingleNode("./type");
                if (typeNode == null)
                {
                    return;
                }

                XmlNode paramsNode = actionNode.SelectSingleNode("./params");
                // Created from the template document so that it can be appended into that
                // document.
                XmlNode collectionNode = _templateXMLDocNode.CreateElement("collection");

                // ret starts true, so branches that stop early with an error message, such as a
                // missing collector or missing params, produce no error element. Only an explicit
                // false from a collector, or a failed check, does.
                bool ret = true;
                bool isRegKeyExist = true;
                bool isUserRegKeyExist = true;
                bool isErrorNeeded = false;
                bool isServiceNode = false;
                bool isSchedulerNode = false;
                string strLogMessage = "";
                string strResult = "";
                bool checkPassed = false;

                // Matched case-insensitively against registry, service, schtasks and custom check;
                // any other text falls to the default case, which records N.A for both values.
                string collectionMethodType = typeNode.InnerText.ToLower();

                switch (collectionMethodType)
                {
                    case "registry":
                        if (registryCollector == null)
                        {
                            // Built once per parser and reused by every later registry action.
                            registryCollector = collectorClass.CreateRegistryCollector();
                        }

                        if (registryCollector == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to instantiate the Registry collector.";
                            break;
                        }

                        if (paramsNode == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to find collection parameters for this registry setting.";
                            break;
                        }

                        XmlNodeList regParamsList = paramsNode.ChildNodes;
                        if (regParamsList == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to find collection parameters for this registry setting";
                            break;
                        }

                        string keyName = String.Empty;
                        string valueName = String.Empty;
                        string valueType = String.Empty;

                        // Both valuename and filename feed valueName, which the load command uses
                        // as the hive file path, and data supplies the expected value. When a
                        // child name repeats, the last one wins, and unknown children are ignored.
                        foreach (XmlNode regParam in regParamsList)
                        {
                            string nodeName = regParam.Name.ToLower();

                            switch (nodeName)
                            {
                                case "keyname":
                                    keyName = regParam.InnerText;
                                    break;
                                case "valuename":
                                case "filename":
                                    valueName = regParam.InnerText;
                                    break;
                                case "type":
                                    valueType = regParam.InnerText;
                                    break;
                                case "data":
                                    strResult = regParam.InnerText;
                                    break;
                            }
                        }

                        // An optional command child selects how the collected result is
                        // interpreted; without one the value is simply read.
                        var commandType = actionNode.SelectSingleNode("./command");
                        if (commandType != null)
                        {
                            string collectCommand = commandType.InnerText;
                            string  command = collectCommand.ToLower();
                            switch (command)
                            {
                                case "add":
                                    // For add, a failed read is retried when all three hold: the
                                    // value is missing, SyncToDefaultUser is on, and the key
                                    // starts with HKCU or HKEY_CURRENT_USER. The retry uses the
                                    // default-user form of the key, and its result becomes ret.
                                    isRegKeyExist = registryCollector.Collect(keyName, valueName, valueType, ref strLogMessage);

                                    if (!isRegKeyExist && AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser)
                                    {
                                        // Check if it's a user reg key setting.
                                        if (keyName.StartsWith("HKCU") || keyName.StartsWith("HKEY_CURRENT_USER"))
                                        {
                                            isUserRegKeyExist = registryCollector.Collect(CommonHelper.UpdateKeyNameToDefaultUserPath(keyName), valueName, valueType, ref strLogMessage);

                                            // We need to return the actual result at the end.
                                            ret = isUserRegKeyExist;
                                            // Leaves the command switch, so the first result
                                            // assigned below does not overwrite the retry's
                                            // result.
                                            break;
                                        }
                                    }
                                    ret = isRegKeyExist;
                                    break;
                                case "deletevalue":
                                    // deletevalue follows the same default-user retry as add, but
                                    // sets isErrorNeeded on every path, which keeps the error
                                    // element out of the output for this action.
                                    isRegKeyExist = registryCollector.Collect(keyName, valueName, valueType, ref strLogMessage);

                                    // Check if we need to sync the setting to default user or not
                                    if (!isRegKeyExist && AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser)
                                    {
                                        // Check if it's a user reg key setting.
                                        if (keyName.StartsWith("HKCU") || keyName.StartsWith("HKEY_CURRENT_USER"))
                                        {
                                            isUserRegKeyExist = registryCollector.Collect(CommonHelper.UpdateKeyNameToDefaultUserPath(keyName), valueName, valueType, ref strLogMessage);

                                            // We need to return the actual result at the end.
                                            ret = isUserRegKeyExist;
                                            if (ret == false)
                                            {
                                                strLogMessage = "";
                                            }
                                            isErrorNeeded = true;
                                            break;
                                        }
                                    }
                                    ret = isRegKeyExist;
                                    if (ret == false)
                                    {
                                        strLogMessage = "";
                                    }
                                    isErrorNeeded = true;
                                    break;
                                // In the "deletekey" case, return a different value than "collect" does for existence, so that there will be one 
                                // and only one X mark when we show a diff.
                                case "deletekey":
                                    // deletekey inverts the read. For example, a present value
                                    // makes Collect return true, so ret is false and the actual
                                    // value becomes N.A with an error element.
                                    ret = !registryCollector.Collect(keyName, valueName, valueType, ref strLogMessage);
                                    if (ret == false)
                                    {
                                        strLogMessage = "";
                                    }
                                    break;
                                // For load and unload, we do not need to check if the key exists or not.
                                case "load":
                                    int loadStatus = 0;
                                    // load passes keyName as the mount point and valueName, taken
                                    // from valuename or filename, as the hive file; the
                                    // collector's message replaces strLogMessage.
                                    ret = registryCollector.LoadRegistryKey(keyName, valueName, out loadStatus, out strLogMessage);
                                    break;
                                case "unload":
                                    int statusCode = 0;
                                    ret = registryCollector.UnLoadRegistryKey(keyName, out statusCode, out strLogMessage);
                                    break;

                                default:
                                    // An unknown command leaves ret true, so this message becomes
                                    // the actual value without an error element.
                                    strLogMessage = "[Error -> TemplateParser Module] Inavlid Command specified for this registry setting.";
                                    break;
                            }
                        }
                        else
                        {
                            // Without a command, ret is simply whether the value could be read.
                            ret = registryCollector.Collect(keyName, valueName, valueType, ref strLogMessage);
                        }
                        if (!ret)
                        {
                            // Every failed registry path reports N.A as the actual value,
                            // replacing the collector's message.
                            strLogMessage = "N.A";
                        }
                        break;

                    case "service":
                        // Marks the action so that a failed service read never adds an error
                        // element.
                        isServiceNode = true;
                        if (servicesCollector == null)
                        {
                            servicesCollector = collectorClass.CreateServiceCollector();
                        }

                        if (servicesCollector == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to instantiate the Services collector.";
                            break;
                        }

                        if (paramsNode == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                            break;
                        }

                        XmlNodeList sevParamsList = paramsNode.ChildNodes;
                        if (sevParamsList == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                            break;
                        }

                        string serviceName = "";
                        string parameterName = "";

                        // servicename names the service. Every other child names the attribute to
                        // read, by its element name with case kept, and its text is the expected
                        // value. With several such children, the last one is used.
                        foreach (XmlNode serParam in sevParamsList)
                        {
                            string nodeName = serParam.Name.ToLower();

                            if (nodeName == "servicename")
                            {
                                serviceName = serParam.InnerText;
                            }
                            else
                            {
                                parameterName = serParam.Name;
                                strResult = serParam.InnerText;
                            }
                        }

                        ret = servicesCollector.Collect(serviceName, parameterName, ref strLogMessage);
                        if (ret)
                        {
                            var strServiceTemp = "";
                            // A successful attribute read is followed by a read of the service
                            // state, and the two are joined, so Auto and Running give "Auto ,
                            // Running". If the state read fails, ret turns false and the actual
                            // value becomes N.A.
                            ret = servicesCollector.Collect(serviceName, "state", ref strServiceTemp);
                            strLogMessage = strLogMessage + " , " + strServiceTemp;
                        }

                        if (!ret)
                        {
                            strLogMessage = "N.A";
                        }

                        break;

                    case "schtasks":
                        // Marks the action so that a failed task lookup never adds an error
                        // element.
                        isSchedulerNode = true;
                        if (schedulerCollector == null)
                        {
                            schedulerCollector = collectorClass.CreateSchedulerCollector();
                        }

                        if (schedulerCollector == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to instantiate the Schedule collector.";
                            break;
                        }

                        if (paramsNode == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                            break;
                        }

                        XmlNodeList schedulerParamsList = paramsNode.ChildNodes;
                        if (schedulerParamsList == null)
                        {
                            strLogMessage = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                            break;
                        }

                        string taskName = "";
                        string status = "";

                        foreach (XmlNode serParam in schedulerParamsList)
                        {
                            string nodeName = serParam.Name.ToLower();

                            if (nodeName == "taskname")
                            {
                                taskName = serParam.InnerText;
                            }
                            else if(nodeName == "status")
                            {
                                // The element name itself, status, is passed as the attribute to
                                // collect, and its text is the expected value; without a status
                                // child the attribute stays empty and the collector rejects it.
                                status = serParam.Name;
                                strResult = serParam.InnerText;
                            }
                        }

                        ret = schedulerCollector.Collect(taskName, status, ref strLogMessage);
                        if (!ret)
                        {
                            // On failure the actual value is set to the expected text rather than
                            // to the collector's message.
                            strLogMessage = strResult;
                        }
                        break;

                    case "custom check":
                        // The check kind is read from the element directly after type; a type
                        // element with no following sibling makes this throw.
                        var collectParamNode = typeNode.NextSibling;
                        var customCheckMethodType = collectParamNode.InnerText;
                        switch (customCheckMethodType)
                        {
                            case "Disk Count":
                                {
                                    // A fresh disk collector is created for each check, and the
                                    // reported count becomes the actual value.
                                    diskCollector = collectorClass.CreateDiskCollector();
                                    int diskCount = diskCollector.GetDiskCount();
                                    strLogMessage = diskCount.ToString();
                                    // Without params only the count is reported, strResult stays
                                    // empty and the check stays failed.
                                    if (paramsNode == null)
                                    {
                                        break;
                                    }

                                    List<string> diskCountresult = new List<string>();
                                    XmlNodeList diskCountParams = paramsNode.ChildNodes;
                                    if (diskCountParams != null)
                                    {
                                        // Missing bounds default to the full long range, so a
                                        // check with only noGreater or only noLess is one-sided;
                                        // both bounds are inclusive.
                                        long noGreater = long.MaxValue, noLess = long.MinValue;
                                        foreach (XmlNode resultParam in diskCountParams)
                                        {
                                            switch (resultParam.Name)
                                            {
                                                case "noGreater":
                                                    noGreater = Convert.ToInt64(resultParam.InnerText);
                                                    break;
                                                case "noLess":
                                                    noLess = Convert.ToInt64(resultParam.InnerText);
                                                    break;
                                            }
                                            // Every params child, bound or not, is echoed into the
                                            // expected text with its first letter raised, so
                                            // noGreater 4 and noLess 1 give "NoGreater 4,NoLess
                                            // 1".
                                            diskCountresult.Add(resultParam.Name.Substring(0, 1).ToUpper() + resultParam.Name.Substring(1) + " " + resultParam.InnerText);
                                        }
                                        // For example, with noLess 1 and noGreater 4, 2 disks pass
                                        // and 5 disks fail.
                                        long diskCountActual = Convert.ToInt64(strLogMessage);
                                        if (diskCountActual <= noGreater && diskCountActual >= noLess)
                                        {
                                            checkPassed = true;
                                        }
                                    }
                                    strResult = String.Join(",", diskCountresult.ToArray());
                                }
                                break;
                            case "Disk Space":
                                {
                                    diskCollector = collectorClass.CreateDiskCollector();
                                    // strLogMessage receives the per-disk summary text, which
                                    // becomes the actual value; the returned numbers are in
                                    // whichever unit the collector chose for each disk.
                                    List<double> diskSpaceActual = diskCollector.GetDiskSpace(ref strLogMessage);
                                    if (paramsNode == null)
                                    {
                                        break;
                                    }
                                    List<string> diskSpaceResult = new List<string>();
                                    XmlNodeList diskCountParams = paramsNode.ChildNodes;
                                    if (diskCountParams != null)
                                    {
                                        long noGreater = long.MaxValue, noLess = long.MinValue;
                                        foreach (XmlNode resultParam in diskCountParams)
                                        {
                                            switch (resultParam.Name)
                                            {
                                                case "noGreater":
                                                    noGreater = Convert.ToInt64(resultParam.InnerText);
                                                    break;
                                                case "noLess":
                                                    noLess = Convert.ToInt64(resultParam.InnerText);
                                                    break;
                                            }
                                            diskSpaceResult.Add(resultParam.Name.Substring(0, 1).ToUpper() + resultParam.Name.Substring(1) + " " + resultParam.InnerText + " GB");
                                        }
                                        // Every disk must lie within the bounds, and the first one
                                        // outside sets the result false and stops the loop. Bounds
                                        // 50 to 1000 with disks of 238.47 and 931.51 pass, while
                                        // adding a disk of 20 fails. With no disks the check stays
                                        // failed.
                                        foreach (var diskSpe in diskSpaceActual)
                                        {
                                            if (diskSpe <= noGreater && diskSpe >= noLess)
                                            {
                                                checkPassed = true;
                                            }
                                            else
                                            {
                                                checkPassed = false;
                                                break;
                                            }
                                        }
                                    }
                                    strResult = String.Join(",", diskSpaceResult.ToArray());
                                }
                                break;
                            case "Installed Program":

                                // A fresh program collector is created each time; without params
                                // the check is skipped and stays failed.
                                programCollector = collectorClass.CreateProgramCollector();
                                if (paramsNode != null)
                                {
                                    // programName is searched at any depth below params; if none
                                    // exists, programNode is null and the next line throws.
                                    XmlNode programNode = paramsNode.SelectSingleNode(".//programName");
                                    string programName = programNode.InnerText;
                                    // A found program yields its version as the actual value and a
                                    // pass. Otherwise the actual value is N.A, and ret being false
                                    // adds an error element.
                                    ret = programCollector.Collect(programName, ref strLogMessage);
                                    if (!ret)
                                    {
                                        strLogMessage = "N.A";
                                    }
                                    else
                                    {
                                        checkPassed = true;
                                    }
                                }
                                break;
                        }

                        // Every custom check, including one with an unrecognised check name, gets
                        // a pass element, written before actualValue.
                        XmlNode passNode = _templateXMLDocNode.CreateElement("pass");
                        passNode.InnerText = checkPassed.ToString();
                        collectionNode.AppendChild(passNode);
                        break;

                    default:
                        // Unknown types keep ret true, so they get N.A values but no error
                        // element.
                        strLogMessage = "N.A";
                        strResult = "N.A";
                        break;
                }

                // Evaluated for every typed node regardless of the collection outcome; the
                // meetCondition text is empty when the condition holds.
                var condOK = ConditionHelper.MeetCondition(actionNode);

                // actualValue holds the collected value of a setting
                // expectedValue holds the optimal(expected) value of a setting
                var actualNode = _templateXMLDocNode.CreateElement("actualValue");
                var expectedNode = _templateXMLDocNode.CreateElement("expectedValue");
                expectedNode.InnerText = strResult;

                collectionNode.AppendChild(actualNode);
                collectionNode.AppendChild(expectedNode);

                var conditionNode = _templateXMLDocNode.CreateElement("meetCondition");

                conditionNode.InnerText = condOK ? string.Empty : "condition not met";

                collectionNode.AppendChild(conditionNode);

                // For certain node types, modify error logs if the registry based
                // setting is customized
                if ((ret == false)
                    && (isErrorNeeded == false)
                    && (isServiceNode == false)
                    && (isSchedulerNode == false))
                {
                    // Reached only when ret is false and the action is not a deletevalue, service
                    // or scheduler action.
                    XmlNode errorNode = _templateXMLDocNode.CreateElement("error");

                    XmlNode errorCodeNode = _templateXMLDocNode.CreateElement("errorCode");
                    XmlNode errorStringNode = _templateXMLDocNode.CreateElement("errorString");

                    // Update node information
                    errorCodeNode.InnerText = Convert.ToInt32(CollectionErrorCodes.COLLECTION_FAIL).ToString();
                    // The error string repeats the final message, which on the registry path is
                    // always N.A.
                    errorStringNode.InnerText = strLogMessage;

                    errorNode.AppendChild(errorCodeNode);
                    errorNode.AppendChild(errorStringNode);
                    collectionNode.AppendChild(errorNode);

                    var nodeType = typeNode.InnerText.ToLower();

                    // Update the actual value for service collector, since it has different semantics
                    if (nodeType == "service")
                    {
                        actualNode.InnerText = strLogMessage;
                    }
                }

                // The actual value is always the final strLogMessage, in the error case too.
                actualNode.InnerText = strLogMessage;

                // Appending last places the collection element after all existing children of the
                // action.
                actionNode.AppendChild(collectionNode);
            }
        }




    }
}
