/*
 * WPF page for browsing local XML templates and editing their groups and steps. The explorer tree
 * lists two directories, VMware first and MyTemplates second. The template XML held in xmlDoc is
 * turned into a Group/Step tree by RecurseItemsourceFromXML. That method stamps each accepted
 * element with a numeric Id attribute, so tree items and XML elements can be matched by XPath. The
 * move and remove handlers change the XML first and then apply the same change to the tree.
 * SaveTemplate either writes the metadata fields into the sequence root, or strips the Ids, saves,
 * reloads and rebuilds the tree while restoring selection by name.
 */
namespace GarsaNex.View.Configuration
{
    using System;
    using System.Windows.Forms.Integration;
    using static GarsaNex.LocalTemplate.LocalTemplateManager;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Xml;
    using GarsaNex.Common;
    using GarsaNex.DataAccess;
    using GarsaNex.LocalTemplate;
    using GarsaNex.Model;
    using GarsaNex.ViewModel.TemplateManagementViewModel;
    using GarsaNex.VMCommunication;
    using GarsaNex.BAL;
    using System.Linq;
    using Newtonsoft.Json;
    using System.Windows;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// Description : This class is used to provide template type and select the respective template to optimize.
    /// </summary>
    public partial class TemplateManagement : Page
    {
        #region Class Level Variables
        private bool bAddStepOsReleaseIdFocus = false;
        private bool bAddStepNameFocus = false;
        private bool bAddStepDescFocus = false;
        private bool bAddStepTypeFocus = false;
        private bool bIsRebootRequiredFocus = false;
        private bool bRunOnOsFocus = false;
        private bool bDefaultSelectedFocus = false;
        private bool bMessageOnlyFocus = false;
        private bool bSkipForHkuFocus = false;
        private bool bSatusFocus = false;
        private bool bTaskNameFocus = false;
        private bool bShellExecCmdFocus = false;
        private bool bStartModeFocus = false;
        private bool bServiceNameFocus = false;
        private bool bKeyNameFocus = false;
        private bool bValueFocus = false;
        private bool bTypeRegistryFocus = false;
        private bool bDataFocus = false;
        private bool bFileFocus = false;
        private bool bGreaterFocus = false;
        private bool bLessFocus = false;
        private bool bEnableruleFocus = false;
        private bool bConditioKeynFocus = false;
        private bool bQueryFocus = false;
        private bool bOperatorFocus = false;
        private bool bWMIOperatorFocus = false;
        private bool bConditionValueFocus = false;
        private bool bGroupNameFocus = false;
        private bool bGroupDescFocus = false;

        /// <summary>
        /// Template XML behind the detail tree. While it is loaded, its named group and step
        /// elements carry an extra Id attribute added by RecurseItemsourceFromXML, which the move,
        /// remove and save handlers use in XPath lookups to find the element behind a tree item.
        /// </summary>
        XmlDocument xmlDoc = new XmlDocument();
        StepXMLBAL objStepXMLBAL = new StepXMLBAL();
        /// <summary>
        /// Root items of the detail tree. After FillTemplateTreeview binds it, it is cleared and
        /// refilled in place, so changes show in the tree without rebinding.
        /// </summary>
        ObservableCollection<Group> Groups = new ObservableCollection<Group>();
        Group groupNodeForAdd = new Group();

        /// <summary>
        /// Bound to the explorer tree; FillTemplateDirectories clears and refills it in place.
        /// </summary>
        ObservableCollection<TemplateDirectoryViewModel> TemplateDirectories = new ObservableCollection<TemplateDirectoryViewModel>();

        static private TemplateFileViewModel selected = null;
        /// <summary>
        /// Backed by a static field, so the last chosen template file outlives this page instance;
        /// FillTemplateFilesTreeView uses it to reselect that file when the explorer is rebuilt.
        /// </summary>
        private TemplateFileViewModel Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }

        /// <summary>
        /// Next Id to hand out. It is static, so every instance shares it, and it is reset to 1
        /// before each tree rebuild so numbering restarts for the current document.
        /// </summary>
        static int nodeId = 0;
        private bool flagAddInTemplate = false;

        #region Registry/Add Step Window OS/Release Id Variable Declaration

