/*
 * Builds an in-memory inventory of desktop pools and their virtual machines by running cmdlets
 * over a remote PowerShell session, then hands it out as tree nodes. GetInventory clears the
 * shared dictionary, picks credentials from its arguments or from a root profile, opens the
 * session and loads the snap-in. GatherPoolInformation then adds one key per pool and fills a
 * parent-image map. GatherVirtualMachineInformation uses that map to file each VM under its pool,
 * a shared-image node, an "Others" node or a per-pool linked-clone container, and empty
 * user-defined nodes are pruned afterwards. GetDataPoolList and GetChildListForDataPool return
 * data only after a successful GetInventory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using GarsaNex.Model.AnalyzeModel;

namespace GarsaNex.DataAccess
{
    /// <summary>
    /// All state lives in the single instance, so each GetInventory call replaces the inventory,
    /// credentials and flags left by the previous one.
    /// </summary>
    public class BraneZa
    {
        #region Properties
        /// <summary>
        /// These read-only views return whatever the last GetInventory call stored, and are empty
        /// strings before the first call; CSDomainName holds only the first label of the domain
        /// passed in.
        /// </summary>
        public string CSName { get { return _connectionServerName; } }
        public string CSUserName { get { return _userName; } }
        public string CSPassword { get { return _password; } }
        public string CSDomainName { get { return _domain; } }
        public string CSTemplate { get { return _template; } }
        #endregion

        #region Default Ids
        /// <summary>
        /// Fixed ids for the synthetic nodes: rootNodeId is the parent id used for pool profile
        /// lookups, VMContainerSuffix is appended to a pool id to form its container id, and
        /// userDefinedPoolType marks nodes that GetInventory may prune when empty.
        /// </summary>
        public string rootNodeId = "{2868D92D-F0C2-483e-AA39-6D19F25163E1}";
        public string otherPoolId = "{A50EE4FD-1568-47fd-B06D-0C4A409291A9}";
        public string sharedPoolId = "{C4B9B68B-D50F-4279-91D5-00E3D809CA35}";
        public string VMContainerSuffix = "{BC001774-3975-4c86-9A9B-006B00944268}";
        public string userDefinedPoolType = "UserDefined{0A11A372-7BEB-4ed2-B793-8F82464A00E8}";
        #endregion

        #region Member variables
        private string _connectionServerName = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        private string _domain = string.Empty;
        private string _template = string.Empty;
        private bool _isSettingFromParent = false;
        private bool _isGetInvSuccess = false;
        /// <summary>
        /// Keys are pool nodes, including synthetic ones, and values are their children; a
        /// linked-clone container appears both as a key with its own list and as a child in its
        /// pool's list.
        /// </summary>
        private Dictionary<DesktopPoolModel, List<InventoryBaseModel>> _inventoryList = null;
        public string ValidIpAddressRegex = "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
        /// <summary>
        /// Created anew by each GetInventory call and set to null after a successful one.
        /// </summary>
        private PowerShellHelper psh;
        /// <summary>
        /// Pool type names counted as automated; GatherPoolInformation compares against them
        /// ignoring case.
        /// </summary>
        private ReadOnlyCollection<string> _automatedPoolList = new ReadOnlyCollection<string>(new[] { "NonPersistent", "OnRequestSviNonPersistent", "OnRequestSviPersistent", "OnRequestVcNonPersistent", "OnRequestVcPersistent", "Persistent", "SVINonPersistent", "SVIPersistent" });
        /// <summary>
        /// True only while the ProfileManager overload of GetInventory is running, or until a
        /// cache-mode GetInventory succeeds.
        /// </summary>
        private bool _isLoadFromCache = false;
        private ProfileManager _profileManager;
        #endregion

        #region Singleton instantiations
        /// <summary>
        /// Lookups elsewhere build a new DesktopPoolModel from an id and rely on this comparer to
        /// find the stored key, so the dictionary must be created with it.
        /// </summary>
        private BraneZa()
        {
            var eq = new DesktopPoolModel.EqualityComparer();
            _inventoryList = new Dictionary<DesktopPoolModel, List<InventoryBaseModel>>(eq);
        }
        /// <summary>
        /// The static initializer creates the single instance once, when the type is first
        /// initialized.
        /// </summary>
        private static readonly BraneZa instance = new BraneZa();

        public static BraneZa Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Returns the property value as text, or an empty string when reading it throws for any
        /// reason, such as a missing property or a null value; callers test for "" to spot absent
        /// data.
        /// </summary>
        public string GetPowershellProperty(PSObject psObj, string property)
        {
            string value = string.Empty;
            try
            {
                value = psObj.Properties[property].Value.ToString();
            }
            catch
            {
                //supress
            }

            return value;
        }

        /// <summary>
        /// Runs Get-Pool and adds one key with an empty child list for each result that has a
        /// pool_id. It also maps parent image names to pool ids: if two pools both use ".../gold",
        /// "gold" first maps to the first pool and then to sharedPoolId. Exceptions propagate to
        /// GetInventory.
        /// </summary>
        private void GatherPoolInformation(ref Dictionary<string, string> parentImageList)
        {
            _Logger.Logger.Write("[BraneZa::GetInventory] Getting Pool information");
            _Logger.Logger.Write("------------------------");
            Collection<PSObject> psPoolResult = psh.ExecuteCmdLet("Get-Pool");
            foreach (PSObject psObj in psPoolResult)
            {
                DesktopPoolModel pool = new DesktopPoolModel();

                // A result without pool_id yields "" and is skipped entirely.
                pool.Id = GetPowershellProperty(psObj, "pool_id");

                //take care of empty objects
                if (!pool.Id.Equals(""))
                {
                    // If "pool" is absent, the empty string makes Convert.ToInt32 throw, and
                    // GetInventory reports the pool stage as failed.
                    pool.No = Convert.ToInt32(GetPowershellProperty(psObj, "pool"));
                    pool.DisplayName = GetPowershellProperty(psObj, "displayName");
                    _Logger.Logger.Write("Display Name:" + pool.DisplayName);
                    pool.VCenterId = GetPowershellProperty(psObj, "vc_id");
                    pool.VCenterServerName = GetPowershellProperty(psObj, "vcServerName");
                    pool.PoolType = GetPowershellProperty(psObj, "poolType");
                    pool.MarkedForDelete = Convert.ToInt32(GetPowershellProperty(psObj, "markedForDelete"));
                    pool.ParentVMPath = GetPowershellProperty(psObj, "ParentVMPath");
                    pool.IsLinkedCloneContainer = false;

                    //dont have any valid identification if pool is automated, need to hardcode list of keywords that constitute as automated
                    if (_automatedPoolList.Contains(pool.PoolType, StringComparer.OrdinalIgnoreCase))
                        pool.IsAutomated = true;
                    else
                        pool.IsAutomated = false;

                    if (pool.ParentVMPath != null)
                    {
                        // Only the text after the last '/' is used as the image name, so
                        // "/dc/vm/gold" gives "gold"; a path with no slash, including an empty
                        // one, adds nothing to the map.
                        int lastIndexOfSlash = pool.ParentVMPath.LastIndexOf('/');
                        if (lastIndexOfSlash != -1)
                        {
                            string parentImage = pool.ParentVMPath.Substring(lastIndexOfSlash + 1);
                            if (parentImageList.ContainsKey(parentImage))
                            {
                                parentImageList[parentImage] = sharedPoolId;
                            }
                            else
                            {
                                parentImageList.Add(parentImage, pool.Id);
                            }
                        }
                    }

                    if (_isLoadFromCache)
                    {
                        // When GetEntityProfile returns false for this pool under the root, the
                        // connection credentials, template and checked flag are applied instead.
                        if (!_profileManager.GetEntityProfile(pool.Id, rootNodeId, pool))
                        {
                            pool.UserName = _userName;
                            pool.Password = _password;
                            pool.Template = _template;
                            pool.IsChecked = true;
                        }
                    }
                    else
                    {
                        pool.UserName = _userName;
                        pool.Password = _password;
                        pool.Template = _template;
                        pool.IsChecked = true;
                    }

                    pool.IsMachineChecked = false;
                    // A second pool that the comparer treats as equal keeps the first entry and
                    // its list.
                    if (!_inventoryList.ContainsKey(pool))
                    {
                        _inventoryList.Add(pool, new List<InventoryBaseModel>());
                    }
                }
            }

            //add shared images
            DesktopPoolModel sharedNode = new DesktopPoolModel();
            // The shared node is always added here; GetInventory removes it later if no parent
            // image ends up under it, because its type is userDefinedPoolType.
            sharedNode.Id = sharedPoolId;
            sharedNode.DisplayName = "Shared Parent Images";
            sharedNode.PoolType = userDefinedPoolType;//identifier for VM container pool
            if (_isLoadFromCache)
            {
                if (!_profileManager.GetEntityProfile(sharedNode.Id, rootNodeId, sharedNode))
                {
                    sharedNode.UserName = _userName;
                    sharedNode.Password = _password;
                    sharedNode.Template = _template;
                    sharedNode.IsChecked = true;
                }
            }
            else
            {
                sharedNode.UserName = _userName;
                sharedNode.Password = _password;
                sharedNode.Template = _template;
                sharedNode.IsChecked = true;
            }
            // Unlike real pools and the Others node, the shared node starts with IsMachineChecked
            // set to true.
            sharedNode.IsMachineChecked = true;
            sharedNode.IsLinkedCloneContainer = false;
            _inventoryList.Add(sharedNode, new List<InventoryBaseModel>());

            DesktopPoolModel otherNode = new DesktopPoolModel();
            // Receives VMs that are outside any pool and whose names match no recorded parent
            // image.
            otherNode.Id = otherPoolId;
            otherNode.DisplayName = "Others";
            otherNode.PoolType = userDefinedPoolType;//identifier for VM container pool
            if (_isLoadFromCache)
            {
                if (!_profileManager.GetEntityProfile(otherNode.Id, rootNodeId, otherNode))
                {
                    otherNode.UserName = _userName;
                    otherNode.Password = _password;
                    otherNode.Template = _template;
                    otherNode.IsChecked = true;
                }
            }
            else
            {
                otherNode.UserName = _userName;
                otherNode.Password = _password;
                otherNode.Template = _template;
                otherNode.IsChecked = true;
            }
            otherNode.IsMachineChecked = false;
            otherNode.IsLinkedCloneContainer = false;
            _inventoryList.Add(otherNode, new List<InventoryBaseModel>());
        }

        /// <summary>
        /// Applies the profile for a VM under the node it is about to be placed in, since profiles
        /// are looked up by entity id together with parent id; otherwise the connection defaults
        /// are used.
        /// </summary>
        private void GetVirtualMachineProfile(string vmId, string parentId, ref VMModel vm)
        {
            if (_isLoadFromCache)
            {
                if (!_profileManager.GetEntityProfile(vmId, parentId, vm))
                {
                    vm.UserName = _userName;
                    vm.Password = _password;
                    vm.Template = _template;
                    vm.IsChecked = true;
                }
            }
            else
            {
                vm.UserName = _userName;
                vm.Password = _password;
                vm.Template = _template;
                vm.IsChecked = true;
            }
        }

        /// <summary>
        /// Runs Get-DesktopVM and places each VM in the dictionary. It must run after
        /// GatherPoolInformation, because it needs the pool keys and the parent-image map that step
        /// builds; VMs whose pool id matches no key are dropped.
        /// </summary>
        private void GatherVirtualMachineInformation(ref Dictionary<string, string> parentImageList)
        {
            _Logger.Logger.Write("[BraneZa::GetInventory] Getting VM information");
            _Logger.Logger.Write("------------------------");
            Collection<PSObject> psVMResult = psh.ExecuteCmdLet("Get-DesktopVM");
            foreach (PSObject psObj in psVMResult)
            {
                VMModel vm = new VMModel();

                vm.Id = GetPowershellProperty(psObj, "id");
                //take care of empty objects
                if (!vm.Id.Equals(""))
                {
                    vm.Name = GetPowershellProperty(psObj, "Name");

                    _Logger.Logger.Write("Display Name:" + vm.Name);
                    // Names containing "replica-" followed by groups of 8, 4, 4, 4 and 12
                    // characters are skipped; the pattern is unanchored, so it matches anywhere in
                    // the name.
                    if (!(Regex.IsMatch(vm.Name, @"replica-.{8}-.{4}-.{4}-.{4}-.{12}")))
                    {
                        // A missing "vm" property makes Convert.ToInt32 throw, which ends the
                        // whole VM stage with an error.
                        vm.No = Convert.ToInt32(GetPowershellProperty(psObj, "vm"));
                        vm.Path = GetPowershellProperty(psObj, "Path");
                        vm.GuestName = GetPowershellProperty(psObj, "GuestFullName");
                        vm.IpAddress = GetPowershellProperty(psObj, "IPAddress");
                        vm.HostName = GetPowershellProperty(psObj, "HostName");
                        vm.IsInPool = GetPowershellProperty(psObj, "isInPool");
                        _Logger.Logger.Write("IsInPool:" + vm.IsInPool.ToString());
                        vm.IsLinkedClone = GetPowershellProperty(psObj, "isLinkedClone");
                        vm.IsParentImage = false;
                        // Membership arrives as text, so it is compared to "true" after
                        // lowercasing.
                        if (vm.IsInPool.ToLower().Equals("true"))
                        {
                            vm.PoolId = GetPowershellProperty(psObj, "pool_id");
                            _Logger.Logger.Write("PoolId:" + vm.PoolId);
                        }
                        else
                        {
                            //decoupled parent images do not have pool as parameter, the name is used as the marker
                            //if parent images of pools are stored, then the rest of inventory belongs to shared image
                            //else the inventory belongs to others (default placeholder).
                            if (vm.Name != string.Empty)
                            {
                                string value = string.Empty;
                                if (parentImageList.TryGetValue(vm.Name, out value))
                                {
                                    vm.PoolId = value;
                                    vm.IsParentImage = true;
                                    vm.IsMachineChecked = true;
                                }
                                else
                                {
                                    vm.IsMachineChecked = false;
                                    vm.PoolId = otherPoolId;
                                }
                            }
                        }

                        List<InventoryBaseModel> collection = null;
                        // If no pool key matches the PoolId, the VM is not added anywhere.
                        if (_inventoryList.TryGetValue(new DesktopPoolModel(vm.PoolId), out collection))
                        {
                            if (vm.IsParentImage)
                            {
                                GetVirtualMachineProfile(vm.Id, vm.PoolId, ref vm);
                                // Parent images go to index 0 so they lead the pool's list, which
                                // is what the single-item check below relies on.
                                collection.Insert(0, vm);
                            }
                            else
                            {
                                //if in pool and is linked clone, insert under container
                                if (vm.IsInPool.ToLower().Equals("true"))
                                {
                                    if (vm.IsLinkedClone.ToLower().Equals("true"))
                                    {
                                        // A clone has a sibling when the pool list holds anything
                                        // beyond a lone parent image. With list [parent], the
                                        // clone is added directly and checked. With [parent, A], a
                                        // container is used. So the first clone stays directly in
                                        // the pool and later clones go into the container.
                                        bool hasParentSibling = true;
                                        //make sure there is at least parent in the collection
                                        if (collection.Count <= 0)
                                        {
                                            hasParentSibling = false;
                                        }
                                        //if collection contains only 1 item and this item is the parent, then there are no siblings
                                        else if (collection.Count == 1 && (collection[0] as GarsaNex.Model.AnalyzeModel.VMModel).IsParentImage)
                                        {
                                            hasParentSibling = false;
                                        }

                                        bool isMachineChecked = !hasParentSibling;
                                        vm.IsMachineChecked = isMachineChecked;// only if there are no siblings
                                        //without siblings no container is needed, the machine is added directly to the pool
                                        if (hasParentSibling)
                                        {
                                            //find container, if there no container then create one
                                            List<InventoryBaseModel> vmContainerCollection = null;
                                            // The container id is the pool id plus
                                            // VMContainerSuffix, and the container is looked up as
                                            // a key in the same dictionary as real pools.
                                            if (_inventoryList.TryGetValue(new DesktopPoolModel(vm.PoolId + VMContainerSuffix), out vmContainerCollection))
                                            {
                                                GetVirtualMachineProfile(vm.Id, vm.PoolId + VMContainerSuffix, ref vm);
                                                vmContainerCollection.Add(vm);
                                            }
                                            else
                                            {
                                                // First clone needing a container: the container
                                                // becomes its own key and is also added to the
                                                // pool's children, so the tree shows it beneath the
                                                // pool.
                                                DesktopPoolModel sub = new DesktopPoolModel();
                                                sub.Id = vm.PoolId + VMContainerSuffix;
                                                sub.DisplayName = "Virtual Machine Container";
                                                sub.PoolType = userDefinedPoolType;//identifier for VM container pool
                                                if (_isLoadFromCache)
                                                {
                                                    // The container's profile is looked up with the pool
                                                    // id as its parent, not the root.
                                                    if (!_profileManager.GetEntityProfile(sub.Id, vm.PoolId, sub))
                                                    {
                                                        sub.UserName = _userName;
                                                        sub.Password = _password;
                                                        sub.Template = _template;
                                                        sub.IsChecked = true;
                                                    }
                                                }
                                                else
                                                {
                                                    sub.UserName = _userName;
                                                    sub.Password = _password;
                                                    // Outside cache mode the container gets the literal
                                                    // "Windows 7", the same value GetInventory stores in
                                                    // _template on that path.
                                                    sub.Template = "Windows 7";
                                                    sub.IsChecked = true;
                                                }
                                                sub.IsMachineChecked = false;
                                                sub.IsLinkedCloneContainer = true;
                                                _inventoryList.Add(sub, new List<InventoryBaseModel>());
                                                GetVirtualMachineProfile(vm.Id, vm.PoolId + VMContainerSuffix, ref vm);
                                                _inventoryList[sub].Add(vm);
                                                collection.Add(sub);
                                            }

                                            // Skips the direct add below, so a clone placed in a
                                            // container is not also listed directly under the
                                            // pool.
                                            continue;
                                        }
                                    }
                                    else//non linked clones will just get added
                                    {
                                        // Pool members that are not linked clones are always added
                                        // directly and marked checked.
                                        vm.IsMachineChecked = true;
                                    }
                                }

                                // Reached by non-clone pool members, clones without siblings, and
                                // non-pool VMs that are not parent images, such as those sent to
                                // Others.
                                GetVirtualMachineProfile(vm.Id, vm.PoolId, ref vm);
                                collection.Add(vm);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stages run in order: connect, load the snap-in, gather pools, gather VMs, then prune.
        /// The first failing stage puts its message in errorResult and returns false, and
        /// _isGetInvSuccess stays false so the getters return null. Progress is reported at 10, 25,
        /// 50, 75 and 100 only when a worker is given.
        /// </summary>
        public bool GetInventory(string connectionServerName, string userName, string password, string domainName, ref BackgroundWorker updateStatusHandler, ref string errorResult)
        {
            // Cleared before anything else, so a failed call still discards the previous
            // inventory.
            if (_inventoryList.Count > 0)//remove previous collection
            {
                _inventoryList.Clear();
            }

            _connectionServerName = connectionServerName;
            _domain = ParseDomainName(domainName);
            if (_isLoadFromCache)
            {
                ProfileInventoryEntry profile = new ProfileInventoryEntry();
                // The root profile's values are used whether or not it is found; the result only
                // sets _isSettingFromParent, which is false when a root profile exists.
                if (_profileManager.GetRootProfile(rootNodeId, ref profile))
                {
                    _isSettingFromParent = false;
                }
                else
                {
                    _isSettingFromParent = true;
                }

                _userName = profile.UserName;
                _password = profile.Password;
                _template = profile.Template;

            }
            else
            {
                // A bare user name gets the short domain prefixed: "admin" with domain
                // "corp.local" becomes "corp\admin", while "corp\admin" is kept as given.
                if(userName.Contains("\\"))
                {
                    _userName = userName;
                }
                else
                {
                    _userName = _domain + "\\" + userName;
                }
                _password = password;
                _template = "Windows 7";
                _isSettingFromParent = true;
            }
            // Reset before the stages so a failure part way leaves the getters returning null.
            _isGetInvSuccess = false;

            #region Create View Broker context
            try
            {
                if (updateStatusHandler != null)
                    updateStatusHandler.ReportProgress(10, "Initiating Connection...");
                string uri = string.Empty;
                if (Regex.IsMatch(connectionServerName, ValidIpAddressRegex) || _connectionServerName.ToLower().EndsWith("." + domainName.ToLower()))
                {
                    uri = string.Format("http://{0}:5985/wsman", _connectionServerName);
                }
                else
                {
                    uri = string.Format("http://{0}.{1}:5985/wsman", _connectionServerName, domainName);
                }
                psh = new PowerShellHelper();
                psh.InitPowerShell(uri, "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", _userName, _password);
            }
            catch (Exception e)
            {
                errorResult = "Failed to connect to the View PowerCLI. [System Error]:" + e.Message;
                return false;
            }
            #endregion

            #region Load Snapin
            if (updateStatusHandler != null)
                updateStatusHandler.ReportProgress(25, "Loading View Broker Snapin...");
            try
            {
                // The snap-in must load before Get-Pool and Get-DesktopVM can run in the remote
                // session.
                psh.ExecuteScript("Add-PSSnapin VMware.View.Broker");
            }
            catch (Exception e)
            {
                errorResult = "Failed to load View PowerCLI SnapIn. [System Error]:" + e.Message;
                return false;
            }
            #endregion

            #region Gather Pool Information
            if (updateStatusHandler != null)
                updateStatusHandler.ReportProgress(50, "Getting pool information...");
            //keep a list of all the parent images, so that shared parent images can be identified
            //there is no single call that can provide information on the relationship between parent images
            //and the pools, so this information will be collated when gathering inventory information
            Dictionary<string, string> parentImageList = new Dictionary<string, string>();
            try
            {
                GatherPoolInformation(ref parentImageList);
            }
            catch (Exception e)
            {
                errorResult = "Failed to collect Desktop pool inventory from View PowerCLI. [System Error]:" + e.Message;
                return false;
            }
            #endregion

            #region Gather VM Information
            if (updateStatusHandler != null)
                updateStatusHandler.ReportProgress(75, "Getting virtual desktop information...");
            try
            {
                GatherVirtualMachineInformation(ref parentImageList);
            }
            catch (Exception e)
            {
                errorResult = "Failed to collect Virtual Machine inventory from View PowerCLI. [System Error]:" + e.Message;
                return false;
            }
            #endregion

            if (updateStatusHandler != null)
                updateStatusHandler.ReportProgress(100, "Retrieved inventory successfully. Loading main form...");

            #region Remove empty user collection
            //remove any empty user collection
            var entries = _inventoryList.Where(entry => entry.Value.Count <= 0 && entry.Key.PoolType.Equals(userDefinedPoolType)).ToArray();
            foreach (var entry in entries)
            {
                _inventoryList.Remove(entry.Key);
            }
            #endregion

            // Cache mode ends here only on success; the ProfileManager overload also resets it
            // after every call.
            _isLoadFromCache = false;
            _isGetInvSuccess = true;
            // The session helper is dropped once the inventory is built, and the getters do not
            // use it.
            psh = null;
            return true;
        }

        /// <summary>
        /// Returns the first dot-separated label: "corp.local" gives "corp", a name without dots is
        /// returned whole, and an empty string is returned unchanged.
        /// </summary>
        private string ParseDomainName(string fullDomainName)
        {
            if (fullDomainName != string.Empty)
            {
                string[] domainsArray = fullDomainName.Split('.');
                return domainsArray[0];
            }
            else
            {
                return fullDomainName;
            }
        }

        /// <summary>
        /// Turns on cache mode for this one call when a ProfileManager is given, then clears it and
        /// the manager whatever the result; with null, the call behaves like the other overload.
        /// </summary>
        public bool GetInventory(string connectionServerName, string userName, string password, string domainName, ref BackgroundWorker updateStatusHandler, ref ProfileManager profileObj, ref string errorResult)
        {
            //profile manager reference is only loaded when a profile is selected
            //otherwise the call will just execute a normal getinventory
            if (profileObj != null)
            {
                _profileManager = profileObj;
                _isLoadFromCache = true;
            }

            bool result = GetInventory(connectionServerName, userName, password, domainName, ref updateStatusHandler, ref errorResult);

            if (profileObj != null)
            {
                _profileManager = null;
                _isLoadFromCache = false;
            }

            return result;
        }

        /// <summary>
        /// Returns every key, synthetic nodes included, in dictionary order, or null until a
        /// GetInventory call has succeeded.
        /// </summary>
        public DesktopPoolModel[] GetDataPoolList()
        {
            if (_isGetInvSuccess)
            {
                return _inventoryList.Keys.ToArray();
            }

            return null;
        }
        /// <summary>
        /// Builds the root node from the current credentials; IsChecked is true when credentials
        /// came from the arguments or no root profile was found.
        /// </summary>
        public RootModel GetAllInformation()
        {
            InventoryBaseModel root = new InventoryBaseModel();
            root.Id = rootNodeId;
            root.UserName = _userName;
            root.Password = _password;
            root.Template = _template;
            root.IsChecked = _isSettingFromParent;
            return new RootModel("Connected", root);
        }
        /// <summary>
        /// Returns a new array of the pool's children, or null before a successful GetInventory or
        /// when the pool is not a key; the elements are the same objects held in the inventory.
        /// </summary>
        public InventoryBaseModel[] GetChildListForDataPool(DesktopPoolModel dp)
        {
            if (_isGetInvSuccess)
            {
                List<InventoryBaseModel> collection = null;
                if (_inventoryList.TryGetValue(dp, out collection) && collection != null)
                {
                    return collection.ToList().ToArray();
                }
            }
            return null;
        }
    }
}
