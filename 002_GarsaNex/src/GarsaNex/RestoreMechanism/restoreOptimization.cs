/*
 * Holds an optimization result XML document as XML text inside a serializable restore action. The
 * OptimizationResult setter writes the document to a string, and the getter parses that string
 * into a new document on each read. ExecuteAction passes the action to the receiver that
 * OptimizeAfterReboot.GetReceiver returns for the stored code, if there is one. The serialized key
 * for the document is "optimizeResultDoc", which differs from the field and property names.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;


namespace GarsaNex.RestoreMechanism
{
    /// <summary>
    /// Summary description for restoreOptimization.
    /// </summary>
    [Serializable]
    class RestoreOptimization : IActions, ISerializable
    {
        private OptimizeAfterReboot.ReceiverCollection _actionReceiver;
        private string _actionName;
        private string _optimizationResultDoc;
        /// <summary>
        /// Leaves the name and document unset.
        /// </summary>
        public RestoreOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj)
        {
            _actionReceiver = receiverObj;
        }

        /// <summary>
        /// The analysisResult argument is stored through OptimizationResult, which takes a text
        /// copy at this point.
        /// </summary>
        public RestoreOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName,XmlDocument analysisResult)
        {
            _actionReceiver = receiverObj;
            _actionName = actionName;
            OptimizationResult = analysisResult;
        }

        public RestoreOptimization(SerializationInfo info, StreamingContext ctx)
        {
            _actionName = (string)info.GetValue("actionName", typeof(string));
            _actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", typeof(OptimizeAfterReboot.ReceiverCollection));
            // This key must stay "optimizeResultDoc" to match GetObjectData.
            _optimizationResultDoc = (string)info.GetValue("optimizeResultDoc", typeof(string));
        }

        public string GetActionName()
        {
            return _actionName;
        }

        public XmlDocument OptimizationResult
        {
            get
            {
                // Returns a fresh parse each time, so changes to the returned document are not
                // stored.
                XmlDocument objXmlDoc = new XmlDocument();
                objXmlDoc.LoadXml(_optimizationResultDoc);
                return objXmlDoc;
            }
            set
            {
                // Writes the whole document, children included, to text through an XmlTextWriter.
                StringWriter sw = new StringWriter();
                XmlTextWriter xw = new XmlTextWriter(sw);
                value.WriteTo(xw);
                _optimizationResultDoc = sw.ToString();
            }
        }

        public void ExecuteAction()
        {
            IActionReceiver receiverModule = OptimizeAfterReboot.GetReceiver(_actionReceiver);
            if (receiverModule != null)
                receiverModule.RestoreState(this);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("actionName", _actionName);
            info.AddValue("receiverCode", _actionReceiver);
            info.AddValue("optimizeResultDoc",_optimizationResultDoc);
        }
    }
}
