/*
 * Lets the user pick finalize options bound to a FinalizeModel, turns off the LGPO and Sdelete
 * options when FinalizeDAL returns a null tool path, and runs the chosen options through
 * FinalizeDAL. After each run the XML document is reloaded and the model re-reads its current
 * values, so the page shows the state the run left behind.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Forms;

using GarsaNex.DAL;
using GarsaNex.Model;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for Finalize.xaml
    /// </summary>
    public partial class Finalize : Page
    {
        private FinalizeDAL OptControl = new FinalizeDAL();
       
        public FinalizeModel FinalizeModel { get; set; }

        public Finalize()
        {
            InitializeComponent();
            FinalizeModel = new FinalizeModel();
            DataContext = FinalizeModel;
        }

        private void LoadDefaultConfig(object sender, RoutedEventArgs e)
        {
            OptControl.LoadFinalizeXmlDoc();

            // A null path means the tool was not found, so the option is switched off rather than
            // offered.
            FinalizeModel.EnableLGPO = FinalizeDAL.GetLGPOPath() != null;
            FinalizeModel.EnableSdelete = FinalizeDAL.GetSdeletePath() != null;
            FinalizeModel.RetriveCurrentValue();
        }
   
        private void btnExeFinalize_Click(object sender, RoutedEventArgs e)
        {
            // Covers an option that is ticked while its tool is missing: the handler returns when
            // the message box returns OK, before anything is executed.
            if (FinalizeModel.Sdelete && FinalizeDAL.GetSdeletePath()== null)
            {
                DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Please check if Sdlete tool is in the right directory.", "Info");
                if(DialogResult.OK == dialogResult)
                {
                    return;
                }
            }
            if(FinalizeModel.LGPO && FinalizeDAL.GetLGPOPath() == null)
            {
                DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Please check if LGPO.exe is in the right directory.", "Info");
                if (DialogResult.OK == dialogResult)
                {
                    return;
                }
            }

            OptControl.ExecuteFinlizeConfig(FinalizeModel);
            // Reloading and then re-reading keeps the bound values in step with what the run
            // changed.
            OptControl.LoadFinalizeXmlDoc();
            FinalizeModel.RetriveCurrentValue();
        }
    }
}
