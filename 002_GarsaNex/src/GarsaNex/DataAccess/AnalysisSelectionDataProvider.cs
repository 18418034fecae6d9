/*
 * Keeps one shared instance that holds the analysis XML document, the root model and the list of
 * selected machines whose templates loaded. Assigning RootModel runs GetVMList at once. GetVMList
 * walks every desktop pool's machines and loads each checked machine's template into a new
 * XmlDocument on that machine. A template that fails to load shows a message box, sets IsLoaded to
 * false and stops the walk, so VMModelList keeps only the machines loaded before the failure.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GarsaNex.Model.AnalyzeModel;
using System.Windows;

namespace GarsaNex.DataAccess
{
    public class AnalysisSelectionDataProvider
    {
        /// <summary>
        /// Created when the type is first used. The private constructor keeps this the only
        /// instance.
        /// </summary>
        static readonly AnalysisSelectionDataProvider instance = new AnalysisSelectionDataProvider();
        XmlDocument _xmlDoc = null;
        RootModel _rootModel = null;
        
        /// <summary>
        /// Starts true and stays false after a failed load until a later call loads at least one
        /// checked machine.
        /// </summary>
        bool _isLoaded = true;
        List<VMModel> _objVMModelList = null;

        public static AnalysisSelectionDataProvider Instance
        {
            get
            {
                return instance;
            }
        }
        public bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }
        }
        public XmlDocument xmlDoc
        {
            get
            {
                return _xmlDoc;
            }
            set
            {
                _xmlDoc = value;
            }
        }
        public RootModel RootModel
        { 
            get 
            { 
            return _rootModel; 
            } 

            set
            {
                _rootModel = value;
                // The list is rebuilt on every assignment, so the assigned model and its
                // DesktopPools must be non-null.
                GetVMList();
            }

        } 
        public List<VMModel> VMModelList 
        { 
            get 
            { 
                return _objVMModelList; 
            }
            set
            {
                _objVMModelList = value;
                
            }
        }
        private AnalysisSelectionDataProvider()
        {
        }

        public void GetVMList() 
        {
            // Replaces the list on each call, discarding any list given through the VMModelList
            // setter.
            _objVMModelList = new List<VMModel>();
            foreach(DesktopPoolModel pool in RootModel.DesktopPools)
            {
                foreach(VMModel vmModel in pool.VirtualMachines)
                {
                    if (vmModel.IsMachineChecked)
                    {
                        try
                        {
                            // The document is attached before Load, so a machine whose template
                            // fails keeps an empty XmlDocument.
                            vmModel.XMLDocResult = new XmlDocument();
                            vmModel.XMLDocResult.Load(vmModel.Template);
                            _objVMModelList.Add(vmModel);
                            _isLoaded = true;
                        }
                        catch
                        {
                            System.Windows.MessageBox.Show("The template specified for the machine " + vmModel.HostName + " is invalid,To continue with the analysis provide valid template or remove the machine from selection.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            _isLoaded = false;
                            // Leaves both loops, so pools and machines after the failing one are
                            // not examined.
                            return;
                        }

                    }
                }
            }
        }
    }
}
