/*
 * Turns on Windows Update through the shared step document of WindowsUpdateSettingTemplateControl.
 * It loads the embedded template, fills in the feature and quality update deferral values, and
 * then records the machine's current settings in a recovery file. RecoverWindowsUpdate later loads
 * that file back into the same shared document and drops deselected steps. Both paths log any
 * exception and rethrow it.
 */
using System;
using GarsaNex.BAL;
using GarsaNex.DataAccess;
using GarsaNex.Model;
using Logger = _Logger.Logger;

namespace GarsaNex.DAL
{
    class WindowsUpdateDal
    {
        private WindowsUpdateSettingTemplateControl wuCtl = new WindowsUpdateSettingTemplateControl();
        public void EnableWindowsUpdate(bool deferFeatureUpdate, bool deferQualityUpdate)
        {
            try
            {
                // The order matters. Loading replaces the shared document, the plan edits that
                // loaded copy, and the recovery file is then built from the edited steps.
                wuCtl.LoadEnableWUStep();
                ConfigureWindowsUpdatePlan(wuCtl.GetWindowsUpdateStepTemplate(), deferFeatureUpdate, deferQualityUpdate);
                wuCtl.GenerateWuRecoverFile();
            }
            catch (Exception ex)
            {
                Logger.Write(_Logger.LogLevel.Error, ex);
                throw ex;
            }
        }

        public void ConfigureWindowsUpdatePlan(System.Xml.XmlDocument xmlDoc, bool deferFeatureUpdate, bool deferQualityUpdate)
        {
            // With deferral, feature updates get 365 and quality updates 30, each with today's
            // date as yyyy-MM-dd. Without it, both get 0 and a fixed literal date. For example,
            // deferring only feature updates writes 365 and today to feature steps 3 and 4, and 0
            // to quality step 2.
            var nowDate = DateTime.Now.ToString("yyyy-MM-dd");
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(1/4)", "1");
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(2/4)", GetBranchReadinessLevelValue());           
            if (deferFeatureUpdate)
            {
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(3/4)", "365");
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(4/4)", nowDate);
            }
            else
            {
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(3/4)", "0");
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(4/4)", "2015-10-10");
            }

            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(1/3)", "1");
            if (deferQualityUpdate)
            {
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(2/3)", "30");
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(3/3)", nowDate);
            }
            else
            {
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(2/3)", "0");
                TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(3/3)", "2015-10-10");
            }
        }

        private string GetBranchReadinessLevelValue()
        {
            SystemInfoModel systemInfo = new SystemInfoBAL().getTemplateDetails();
            var vmtoolsVersion = 0;
            // A parse failure leaves zero and gives an empty string. Otherwise 1903 and above give
            // 16 and lower numbers give 32, so "1809" yields 32 and "2004" yields 16.
            int.TryParse(systemInfo.Version, out vmtoolsVersion);
            if (vmtoolsVersion != 0)
            {
                if (vmtoolsVersion >= 1903)
                {
                    return "16";
                }
                else
                {
                    return "32";
                }
            }
            return string.Empty;
        }

        public void RecoverWindowsUpdate()
        {
            try {
                // Replaces the shared document with the recovery file, which must already exist,
                // and prunes steps marked false. The result stays in the shared document for later
                // readers.
                wuCtl.LoadRecoverWUStep();
                wuCtl.RemoveUnselectedStep();
            }
            catch (Exception ex)
            {
                Logger.Write(_Logger.LogLevel.Error, ex);
                throw ex;
            }
        }

    }

}
