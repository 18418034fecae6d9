/*
 * Checks a condition by running a command line through cmd.exe and comparing what it prints with
 * an expected value. The trimmed output, the expected value and the operator go to the base class
 * CompareResult.
 */
using System;
using System.Diagnostics;

namespace GarsaNex.ConditionVerify
{
    public class CommandVerify : AbstractConditionVerify
    {
        public override bool Verify(string key, string strOperator, string value)
        {
            bool retVal = false;
            string result = ExecuteCmd(key.Trim());
            retVal = CompareResult(result, value, strOperator);
            return retVal;
        }

        private string ExecuteCmd(string cmdLine)
        {
            string strRetStr = string.Empty;

            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };

                process.Start();
                // Appending &exit makes the shell end after the command, so ReadToEnd below can
                // return once the output stream closes.
                cmdLine += "&exit";
                process.StandardInput.WriteLine(cmdLine);
                process.StandardInput.AutoFlush = true;

                string strReuslt = process.StandardOutput.ReadToEnd();
                // Keeps only the text after the last copy of the sent line, dropping everything
                // the shell printed before it and the line itself.
                strRetStr = strReuslt.Substring(strReuslt.LastIndexOf(cmdLine) + cmdLine.Length);
                process.WaitForExit();//等待程序执行完退出进程
            }
            return strRetStr.Trim();
        }
    }

}