        /// <summary>
        /// Read when saving from the template tab to build the runOnOs and osReleaseId attribute
        /// values of the sequence root.
        /// </summary>
        ObservableCollection<OSInfo> OsCollection = new ObservableCollection<OSInfo>();
        ObservableCollection<ReleaseVersionInfo> ReleaseVersionCollection = new ObservableCollection<ReleaseVersionInfo>();
        XmlDocument xmlDocAddStep = new XmlDocument();

        #endregion

        private bool flagAddActionIsExist = false;
        private bool flagAddTypeStar = false;

        //For Selected Template
        public TemplateFileViewModel SelectedTemplateFileViewModel = new TemplateFileViewModel();

        private string currentVersion = string.Empty;
        private string newVersion = string.Empty;
        private Dictionary<string, ObservableCollection<Group>> dicGroups = new Dictionary<string, ObservableCollection<Group>>();

        private int selectedNodeId = 0;
        private CommitType commitType;

        /// <summary>
        /// Whether the template is published for the first time or as a new version.
        /// </summary>
        public enum CommitType
        {
            Publish,
            Update
        }

        /// <summary>
        /// Id of the template that the public templates tab shows when it opens; null shows the list.
        /// </summary>
        public static string viewId;

        /// <summary>
        /// Set by the remove, up and down handlers and cleared at the end of SaveTemplate;
        /// InitContent clears only bGroupModified.
        /// </summary>
        public bool bGroupModified = false;
        public bool bStepModified = false;

        // Store selected properties to reset after save action.
        private readonly List<object> selectedProperties = new List<object>();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TemplateManagement()
        {
            UnitTestHelper.LoadResources(this);
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs every time the page is loaded, so returning to the page rebuilds the explorer
            // and resets editing state.
            InitContent();
        }

        private long greater = long.MinValue;
        private long less = long.MaxValue;
        private string registryType = string.Empty;
        #endregion

