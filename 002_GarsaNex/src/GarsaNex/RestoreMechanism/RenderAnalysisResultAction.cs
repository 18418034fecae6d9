/*
 * Wraps an analysis result XML document in a restore action that can be serialized. The document
 * is kept as XML text, because XmlDocument cannot be stored as a plain string value. ExecuteAction
 * finds the receiver registered for the stored receiver code and passes itself to that receiver's
 * RestoreState. GetObjectData and the SerializationInfo constructor must use the same three key
 * names, or a restored action loses its fields.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace GarsaNex.RestoreMechanism
{
    /// <summary>
    /// Summary description for RenderAnalysisResultAction.
    /// </summary>
    [Serializable]
    class RenderAnalysisResultAction : IActions, ISerializable
    {
        private OptimizeAfterReboot.ReceiverCollection _actionReceiver;
        private string _actionName;
        /// <summary>
        /// Holds the XML text written by the AnalysisResult setter and parsed again by its getter.
        /// </summary>
        private string _analysisResultDoc;
        /// <summary>
        /// Leaves the action name and result document unset, so this form holds only the receiver.
        /// </summary>
        public RenderAnalysisResultAction(OptimizeAfterReboot.ReceiverCollection receiverObj)
        {
            _actionReceiver = receiverObj;
        }

        /// <summary>
        /// The document is written to text here, so later changes to the caller's document do not
        /// reach this action.
        /// </summary>
        public RenderAnalysisResultAction(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName, ref XmlDocument analysisResult)
        {
            _actionReceiver = receiverObj;
            _actionName = actionName;
            AnalysisResult = analysisResult;
        }

        /// <summary>
        /// Deserialization constructor. Its keys match those written in GetObjectData.
        /// </summary>
        public RenderAnalysisResultAction(SerializationInfo info, StreamingContext ctx)
        {
            _actionName = (string)info.GetValue("actionName", typeof(string));
            _actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", typeof(OptimizeAfterReboot.ReceiverCollection));
            _analysisResultDoc = (string)info.GetValue("analysisResultDoc", typeof(string));
        }

        #region Public Properties
        public XmlDocument AnalysisResult
        {
            get
            {
                // Every read parses the stored text into a new document. Edits to the returned
                // document are lost unless it is assigned back.
                XmlDocument objXmlDoc = new XmlDocument();
                objXmlDoc.LoadXml(_analysisResultDoc);
                return objXmlDoc;
            }
            set
            {
                StringWriter sw = new StringWriter();
                XmlTextWriter xw = new XmlTextWriter(sw);
                value.WriteTo(xw);
                _analysisResultDoc = sw.ToString();
            }
        }
        #endregion

        #region IActions Members

        public void ExecuteAction()
        {
            // When no receiver is found, the action does nothing.
            IActionReceiver receiverModule = OptimizeAfterReboot.GetReceiver(_actionReceiver);
            if (receiverModule != null)
                receiverModule.RestoreState(this);
        }

        public string GetActionName()
        {
            return _actionName;
        }
        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("actionName", _actionName);
            info.AddValue("receiverCode", _actionReceiver);
            info.AddValue("analysisResultDoc", _analysisResultDoc);
        }
        #endregion
    }
}
