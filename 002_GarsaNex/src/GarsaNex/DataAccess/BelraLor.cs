using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Windows.Input;
using VMware.Vim;
namespace GarsaNex.DataAccess
{
    class BelraLor
    {
        /// <summary>
        /// 1)	The constructor BelraLor will check for null/empty strings. If null/empty,
        ///     it will throw the exception)
        /// </summary>
        /// <param name="vcenterServerIP"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        
        private string _vcenterServer;
        private string _userName;
        private string _password;
        /// <summary>
        /// Replaced by a new client at the start of every public call and not created by the
        /// constructor, so it is null until the first call.
        /// </summary>
        private VimClient _client;
        public BelraLor(string vcenterServerIP, string userName, string password)
        {
            // The password is not checked and is passed to Login as given, so it may be null or
            // empty here.
            if (vcenterServerIP == null || userName == null)
            {
                throw new ArgumentNullException("BelraLor");
            }
            if (vcenterServerIP == string.Empty || userName == string.Empty)
            {
                throw new ArgumentException("BelraLor");
            }
            this._vcenterServer = vcenterServerIP;
            this._userName = userName;
            this._password = password;
        }
        /// <summary>
        /// 
        ///  1) GetPowerState will throw the  ArgumentNull/ArgumentException if vmName is Null/Empty.
        ///  
        /// </summary>
        /// <param name="vmName"></param>
        /// <returns></returns>
        public string GetPowerState(string vmName)
        {
            // A null vmName passes this test, since null is not equal to the empty string, and is
            // caught by the next check.
            if (vmName == string.Empty)
            {
                throw new ArgumentException("vmName");
            }
            if(vmName == null)
            {
                throw new ArgumentNullException("vmName");
            }
            // Stays empty when no machine matches, so callers get an empty string rather than an
            // exception for an unknown name.
            string state = string.Empty;
            try
            {
                _client = new VimClientImpl();
                string url = string.Format("https://{0}/sdk", _vcenterServer);
                _client.Connect(url);
                _client.Login(_userName, _password);
                NameValueCollection filter = new NameValueCollection();
                // The filter is a regular expression anchored at both ends, so only the exact name
                // matches. Characters in vmName that have regex meaning are escaped.
                filter.Add("name", "^" + Regex.Escape(vmName) + "$");
                VirtualMachine vmView = (VirtualMachine)_client.FindEntityView(typeof(VirtualMachine), null, filter, null);
                if (vmView != null)
                {
                    // The enum name is returned, for example poweredOn or poweredOff; DoPowerOps
                    // compares its lowercased operation against exactly these names.
                    state = vmView.Runtime.PowerState.ToString();
                }
                // Disconnects whether or not the machine was found.
                if (_client.ServiceContent != null)
                {
                    _client.Disconnect();
                }

            }
            catch(Exception ex)
            {
                throw ex;
            }
            return state;
        }

        /// <summary>
        /// The operation is matched case-insensitively. poweredOn starts the machine on the host it
        /// is currently assigned to, poweredOff stops it, and anything else disconnects and throws.
        /// </summary>
        public void DoPowerOps(string vmName,string operation)
        {
          
            if(operation == null)
            {
                throw new ArgumentNullException("DoPowerOps::operation");
            }
            if (operation == string.Empty)
            {
                throw new ArgumentException("DoPowerOps::operation");
            }
            try
            {
                // Shows the wait cursor across the whole application while the remote calls block;
                // the finally block clears the override on every path, including throws.
                Mouse.OverrideCursor = Cursors.Wait;
                //Instantiate new VIM connection
                _client = new VimClientImpl();
                string url = string.Format("https://{0}/sdk", _vcenterServer);
                _client.Connect(url);
                _client.Login(_userName, _password);
                NameValueCollection filter = new NameValueCollection();
                filter.Add("name", "^" + Regex.Escape(vmName) + "$");
                VirtualMachine vmView = (VirtualMachine)_client.FindEntityView(typeof(VirtualMachine), null, filter, null);
                //Check for null reference
                if (vmView != null)
                {
                    HostSystem hostSystem = (HostSystem)_client.GetView(vmView.Runtime.Host,null);
                    
                    switch (operation.ToLower())
                    {
                        case "poweredon":
                            vmView.PowerOnVM(vmView.Runtime.Host);
                            _client.Disconnect();
                            break;
                        case "poweredoff":
                            vmView.PowerOffVM();
                            _client.Disconnect();
                            break;
                        default:
                            _client.Disconnect();
                            // Disconnects before throwing, because this path skips any later
                            // cleanup. The successful power paths disconnect after their request.
                            throw new Exception("Invalid Operation [" + operation + "]"); 

                    }
                    
                }
                else
                {
                    _client.Disconnect();
                    // A missing machine is reported as an exception here, unlike GetPowerState,
                    // which returns an empty string.
                    throw new Exception("Unable to find virtual machine [" + vmName + "] in Inventory");
                    
                }
            }
            catch(Exception ex)
            {
               
                throw ex;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
