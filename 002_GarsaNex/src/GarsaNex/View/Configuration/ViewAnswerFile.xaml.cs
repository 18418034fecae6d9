/*
 * Shows the answer-file XmlDocument as indented text in a read-only editor with XML code folding,
 * and refreshes the folds on every text change. A checkbox unlocks editing. On confirm, the text
 * must parse as XML, and when editing was enabled it is loaded back into the same XmlDocument the
 * caller passed in, so the caller sees the edits. If the text does not parse, an error is shown
 * and the window stays open.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

using ICSharpCode.AvalonEdit.Folding;

using GarsaNex.Common;
using GarsaNex.DAL;
namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for ViewAnswerFile.xaml
    /// </summary>
    public partial class ViewAnswerFile : Window
    {
        private GeneralizeControl GenCtl = new GeneralizeControl();
        private FoldingManager FoldingManager;
        private XmlFoldingStrategy FoldingStrategy = new XmlFoldingStrategy();
        private XmlDocument EditedSysprepDoc;
        /// <summary>
        /// Mirrors the edit checkbox, and the editor text is written back on confirm only when this
        /// is true.
        /// </summary>
        private bool cbEnableEditorChecked = false;

        public ViewAnswerFile(XmlDocument sysprepDoc)
        {
            UnitTestHelper.LoadResources(this);
            InitializeComponent();
            InitializeXmlEditor(sysprepDoc);
        }

        private void FormatXML(object sender, RoutedEventArgs e)
        {
            DocumentChanging(sender, e);
        }


        /// <summary>
        /// Loads the string into an XmlDocument, writes it to an indented XmlTextWriter over a
        /// memory stream, rewinds the stream and reads the text back. For example
        /// "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;" comes back as three lines, with &lt;b /&gt; indented by
        /// two spaces. Input that fails to parse yields an empty string.
        /// </summary>
        public string FormatXML(string xml)
        {

            string formattedXml = "";

            var sb = new MemoryStream();
            var writer = new XmlTextWriter(sb, Encoding.Unicode);

            XmlDocument document = new XmlDocument();
            try
            {
                // Load the XmlDocument with the XML.
                document.LoadXml(xml);

                writer.Formatting = Formatting.Indented;

                // Write the XML into a formatting XmlTextWriter
                document.WriteContentTo(writer);
                writer.Flush();
                sb.Flush();
                // The stream has to be rewound after writing, or the reader would start at the end
                // and return nothing.
                sb.Position = 0;

                StreamReader sr = new StreamReader(sb);

                // Read the XML content (to get the nice format)
                string newXML = sr.ReadToEnd();
                formattedXml = newXML;

            }
            catch (XmlException)
            {
                ///ViewAnswerFile failed to parse the input xml
            }

            sb.Close();
            writer.Close();

            return formattedXml;
        }

        private void DocumentChanging(object sender, object e)
        {
            FoldingStrategy.UpdateFoldings(FoldingManager, XmlEditor.Document);
        }

        private void InitializeXmlEditor(XmlDocument sysprepDoc)
        {
            // The initial text is set before the handler and the folding manager exist, so its
            // folds are computed explicitly once the manager is installed.
            XmlEditor.Text = FormatXML(sysprepDoc.OuterXml);
            XmlEditor.TextChanged += DocumentChanging;
            FoldingManager = FoldingManager.Install(XmlEditor.TextArea);
            FoldingStrategy.UpdateFoldings(FoldingManager, XmlEditor.Document);
            XmlEditor.IsReadOnly = true;
            // Keeps the caller's instance rather than a copy, so LoadXml on confirm changes the
            // caller's document.
            EditedSysprepDoc = sysprepDoc;
        }

        private Boolean IsXMLSyntaxValidate()
        {
            try
            {
                XElement.Parse(XmlEditor.Text);
            }
            catch (Exception ex)
            {
                Common.CommonHelper.ShowDialog("Failed", "IsXMLSyntaxValidate: " + ex.Message);
                return false;
            }

            return true;
        }

        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked is treated as unchecked.
            cbEnableEditorChecked = (sender as System.Windows.Controls.CheckBox).IsChecked==null?false: (bool)(sender as System.Windows.Controls.CheckBox).IsChecked ;
            XmlEditor.IsReadOnly = !cbEnableEditorChecked;
        }

        private void GeneralizeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsXMLSyntaxValidate())
            {
                ErrInfo.Visibility = Visibility.Visible;
                return;
            }

            if (cbEnableEditorChecked)
            {
                // LoadXml replaces the whole content of the shared document with the edited text.
                EditedSysprepDoc.LoadXml(XmlEditor.Text);
                GenCtl.ShowEditSysprepPostInfo();
            }

            this.Close();
        }
    }
}