        #region Common Public Methods
        /// <summary>
        /// This method is use to load template type data in to Template Explorer
        /// </summary>
        private void InitContent()
        {
            // Also called after the repository path changes, so it must return the page to a state
            // with nothing pending: the add-step document is replaced, Reset stays disabled until
            // the next edit, and the properties tab is hidden.
            bGroupModified = false;
            xmlDocAddStep = new XmlDocument();
            btnReset.IsEnabled = false;
            cmbActionType.SelectedIndex = 0;
            FillTemplateFilesTreeView();

            PropertiesTabItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This method is use to validate template XML and its valid nodes
        /// </summary>
        private bool validateXML()
        {
            //selected library should have minimum 1 group and 1 step node. group node should have name attribute and 
            //step node should have name attribute. if above mentioned requirement fulfills then only library will be loaded.
            XmlNodeList groupNodes = xmlDoc.SelectNodes("//group");

            // Every failure path below does the same things before returning false: it detaches
            // the detail tree, hides the details and add-step panels, and shows a WinForms error
            // box, so the caller only has to stop loading.
            if (groupNodes.Count == 0)
            {
                this.treeViewTemplate.ItemsSource = null;
                //Hide Panel if no Group Node Found in template file
                groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                groupboxAddStep.Visibility = Visibility.Collapsed;
                //if Group nodes are not found then show error message 
                System.Windows.Forms.MessageBox.Show("Error : Group node not found in selected template file.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            //loop throug all Groip nodes to ensure that all Group nodes have Name attribute specified.
            foreach (XmlNode item in groupNodes)
            {
                // The attribute indexer returns null when the attribute is missing, and the first
                // unnamed group ends the check.
                var attributeNode = item.Attributes["name"];
                if (attributeNode == null)
                {
                    this.treeViewTemplate.ItemsSource = null;
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Collapsed;
                    //if Group nodes does not have name attribute then show error message
                    System.Windows.Forms.MessageBox.Show("Error : Group node name attribute not found in selected template file.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }

                //if Step node not found inside group node show error messge
                var stepNode = item.SelectSingleNode("//step");
                if (stepNode == null)
                {
                    this.treeViewTemplate.ItemsSource = null;
                    //Hide Panel if no Step Node Found in template file
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Collapsed;
                    //if Step node is not found then show error message 
                    System.Windows.Forms.MessageBox.Show("Error : Step node not found in selected template file.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }

                //if Step node is found but no name attribute found inside it.
                var stepAttribtue = stepNode.Attributes["name"];
                if (stepAttribtue == null)
                {
                    this.treeViewTemplate.ItemsSource = null;
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Collapsed;
                    //if Step nodes does not have name attribute then show error message
                    System.Windows.Forms.MessageBox.Show("Error : Step node name attribute not found in selected template file.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// This method is use to validate template XML and its valid nodes
        /// </summary>
        private bool validateXML(XmlDocument xmlDoc)
        {
            //Check if rootNode is Sequence, otherwise show error message
            XmlNode sequenceNode = xmlDoc.SelectSingleNode("/sequence");
            // Unlike the parameterless overload, this one checks the document it is given rather
            // than the xmlDoc field, first requires /sequence as the root, uses WPF message boxes,
            // and leaves the tree and panels untouched.
            if (sequenceNode == null)
            {
                MessageBox.Show("Error : sequence node not found in import file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            //selected library should have minimum 1 group and 1 step node. group node should have name attribute and 
            //step node should have name attribute. if above mentioned requirement fulfills then only library will be loaded.
            XmlNodeList nodeList = xmlDoc.SelectNodes("//group");

            // A document with a sequence root but no group element at any depth is rejected here.
            if (nodeList.Count == 0)
            {
                //if Group nodes are not found then show error message 
                MessageBox.Show("Error : Group node not found in import file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            //loop throug all Groip nodes to ensure that all Group nodes have Name attribute specified.
            foreach (XmlNode item in nodeList)
            {
                var attributeNode = item.Attributes["name"];
                if (attributeNode == null)
                {
                    //if Group nodes does not have name attribute then show error message
                    MessageBox.Show("Error : Group node name attribute not found in import file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                //if Step node not found inside group node show error messge
                var stepNode = item.SelectSingleNode("//step");
                if (stepNode == null)
                {
                    //if Step node is not found then show error message 
                    MessageBox.Show("Error : Step node not found in import file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                //if Step node is found but no name attribute found inside it.
                var stepAttribtue = stepNode.Attributes["name"];
                if (stepAttribtue == null)
                {
                    //if Step nodes does not have name attribute then show error message
                    MessageBox.Show("Error : Step node name attribute not found in import file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// This method is use to load template tree view Data
        /// </summary>
        private void FillTemplateFilesTreeView()
        {
            FillTemplateDirectories();
            // ItemsSource is set after FillTemplateDirectories so the tree shows the two
            // directories just built.
            this.treeViewTemplateFiles.ItemsSource = this.TemplateDirectories;

            // With no remembered file, the first directory is expanded and its first file
            // selected. Otherwise the remembered file is found by Equals and selected, and isBreak
            // ends the outer loop once it is found, so later directories are not searched.
            if (Selected == null)
            {
                if (treeViewTemplateFiles.Items.Count > 0)
                {
                    TemplateDirectoryViewModel directory = treeViewTemplateFiles.Items[0] as TemplateDirectoryViewModel;
                    directory.IsExpanded = true;
                    TemplateFileViewModel file = directory.TemplateFiles[0];
                    file.IsSelected = true;
                }

            }
            else
            {
                foreach (var directory in TemplateDirectories)
                {
                    bool isBreak = false;
                    for (int i = 0; i < directory.TemplateFiles.Count; i++)
                    {
                        TemplateFileViewModel file = directory.TemplateFiles[i];
                        if (file.Equals(Selected))
                        {
                            directory.IsExpanded = true;
                            file.IsSelected = true;
                            isBreak = true;
                            break;
                        }
                    }

                    if (isBreak)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This method is use to load template explorer  Data
        /// </summary>
        private void FillTemplateDirectories()
        {
            // Cleared first so repeated calls, such as after a repository change, do not add
            // duplicates. The VMware directory is added before the user directory, which makes it
            // item 0, the one FillTemplateFilesTreeView expands by default.
            TemplateDirectories.Clear();

            //static template
            LocalTemplate.TemplateDirectory vMwareDir = new LocalTemplate.TemplateDirectory();
            // An out argument must be assigned by the callee, so the instance created just above
            // is replaced by what GetVMwareTemplate returns.
            TemplateCollectionManager.GetVMwareTemplate(out vMwareDir);
            var vMwareTemplate = new TemplateDirectoryViewModel();
            vMwareTemplate.TemplateDirectory = vMwareDir;

            //user defined template
            LocalTemplate.TemplateDirectory myDir = new LocalTemplate.TemplateDirectory();
            TemplateCollectionManager.GetMyTemplatesTemplate(out myDir);
            var myTemplate = new TemplateDirectoryViewModel();
            myTemplate.TemplateDirectory = myDir;

            TemplateDirectories.Add(vMwareTemplate);
            TemplateDirectories.Add(myTemplate);
        }

        /// <summary>
        /// This method is use to load Template Details tree view
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void FillTemplateTreeview(XmlDocument xmlDoc)
        {
            // Detaching first means a null document leaves the detail tree empty.
            this.treeViewTemplate.ItemsSource = null;
           
            if (xmlDoc != null)
            {
                // A temporary empty collection stays bound while Groups is cleared and rebuilt,
                // and then Groups itself is bound.
                this.treeViewTemplate.ItemsSource = new ObservableCollection<Group>(); ;
            
                Groups.Clear();
                // Restarting at 1 gives each accepted element an Id equal to its position in a
                // depth-first walk. The properties-tab save uses the same numbering when it
                // rebuilds.
                nodeId = 1;
                // Only the child elements of a root named sequence are walked; a document with any
                // other root yields no groups.
                RecurseItemsourceFromXML(null, xmlDoc.SelectNodes("sequence/*"));

                //bind data to Treeview
                this.treeViewTemplate.ItemsSource = this.Groups;

                // Only the first top-level group is opened; the rest stay collapsed as
                // RecurseItemsourceFromXML leaves them.
                if (treeViewTemplate.Items.Count > 0)
                {
                    (treeViewTemplate.Items[0] as Group).IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// reads data from library xml and load it to items source of tree view
        /// </summary>
        /// <param name="groupNode"></param>
        /// <param name="node"></param>
        private void RecurseItemsourceFromXML(Group groupNode, XmlNodeList node)
        {
            // Walks elements in document order and numbers them depth-first. Example: sequence >
            // group A (step s1, step s2), group B gives A=1, s1=2, s2=3, B=4, and each element
            // gets a matching Id attribute. Non-element nodes such as comments and text are
            // ignored. An element without a name attribute is skipped along with all of its
            // children.
            Group item = null;
            foreach (XmlNode n in node)
            {
                switch (n.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            item = new Group();
                            //Get name from the node.
                            var key = n.Attributes["name"];
                            if (key != null)
                            {
                                // At top level any named element becomes a Group, whatever its
                                // tag. It is added to Groups only after its children are read, so
                                // its subtree is complete when the tree sees it.
                                if (groupNode == null)
                                {
                                    item.Id = nodeId;
                                    item.Name = key.Value;
                                    item.IsExpanded = false;
                                    // store the new id back to the node so that we can corelate in actions.
                                    var nodeIdAttribute = n.OwnerDocument.CreateAttribute("Id");
                                    nodeIdAttribute.Value = nodeId.ToString();
                                    n.Attributes.Append(nodeIdAttribute);
                                    nodeId++;

                                    RecurseItemsourceFromXML(item, n.ChildNodes);
                                    Groups.Add(item);
                                }
                                else if ("GROUP".ToLower() == n.Name.ToLower())
                                {
                                    item.Id = nodeId;
                                    item.Name = key.Value;
                                    item.IsExpanded = false;
                                    // store the new id back to the node so that we can corelate in actions.
                                    var nodeIdAttribute = n.OwnerDocument.CreateAttribute("Id");
                                    nodeIdAttribute.Value = nodeId.ToString();
                                    n.Attributes.Append(nodeIdAttribute);
                                    nodeId++;

                                    // SubNodes is created here when it is still null, before the
                                    // first child is added.
                                    if (groupNode.SubNodes == null)
                                    {
                                        groupNode.SubNodes = new ObservableCollection<object>();
                                    }
                                    item.Parent = groupNode;
                                    groupNode.SubNodes.Add(item);
                                    RecurseItemsourceFromXML(item, n.ChildNodes);
                                }
                                else if ("STEP".ToLower() == n.Name.ToLower())
                                {
                                    // Steps are leaves: their children are not walked, so group or
                                    // step elements nested inside a step never appear in the tree.
                                    Step step = new Step();
                                    step.Id = nodeId;
                                    step.Name = key.Value;
                                    // The relative .// path searches any depth below this step, so
                                    // one condition under a conditions element is enough to mark
                                    // it.
                                    XmlNodeList xmlConditionList = n.SelectNodes(".//conditions/condition");
                                    if (xmlConditionList.Count > 0)
                                    {
                                        step.IsCondition=true;
                                    }

                                    // store the new id back to the node so that we can corelate in actions.
                                    var nodeIdAttribute = n.OwnerDocument.CreateAttribute("Id");
                                    nodeIdAttribute.Value = nodeId.ToString();
                                    n.Attributes.Append(nodeIdAttribute);
                                    nodeId++;

                                    if (groupNode.SubNodes == null)
                                    {
                                        groupNode.SubNodes = new ObservableCollection<object>();
                                    }
                                    step.Parent = groupNode;
                                    groupNode.SubNodes.Add(step);
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// This method is use to move a step up
        /// </summary>
        private void btnUp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Step selectedStep = (Step)this.treeViewTemplate.SelectedItem;

            // The Id attribute written during tree building ties the selected Step to its XML
            // element. Example: selectedStep.Id 5 builds //step[@Id=5], which matches Id="5" by
            // numeric comparison.
            XmlNode node = xmlDoc.SelectSingleNode("//step[@Id=" + selectedStep.Id + "]");
            if (node != null)
            {
                XmlNode previousStep = null;
                previousStep = node.PreviousSibling;

                // The XML element is moved first. ModifyItemSource is then run over each top-level
                // group's SubNodes with the same Id, so the tree shows the new order.
                if (previousStep != null)
                {
                    XmlNode previousSecondStep = previousStep.PreviousSibling;

                    node.ParentNode.RemoveChild(node);
                    previousStep.ParentNode.InsertBefore(node, previousStep);

                    foreach (Group item in Groups)
                    {
                        ModifyItemSource("up", item.SubNodes, selectedStep.Id);
                    }

                    this.btnReset.IsEnabled = true;
                    bStepModified = true;
                    // If the sibling just passed had nothing before it, the step is now first, so
                    // Up is disabled and its arrow dimmed. Example: siblings 3, 4, 5; moving 4 up
                    // passes 3, which has no previous sibling, and disables Up, while moving 5 up
                    // passes 4 and leaves Up enabled.
                    if (previousSecondStep == null)
                    {
                        this.btnUp.IsEnabled = false;
                        this.imgUpArrow.Opacity = 0.5;
                    }
                }
            }
        }

        /// <summary>
        /// This method is use to move a step down
        /// </summary>
        private void btnDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Step selectedStep = (Step)this.treeViewTemplate.SelectedItem;
            XmlNode node = xmlDoc.SelectSingleNode("//step[@Id=" + selectedStep.Id + "]");
            if (node != null)
            {
                XmlNode nextStep = null;
                nextStep = node.NextSibling;
                if (nextStep != null)
                {
                    node.ParentNode.RemoveChild(node);
                    // InsertAfter places the step directly after the sibling it passed, and
                    // ModifyItemSource then repeats the move in the tree for the same Id.
                    nextStep.ParentNode.InsertAfter(node, nextStep);

                    foreach (Group item in Groups)
                    {
                        ModifyItemSource("down", item.SubNodes, selectedStep.Id);
                    }

                    this.btnReset.IsEnabled = true;
                    if (nextStep.NextSibling == null)
                    {
                        this.btnDown.IsEnabled = false;
                        this.imgDownArrow.Opacity = 0.5;
                    }
                }
                bStepModified = true;
            }
        }

        /// <summary>
        /// This method is use to remove any node (Step/Group)
        /// </summary>
        private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = 0;
            string xPath = string.Empty;
            // Any selected item that is not a Group is cast to Step. The XPath then picks the
            // matching tag with that tree item's Id.
            if (this.treeViewTemplate.SelectedItem is Group)
            {
                Group selectedGroup = (Group)this.treeViewTemplate.SelectedItem;
                id = selectedGroup.Id;
                xPath = "//group[@Id=" + id + "]";
                bGroupModified = true;
            }
            else
            {
                Step selectedStep = (Step)this.treeViewTemplate.SelectedItem;
                id = selectedStep.Id;
                xPath = "//step[@Id=" + id + "]";
                bStepModified = true;
            }

            XmlNode node = xmlDoc.SelectSingleNode(xPath);
            if (node != null)
            {
                XmlNode parentNode = node.ParentNode;
                if (parentNode != null)
                {
                    // The element is removed from the XML first, and the tree is then updated to
                    // match.
                    parentNode.RemoveChild(node);

                    // A matching top-level group is removed from Groups directly and the loop
                    // stops at once, because continuing to enumerate a changed collection would
                    // throw. Otherwise each top-level group's SubNodes is searched through
                    // ModifyItemSource.
                    foreach (Group item in Groups)
                    {
                        if (item.Id == id)
                        {
                            Groups.Remove(item);
                            break;
                        }
                        ModifyItemSource("remove", item.SubNodes, id);
                    }

                    this.btnReset.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// This method is use to change the template repository
        /// </summary>
        private void btnChangeRepos_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dlg = new ChooseRepositoryDialog(System.Windows.Window.GetWindow(this));
            BAL.TemplateXMLBAL objTemplateXMLBAL = new BAL.TemplateXMLBAL();
            // The dialog opens showing the current repository path.
            dlg.SelectedPath = objTemplateXMLBAL.GetRepositoryPath();
            
            // Cancelling the dialog, or choosing the path already in use, changes nothing and
            // skips the reload.
            if (!dlg.DoModel())
            {
                return;
            }

            string oldSelectedPath = objTemplateXMLBAL.GetRepositoryPath();
            string newSelectedPath = dlg.SelectedPath;
            if (oldSelectedPath.Equals(newSelectedPath))
            {
                return;
            }

            // The new path is stored before InitContent so the explorer is rebuilt from it. Only
            // then is the Mediator message sent, and it carries no payload.
            objTemplateXMLBAL.SetRepositoryPath(newSelectedPath);

            InitContent();

            Mediator.Instance.NotifyColleagues("AppTemplateFolderChanged", null);
        }

        #endregion

        #region VMware Template

        /// <summary>
        /// This method is use to save the template details
        /// </summary>
        public void SaveTemplate()
        {
            // The selected tab decides what is saved: the template tab writes the metadata fields
            // into the sequence root, and the properties tab writes the edited group and step
            // document.
            if (this.TemplateTabItem.IsSelected)
            {
                // An empty name blocks the save and puts focus back in the name box; a name of
                // only spaces passes this check.
                if (this.templateName.Text.Equals(string.Empty))
                {
                    MessageBox.Show("Template name can't be empty.");
                    this.templateName.Focus();
                    return;
                }
                SaveSelectedTemplate(treeViewTemplateFiles.SelectedItem);
            }
            else if (this.PropertiesTabItem.IsSelected)
            {
                var obj = treeViewTemplateFiles.SelectedItem;
                if (obj is TemplateDirectoryViewModel)
                {
                    System.Windows.Forms.MessageBox.Show("Select template to save", "Warning",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                }
                else if (obj is TemplateFileViewModel)
                {
                    // Save updated step data if changes found.
                    object selectedTemplate = treeViewTemplate.SelectedItem;

                    // saveStepUpdate runs only when the selected tree item is a Step flagged
                    // IsChanged, and it runs before the file is written below.
                    if (selectedTemplate is Step)
                    {
                        var item = selectedTemplate as Step;
                        if (item.IsChanged)
                        {
                            saveStepUpdate();
                            xmlDocAddStep = new XmlDocument();
                        }
                    }

                    var tempFileViewModel = obj as TemplateFileViewModel;
                    var tempFile = tempFileViewModel.TemplateFile;
                    string xmlFilePath = tempFile.Path;
                   
                    // remove Id for group and step nodes.
                    var nodesWithId = xmlDoc.SelectNodes("//*[@Id]");
                    // The Id attributes only tie tree items to XML elements, so they are stripped
                    // before writing. A failure removing one is ignored, and that node keeps its
                    // Id.
                    foreach (XmlNode nodeWithId in nodesWithId)
                    {
                        try
                        {
                            nodeWithId.Attributes.Remove(nodeWithId.Attributes["Id"]);
                        }
                        catch (Exception) { }
                    }

                    xmlDoc.Save(xmlFilePath);

                    string postFix = "Template " + tempFile.Name + " saved successfully";
                    System.Windows.Forms.MessageBox.Show(postFix, "Save Template",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Information);

                    // Load the file again.
                    this.xmlDoc.Load(xmlFilePath);

                    // Reset the treeview selection
                    selectedProperties.Clear();
                    // Selection and expansion state is recorded before Groups is cleared, because
                    // clearing replaces all the tree item objects; nothing is recorded if there are
                    // no groups.
                    if (Groups.Count > 0)
                    {
                        FlattenPropertiesTree(Groups[0]);
                    }
                    // The reload above replaced the document with the saved file, which has no Id
                    // attributes. Rebuilding here stamps fresh Ids starting from 1, so later moves
                    // and removes can find the elements again.
                    Groups.Clear();
                    nodeId = 1;
                    RecurseItemsourceFromXML(null, xmlDoc.SelectNodes("sequence/*"));
                    // Nothing is restored when the rebuilt tree is empty or no state was recorded.
                    // Otherwise ResetTree reapplies state by name, and the first top-level group
                    // is then selected and expanded whatever was recorded.
                    if (treeViewTemplate.Items.Count > 0 && selectedProperties.Any())
                    {
                        ResetTree(treeViewTemplate.Items[0] as Group, selectedProperties);
                        (treeViewTemplate.Items[0] as Group).IsSelected = true;
                        (treeViewTemplate.Items[0] as Group).IsExpanded = true;
                    }

                    // Set after each properties-tab save, as SaveSelectedTemplate does for the
                    // template tab.
                    Configuration.FlagNewTemplateAdd = true;
                }
            }
            // Both flags are cleared on every path that reaches here, including the warning shown
            // when a directory is selected; the empty-name return above skips this.
            bGroupModified = false;
            bStepModified = false;
        }

        #endregion

        #region VMware Template

        /// <summary>
        /// Writes the template tab's fields into eight attributes of the sequence root and saves
        /// the file. Each attribute is overwritten if present or appended if not, so a template
        /// missing some of them gains them on its first save. Nothing is written when a directory
        /// rather than a file is selected.
        /// </summary>
        private void SaveSelectedTemplate(object obj)
        {
            if (obj is TemplateDirectoryViewModel)
            {
                System.Windows.Forms.MessageBox.Show("Select template to save", "Warning",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
            else if (obj is TemplateFileViewModel)
            {
                var tempFileViewModel = obj as TemplateFileViewModel;
                string xmlFilePath = tempFileViewModel.TemplateFile.Path;

                //Need to get Node "selected file" xPath and update data.
                var sequenceNode = xmlDoc.SelectSingleNode("sequence");

                // Example: a root that has name but no website keeps its existing name attribute
                // with a new value, while a website attribute is appended after the existing ones.
                if (sequenceNode.Attributes["name"] != null)
                {
                    sequenceNode.Attributes["name"].Value = templateName.Text;
                }
                else
                {
                    var nameAttribute = xmlDoc.CreateAttribute("name");
                    nameAttribute.Value = this.templateName.Text;
                    sequenceNode.Attributes.Append(nameAttribute);
                }
                if (sequenceNode.Attributes["description"] != null)
                {
                    sequenceNode.Attributes["description"].Value = templateDesc.Text;
                }
                else
                {
                    var descriptionAttribute = xmlDoc.CreateAttribute("description");
                    descriptionAttribute.Value = this.templateDesc.Text;
                    sequenceNode.Attributes.Append(descriptionAttribute);
                }
                if (sequenceNode.Attributes["author"] != null)
                {
                    sequenceNode.Attributes["author"].Value = templateAuthor.Text;
                }
                else
                {
                    var authorAttribute = xmlDoc.CreateAttribute("author");
                    authorAttribute.Value = this.templateAuthor.Text;
                    sequenceNode.Attributes.Append(authorAttribute);
                }
                if (sequenceNode.Attributes["version"] != null)
                {
                    sequenceNode.Attributes["version"].Value = templateVersion.Text;
                }
                else
                {
                    var versionAttribute = xmlDoc.CreateAttribute("version");
                    versionAttribute.Value = this.templateVersion.Text;
                    sequenceNode.Attributes.Append(versionAttribute);
                }
                if (sequenceNode.Attributes["authorEmail"] != null)
                {
                    sequenceNode.Attributes["authorEmail"].Value = templateContact.Text;
                }
                else
                {
                    var authorEmailAttribute = xmlDoc.CreateAttribute("authorEmail");
                    authorEmailAttribute.Value = templateContact.Text;
                    sequenceNode.Attributes.Append(authorEmailAttribute);
                }
                if (sequenceNode.Attributes["runOnOs"] != null)
                {
                    sequenceNode.Attributes["runOnOs"].Value = GetSupportedOS(OsCollection);
                }
                else
                {
                    var runOnOsAttribute = xmlDoc.CreateAttribute("runOnOs");
                    runOnOsAttribute.Value = GetSupportedOS(OsCollection);
                    sequenceNode.Attributes.Append(runOnOsAttribute);
                }
                if (sequenceNode.Attributes["osReleaseId"] != null)
                {
                    sequenceNode.Attributes["osReleaseId"].Value = GetSupportedReleaseVersion(ReleaseVersionCollection);
                }
                else
                {
                    var osReleaseIdAttribute = xmlDoc.CreateAttribute("osReleaseId");
                    osReleaseIdAttribute.Value = GetSupportedReleaseVersion(ReleaseVersionCollection);
                    sequenceNode.Attributes.Append(osReleaseIdAttribute);
                }
                if (sequenceNode.Attributes["website"] != null)
                {
                    sequenceNode.Attributes["website"].Value = this.templateWebsite.Text;
                }
                else
                {
                    var websiteAttribute = xmlDoc.CreateAttribute("website");
                    websiteAttribute.Value = this.templateWebsite.Text;
                    sequenceNode.Attributes.Append(websiteAttribute);
                }
               

                // Where the file is written depends on its directory. A VMware path ending in
                // VMWARE_TEMPLATE_NAME_POSTFIX is saved as the template Id plus .xml in the VMware
                // template folder instead of in place; for example, Id abc becomes abc.xml there.
                // A VMware path ending in .xml is overwritten in place, and a MyTemplates file is
                // always overwritten in place.
                switch (tempFileViewModel.TemplateFile.ParentNode.Type)
                {
                    case OSOT.Common.TemplateType.VMware:
                        if (xmlFilePath.EndsWith(TemplateCollectionManager.VMWARE_TEMPLATE_NAME_POSTFIX))
                        {
                            string templatePath = LocalTemplateManager.GetVMwareTemplatePath();
                            string templateName = tempFileViewModel.TemplateFile.TemplateInfo.Id + ".xml";
                            xmlFilePath = Path.Combine(templatePath, templateName);
                            xmlDoc.Save(xmlFilePath);
                        }
                        else if (xmlFilePath.EndsWith(".xml"))
                        {
                            xmlDoc.Save(xmlFilePath);
                        }
                        break;
                    case OSOT.Common.TemplateType.MyTemplates:
                        xmlDoc.Save(xmlFilePath);
                        break;
                    default:
                        break;
                }
                
                string postFix = "Template " + tempFileViewModel.TemplateFile.Name + " saved successfully";
                System.Windows.Forms.MessageBox.Show(postFix, "Save Template",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information);
               
                // The public SelectedTemplateFileViewModel takes the name just saved, so code
                // reading it sees the new name.
                SelectedTemplateFileViewModel.Name = templateName.Text;
                Configuration.FlagNewTemplateAdd = true;         

            }
        }
        
        #endregion

        /// <summary>
        /// Reapplies recorded tree state to a freshly rebuilt subtree, matching by name because the
        /// rebuilt items are new objects. A Step is selected when any recorded Step has the same
        /// name. A Group takes a true IsSelected and a true IsExpanded from each recorded Group
        /// with the same name. Matching is by name only, so items with duplicate names all receive
        /// the state.
        /// </summary>
        private void ResetTree(Group groups, List<object> selectedList)
        {
            foreach (object item in groups.Items)
            {
                if (item is Step)
                {
                    foreach (object newItem in selectedList)
                    {
                        if (newItem is Step && ((Step)newItem).Name.Equals(((Step)item).Name))
                        {
                            ((Step)item).IsSelected = true;
                        }
                    }
                }
                else
                {
                    foreach (object newItem in selectedList)
                    {
                        if (newItem is Group && ((Group)newItem).Name.Equals(((Group)item).Name))
                        {
                            if (((Group)newItem).IsSelected)
                            {
                                ((Group)item).IsSelected = true;
                            }

                            if (((Group)newItem).IsExpanded)
                            {
                                ((Group)item).IsExpanded = true;
                            }
                        }
                    }
                    // Every item that is not a Step is treated as a Group and descended into, so
                    // the whole subtree is visited.
                    ResetTree(item as Group, selectedList);
                }
            }
        }
    }
}
