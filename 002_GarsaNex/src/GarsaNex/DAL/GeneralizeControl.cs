/*
 * Prepares a sysprep answer file and runs sysprep with it. One of the two load methods must run
 * first: it reads the answer file and records the XPath prefix and namespace manager that every
 * later lookup needs. The update methods only write into elements the loaded document already has.
 * ConfigExecutionStep then builds a one-step sequence, and ExecuteSysprep writes the answer file
 * to the fixed sysprep path and hands that sequence to OptimizationManager, restarting on request.
 * The instance keeps the prefix, the namespace manager and the sequence between these calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using GarsaNex.Common;
using GarsaNex.OptimizerMechanism;
using GarsaNex.ViewModel.GeneralizeModel;

namespace GarsaNex.DAL
{
    /// <summary>
    /// Loads the sysprep answer file, writes the generalize settings into it, and builds and runs
    /// the steps that generalize the image.
    /// </summary>
    public class GeneralizeControl
    {
        /// <summary>
        /// Every answer-file element is in this namespace, so XPath lookups bind the caller's
        /// prefix to it.
        /// </summary>
        public const string UNATTEND_NAMESPACE = "urn:schemas-microsoft-com:unattend";
        /// <summary>
        /// ExecuteSysprep writes to this path and the sysprep command built in ConfigExecutionStep
        /// reads from it, so both use this one constant.
        /// </summary>
        public const string SYSPREP_ANSWER_FILE = @"C:\Windows\System32\Sysprep\unattend.xml";
        private const string SYSPREP_EXE = @"C:\Windows\System32\Sysprep\sysprep.exe";

        /// <summary>
        /// Set by SetNamespace and used by every XPath lookup, these follow the most recently
        /// loaded document.
        /// </summary>
        private XmlNamespaceManager _nsManager;
        private string _prefix;
        /// <summary>
        /// Built by ConfigExecutionStep and read by ExecuteSysprep, which therefore needs
        /// ConfigExecutionStep to have run first.
        /// </summary>
        private XmlDocument _executionStepDoc;

        /// <summary>
        /// The answer file's elements are addressed in XPath through the given prefix.
        /// </summary>
        public void LoadDefaultSysprepToXmlDoc(string resourceName, out XmlDocument xmlDoc, string prefix)
        {
            xmlDoc = new XmlDocument();
            // A missing resource yields a null stream, which is turned into an
            // InvalidOperationException carrying the resource name.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                xmlDoc.Load(stream ?? throw new InvalidOperationException(resourceName));
            }
            SetNamespace(xmlDoc, prefix);
        }

        public void LoadExternalSysprepToXmlDoc(string path, out XmlDocument xmlDoc, string prefix)
        {
            xmlDoc = new XmlDocument();
            xmlDoc.Load(path);
            SetNamespace(xmlDoc, prefix);
        }

        private void SetNamespace(XmlDocument xmlDoc, string prefix)
        {
            _prefix = prefix;
            _nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            _nsManager.AddNamespace(prefix, UNATTEND_NAMESPACE);
        }

        /// <summary>
        /// Audit mode leaves the image in the undeployable state.
        /// </summary>
        public bool IsAuditMode()
        {
            // The comparison is exact and case-sensitive.
            return CommonHelper.WindowSetupStatus().Equals("IMAGE_STATE_UNDEPLOYABLE");
        }

        /// <summary>
        /// Every component is set to the architecture of this machine.
        /// </summary>
        public void UpdateSysprepByConditions(XmlDocument xmlDoc)
        {
            // The lowercased text of the architecture value is written on every component element,
            // wherever it sits in the document.
            string architecture = CommonHelper.GetOSArchitecture().ToString().ToLower();
            foreach (XmlElement component in xmlDoc.SelectNodes("//" + _prefix + ":component", _nsManager))
            {
                component.SetAttribute("processorArchitecture", architecture);
            }
        }

        public void UpdateSysprepByAnswerFileSetting(XmlDocument xmlDoc, AnswerFileSetting setting)
        {
            // A null TimeZone or locale object becomes a null value here, so SetValue leaves that
            // element unchanged.
            UpdateSysprepBySimpleAnswerFileSetting(xmlDoc, new SimpleAnswerFileSetting
            {
                TimeZone = setting.TimeZone?.FieldValue,
                InputLocale = setting.InputLocale?.FieldValue,
                SystemLocale = setting.SystemLocale?.FieldValue,
                AdminUsername = setting.AdminUsername,
                AdminPassword = setting.AdminPassword,
                Autologon = setting.Autologon,
                CopyProfile = setting.CopyProfile
            });
        }

        /// <summary>
        /// A null value leaves the answer file's own value; elements the answer file lacks are not
        /// added.
        /// </summary>
        public void UpdateSysprepBySimpleAnswerFileSetting(XmlDocument xmlDoc, SimpleAnswerFileSetting setting)
        {
            // UserLocale takes the SystemLocale value, and the admin name and password also fill
            // the AutoLogon fields below.
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-International-Core", "InputLocale", setting.InputLocale);
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-International-Core", "SystemLocale", setting.SystemLocale);
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-International-Core", "UserLocale", setting.SystemLocale);
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "TimeZone", setting.TimeZone);
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "UserAccounts/LocalAccounts/LocalAccount/Name", setting.AdminUsername);
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "UserAccounts/LocalAccounts/LocalAccount/Password/Value", setting.AdminPassword);
            // The flag is written as lowercased text, so True becomes "true".
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "AutoLogon/Enabled", setting.Autologon.ToString().ToLower());
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "AutoLogon/Username", setting.AdminUsername);
            SetValue(xmlDoc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "AutoLogon/Password/Value", setting.AdminPassword);
            SetValue(xmlDoc, "specialize", "Microsoft-Windows-Shell-Setup", "CopyProfile", setting.CopyProfile.ToString().ToLower());
        }

        private void SetValue(XmlDocument xmlDoc, string pass, string component, string path, string value)
        {
            if (value == null)
            {
                return;
            }
            // Example: prefix "u" and path "AutoLogon/Password/Value" give
            // //u:settings[@pass='oobeSystem']/u:component[@name='Microsoft-Windows-Shell-Setup']/u:AutoLogon/u:Password/u:Value.
            // The format prefixes the first segment and Replace prefixes the rest.
            string xpath = string.Format("//{0}:settings[@pass='{1}']/{0}:component[@name='{2}']/{0}:{3}",
                _prefix, pass, component, path.Replace("/", "/" + _prefix + ":"));
            // Only the first match is set, and no match changes nothing.
            XmlNode node = xmlDoc.SelectSingleNode(xpath, _nsManager);
            if (node != null)
            {
                node.InnerText = value;
            }
        }

        /// <summary>
        /// Builds the template whose one step runs sysprep with the answer file; the program
        /// restarts the machine itself when asked to.
        /// </summary>
        public XmlDocument ConfigExecutionStep(AnswerFileSetting setting, XmlDocument answerFile)
        {
            _executionStepDoc = new XmlDocument();
            // The command names the fixed answer file and passes /generalize /oobe /quit, so
            // sysprep exits without restarting and any restart is left to ExecuteSysprep.
            _executionStepDoc.LoadXml(
                "<sequence name=\"Generalize\" version=\"1.0\"><group name=\"Generalize\">" +
                "<step name=\"Sysprep\" defaultSelected=\"true\"><action><type>ShellExecute</type><command>" +
                SYSPREP_EXE + " /generalize /oobe /quit /unattend:" + SYSPREP_ANSWER_FILE +
                "</command></action></step></group></sequence>");
            return _executionStepDoc;
        }

        public void ExecuteSysprep(string answerFileXml, bool restart)
        {
            // The file is replaced before sysprep runs because the step's command reads it from
            // this path.
            File.WriteAllText(SYSPREP_ANSWER_FILE, answerFileXml);
            OptimizationManager optimizationManager = new OptimizationManager(_executionStepDoc);
            int errorCode;
            string errorMessage;
            // On failure the error is shown and the method returns without restarting.
            if (!optimizationManager.Optimize(false, out errorCode, out errorMessage))
            {
                MessageBox.Show("Failed to generalize: " + errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (restart)
            {
                // Restarts immediately, with no delay.
                Process.Start("shutdown", "-r -t 0");
            }
        }

        public void ShowEditSysprepPostInfo()
        {
            MessageBox.Show("The answer file has been updated. Your edits are used when you generalize.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
