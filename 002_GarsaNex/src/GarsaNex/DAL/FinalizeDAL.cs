/*
 * Drives the finalize stage from an embedded step template kept in one static XmlDocument, which
 * every instance and every static method shares. LoadFinalizeXmlDoc must run first.
 * UpdateSdeleteStep, UpdateLGPOStep and BatchSelectStep then mark steps through their
 * defaultSelected attribute, copying the tool executables into System32 and filling in path
 * placeholders. ExecuteFinlizeConfig removes the unselected steps, shows an analysis dialog, drops
 * steps whose condition was not met, and runs the finalize dialog on whatever is left. When disk
 * cleanup is chosen, it also starts a watcher that kills cleanmgr once it stops using CPU.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using GarsaNex.Common;
using GarsaNex.Model;
using OSOT.Common;
using GarsaNex.View.Configuration;
using ProgressBar = GarsaNex.View.Configuration.ProgressBar;

namespace GarsaNex.DAL
{
    public class FinalizeDAL
    {
        public const string FINALIZE_TEMPLATE = "GarsaNex.Tools.Finalize.xml";
        private const string LGPO_EXE = "LGPO.exe";
        /// <summary>
        /// Chosen once, when the type is initialized, from the OS bitness.
        /// </summary>
        private static string SDELETE_EXE = Environment.Is64BitOperatingSystem ? "sdelete64.exe" : "sdelete.exe";

        /// <summary>
        /// Steps removed by RemoveUnselectedStep and FilterByCondition stay gone until
        /// LoadFinalizeXmlDoc loads the template again, because every caller shares this document.
        /// </summary>
        private static XmlDocument finalizeStepXmlDoc = new XmlDocument();
        /// <summary>
        /// Set by the analysis window's Closed handler; ExecuteFinlizeConfig stops when it is
        /// false.
        /// </summary>
        private bool IsAnalysisDone; 

        public void LoadFinalizeXmlDoc()
        {
            this.LoadXmlDocWithoutNamespace(finalizeStepXmlDoc, FINALIZE_TEMPLATE);
        }

        public XmlDocument getStepXml()
        {
            return finalizeStepXmlDoc;
        }

        public static string GetSdeleteExe()
        {
            return SDELETE_EXE;
        }

        /// <summary>
        /// Returns the directory prefix, with a trailing separator, where LGPO.exe was found.
        /// System32 is preferred over the application folder, and null is returned if neither has
        /// the file.
        /// </summary>
        public static string GetLGPOPath()
        {
            string LGPOPath = null;
            if (File.Exists(Environment.SystemDirectory + "\\" + LGPO_EXE))
            {
                // SystemDirectory has no trailing separator, but BaseDirectory does. Callers
                // append the exe name directly, so a backslash is added to the System32 result.
                LGPOPath = Environment.SystemDirectory + "\\";
            }
            else if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + LGPO_EXE))
            {
                LGPOPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            return LGPOPath;
        }

        /// <summary>
        /// Same lookup as GetLGPOPath, for the bitness-specific sdelete executable.
        /// </summary>
        public static string GetSdeletePath()
        {
            string sdeletePath = null;

            if (File.Exists(Environment.SystemDirectory + "\\" + SDELETE_EXE))
            {
                sdeletePath = Environment.SystemDirectory + "\\";
            }
            else if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + SDELETE_EXE))
            {
                sdeletePath = AppDomain.CurrentDomain.BaseDirectory;
            }
            return sdeletePath;
        }

        /// <summary>
        /// Returns an unstarted thread. The thread polls in a tight loop until the named process
        /// appears, then samples the first instance's total processor time 10 seconds apart. It
        /// kills the process once two samples are equal, meaning it used no CPU in that interval,
        /// and any exception ends the thread silently.
        /// </summary>
        public Thread TerminateEndlessProcessByName(string sProcessName)
        {
            return new Thread(() =>
            {
                try
                {
                    Process[] pro = Process.GetProcessesByName(sProcessName);

                    while (pro.Length == 0)
                    {
                        pro = Process.GetProcessesByName(sProcessName);
                    }
                    long firstProcessorTime;
                    long secondProcessorTime;
                    do
                    {
                        pro = Process.GetProcessesByName(sProcessName);
                        if (pro.Length == 0)
                        {
                            break;
                        }
                        // Ticks covers the whole TimeSpan, not just one component.
                        firstProcessorTime = pro[0].TotalProcessorTime.Ticks;

                        // For example, readings of 50,000,000 ticks both before and after this
                        // sleep end the loop, and the process is killed.
                        Thread.Sleep(10000);
                        if (pro.Length == 0)
                        {
                            break;
                        }
                        secondProcessorTime = pro[0].TotalProcessorTime.Ticks;
                    }
                    while (secondProcessorTime != firstProcessorTime);

                    // If no process with that name remains, nothing is killed.
                    if (Process.GetProcessesByName(sProcessName).Length != 0)
                    {
                        pro[0].Kill();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Writes lowercase "true" or "false", the form the defaultSelected XPath filters elsewhere
        /// compare against. Every step of that finalizeType must carry the attribute.
        /// </summary>
        public static void BatchSelectStep(string type, bool selectionVal)
        {
            XmlNodeList steps = finalizeStepXmlDoc.SelectNodes($"//step[@finalizeType='{type}']");
            foreach (XmlNode step in steps)
            {
                step.Attributes["defaultSelected"].Value = selectionVal.ToString().ToLower();
            }
        }

        /// <summary>
        /// Given a path and a selection, copies sdelete into System32 unless it is already there,
        /// fills the path and executable name into the action text, and selects the Sdelete steps.
        /// Otherwise every Sdelete step is deselected. If the ZeroFreeSpace step is absent, nothing
        /// changes.
        /// </summary>
        public static void UpdateSdeleteStep(string sdeletePath, bool isSelected)
        {
            if (sdeletePath != null & isSelected)
            {
                XmlNode sdeleteStep = finalizeStepXmlDoc.SelectSingleNode("//step[@name='ZeroFreeSpace']");
                if (sdeleteStep != null)
                {
                    string sdeleteSrc = sdeletePath + SDELETE_EXE;
                    string sdeleteDst = Environment.SystemDirectory + "\\" + SDELETE_EXE;

                    if (!sdeleteSrc.Equals(sdeleteDst))
                    {
                        File.Copy(sdeleteSrc, sdeleteDst, true);
                    }

                    // The action is taken as the last child of the step's first child, so the
                    // template must keep that shape.
                    XmlNode stepAction = sdeleteStep.FirstChild.LastChild;
                    stepAction.InnerText = stepAction.InnerText.Replace("${sdelete_path}", Environment.SystemDirectory).Replace("${sdelete_ver}", SDELETE_EXE);
                    BatchSelectStep("Sdelete", true);
                }
            }
            else
            {
                BatchSelectStep("Sdelete", false);
            }

        }

        /// <summary>
        /// Works like UpdateSdeleteStep, except that ${LGPOPath} is filled with the directory where
        /// LGPO was found rather than with System32.
        /// </summary>
        public static void UpdateLGPOStep(string LGPOPath, bool isSelected)
        {
            if (LGPOPath != null & isSelected)
            {
                XmlNode lgpoStep = finalizeStepXmlDoc.SelectSingleNode("//step[@name='LGPO']");
                if (lgpoStep != null)
                {
                    string lgpoSrc = LGPOPath + LGPO_EXE;
                    string lgpoDst = Environment.SystemDirectory + "\\" + LGPO_EXE;
                    if (!lgpoSrc.Equals(lgpoDst))
                    {
                        File.Copy(lgpoSrc, lgpoDst, true);
                    }
                    XmlNode stepAction = lgpoStep.FirstChild.LastChild;
                    stepAction.InnerText = stepAction.InnerText.Replace("${LGPOPath}", LGPOPath);
                    BatchSelectStep("LGPO", true);
                }
            }
            else
            {
                BatchSelectStep("LGPO", false);
            }

        }

        /// <summary>
        /// Removes every step with defaultSelected='false' from the Finalize jobs group. Such steps
        /// must be direct children of that group for RemoveChild to accept them.
        /// </summary>
        public void RemoveUnselectedStep()
        {
            XmlNode group = finalizeStepXmlDoc.SelectSingleNode("//group[@name='Finalize jobs']");
            XmlNodeList unselectedSteps = finalizeStepXmlDoc.SelectNodes($"//step[@defaultSelected='false']");
            foreach (XmlNode step in unselectedSteps)
            {
                group.RemoveChild(step);
            }

        }

        public void ExecuteFinlizeConfig(FinalizeModel finalizeModel)
        {
            try
            {
                // When every option is off, Others is cleared as well.
                if (finalizeModel.IsAllOptionDisabled())
                {
                    finalizeModel.Others = false;
                }

                this.RemoveUnselectedStep();
                XmlNodeList selectedSteps = finalizeStepXmlDoc.SelectNodes($"//step[@defaultSelected='true']");

                // With nothing selected, the user is told so and the method returns once the
                // message is dismissed with OK.
                if (selectedSteps == null || selectedSteps.Count == 0)
                {
                    DialogResult res = System.Windows.Forms.MessageBox.Show("Please select at least one item to finalize.", "Information");
                    if (System.Windows.Forms.DialogResult.OK == res)
                    {
                        return;
                    }
                }
                 
                // The analysis dialog is modal, and its Closed handler records whether analysis
                // finished. If it did not, finalization stops here.
                ProgressBar analyse = new ProgressBar(finalizeStepXmlDoc, ActionName.Analyse);
                analyse.Closed += new EventHandler(AnalysisWindowCloseEventHandler);
                analyse.ShowDialog();
                analyse = null;
                if (!IsAnalysisDone)
                {
                    return;
                }
                
                // Steps whose analysis marked the condition as not met are dropped. The finalize
                // dialog runs only if at least one step remains.
                this.FilterByCondition(finalizeStepXmlDoc);
                if (finalizeStepXmlDoc.SelectNodes($"//step").Count > 0)
                {
                    
                    if (finalizeModel.DiskCleanUp)
                    {
                        // The watcher is started before the finalize dialog so it can end cleanmgr
                        // if it stalls during the run.
                        TerminateEndlessProcessByName("cleanmgr").Start();
                    }
                                       

                    ProgressBar completeAllSteps = new ProgressBar(finalizeStepXmlDoc, ActionName.Finalize);
                    completeAllSteps.ShowDialog();
                    completeAllSteps = null;
                }
                

                // The completion message is shown even when no step was left to run.
                string textFinalHint = $"Finalization tasks have completed. You can now: \n1. Shutdown Windows. \n2. Take a snapshot.{" \n3. Create or update the pool or farm."}";
                DialogResult result = System.Windows.Forms.MessageBox.Show(textFinalHint, "Succeeded");
            }
            catch (Exception ex)
            {
                // Any exception during finalization ends in this single generic message.
                DialogResult resultMsgbox = System.Windows.Forms.MessageBox.Show("Failed to finalize OS", "Information", MessageBoxButtons.OK);
            }
        }

        public void AnalysisWindowCloseEventHandler(object sender, EventArgs e)
        {
            ProgressBar progressBar = sender as ProgressBar;
            this.IsAnalysisDone = progressBar.IsAnalysisDone;            
        }

        #region supporting functions
        /// <summary>
        /// Loads the named embedded resource into the given document, replacing whatever it held.
        /// </summary>
        public void LoadXmlDocWithoutNamespace(XmlDocument xmlDoc, string assemblySource)
        {
            if (xmlDoc == null)
            {
                xmlDoc = new XmlDocument();
            }
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblySource))
            {
                xmlDoc.Load(stream);
                stream.Close();
            }
        }

        /// <summary>
        /// Each step must have a collection/meetCondition node. A step whose text is exactly
        /// "condition not met" is removed from its parent.
        /// </summary>
        public void FilterByCondition(XmlDocument xmlDoc)
        {
            XmlNodeList stepList = xmlDoc.SelectNodes($"//step");
            if (stepList.Count > 0)
            {
                foreach (XmlNode step in stepList)
                {
                    string conditionMeet = step.SelectSingleNode($".//collection/meetCondition").InnerText;
                    if ("condition not met".Equals(conditionMeet))
                    {
                        step.ParentNode.RemoveChild(step);
                    }
                }
            }
        }
        #endregion
    }
}
