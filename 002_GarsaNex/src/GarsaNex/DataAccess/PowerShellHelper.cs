/*
 * Opens a remote PowerShell runspace over WS-Management and runs commands on it. The password
 * arrives encrypted and is decrypted through CryptoProvider before it is placed in a credential.
 * InitPowerShell must succeed before ExecuteScript or ExecuteCmdLet is called, because both attach
 * a new PowerShell instance to the shared runspace. Errors are passed on to the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using GarsaNex.Model;
using GarsaNex.Common;

namespace GarsaNex.DataAccess
{
    public class PowerShellHelper
    {
        /// <summary>
        /// Shared by both execute methods; it stays null until InitPowerShell opens it.
        /// </summary>
        private Runspace remoteRunSpace;
        /// <summary>
        /// Set only after Open succeeds, so a failed attempt can be retried with the same instance.
        /// </summary>
        private bool isInitialized;

        public PowerShellHelper()
        {}

        ~PowerShellHelper()
        {
            if (remoteRunSpace != null)
                remoteRunSpace.Close();
        }

        public void InitPowerShell(String URI, String schema, String userName, String password)
        {
            // After one success, later calls return here even when they pass a different URI or
            // credentials.
            if (isInitialized == true)
                return;

            try
            {
                // The caller supplies the password encrypted, so it is decrypted to plain text and
                // then copied character by character into a SecureString for the PSCredential.
                password = CryptoProvider.Instance.Decrypt(password);

                SecureString secureStringPassword = new SecureString();
                foreach(var pw in password)
                {
                    secureStringPassword.AppendChar(pw);
                }

                password = CryptoProvider.Instance.Encrypt(password); ;

                PSCredential credential = new PSCredential(userName, secureStringPassword);

                // The schema string is passed as the shell URI that WSManConnectionInfo connects
                // to at the remote endpoint.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(URI), schema, credential);
                remoteRunSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                // Open connects synchronously; if it throws, isInitialized stays false.
                remoteRunSpace.Open();
                isInitialized = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public Collection<PSObject> ExecuteScript(string command)
        {
            Collection<PSObject> results = null;
            try
            {
                PowerShell ps = PowerShell.Create();
                ps.Runspace = remoteRunSpace;

                // AddScript treats the text as a script, so it can hold pipelines, arguments and
                // several statements.
                ps.AddScript(command);

                results = ps.Invoke();
            }
            catch (Exception e)
            {
                results = null;
                throw e;
            }
            return results;
        }

        public Collection<PSObject> ExecuteCmdLet(String command)
        {
            Collection<PSObject> results = null;

            try
            {
                PowerShell ps = PowerShell.Create();
                ps.Runspace = remoteRunSpace;

                // AddCommand takes the whole string as a single command name, so any arguments
                // written into it are not parsed.
                ps.AddCommand(command);

                results = ps.Invoke();
            }
            catch (Exception e)
            {
                results = null;
                throw e;
            }
            return results;
        }
    }
}
