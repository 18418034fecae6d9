// Stand-in for the VM management SDK client: not the real SDK. It keeps an in-memory table of the
// virtual machines and hosts of each management server, so the program's power-state code runs
// without a server. Only the members the program calls are here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

namespace VMware.Vim
{
    /// <summary>
    /// A static table shared by every client holds the hosts and virtual machines that
    /// AddVirtualMachine creates, keyed by server address without regard to case. Connect picks the
    /// table from the URL's host name, and the lookups throw until Login has run after it.
    /// </summary>
    public class ManagedObjectReference
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class ServiceContent
    {
    }

    public abstract class ViewBase
    {
        public ManagedObjectReference MoRef { get; set; }
    }

    public abstract class EntityViewBase : ViewBase
    {
        public string Name { get; set; }
    }

    public enum VirtualMachinePowerState
    {
        poweredOff,
        poweredOn,
        suspended
    }

    public class VirtualMachineRuntimeInfo
    {
        public VirtualMachinePowerState PowerState { get; set; }
        public ManagedObjectReference Host { get; set; }
    }

    public class VirtualMachine : EntityViewBase
    {
        public VirtualMachineRuntimeInfo Runtime { get; set; }

        public ManagedObjectReference PowerOnVM(ManagedObjectReference host)
        {
            Runtime.PowerState = VirtualMachinePowerState.poweredOn;
            if (host != null)
            {
                Runtime.Host = host;
            }
            return MoRef;
        }

        public ManagedObjectReference PowerOffVM()
        {
            Runtime.PowerState = VirtualMachinePowerState.poweredOff;
            return MoRef;
        }
    }

    public class HostSystem : EntityViewBase
    {
    }

    public interface VimClient
    {
        ServiceContent ServiceContent { get; }
        ServiceContent Connect(string serviceUrl);
        void Login(string userName, string password);
        void Disconnect();
        EntityViewBase FindEntityView(Type viewType, ManagedObjectReference beginEntity, NameValueCollection filter, string[] properties);
        ViewBase GetView(ManagedObjectReference moRef, string[] properties);
    }

    /// <summary>
    /// A client of the in-memory servers. Each filter entry is a regular expression on the
    /// property it names.
    /// </summary>
    public class VimClientImpl : VimClient
    {
        private static readonly Dictionary<string, List<EntityViewBase>> servers = new Dictionary<string, List<EntityViewBase>>(StringComparer.OrdinalIgnoreCase);
        private List<EntityViewBase> _entities;
        private bool _loggedIn;

        public ServiceContent ServiceContent { get; private set; }

        /// <summary>
        /// Adds a virtual machine (and its host) to the table of the server at the given address.
        /// </summary>
        public static VirtualMachine AddVirtualMachine(string server, string name, VirtualMachinePowerState state, string hostName)
        {
            List<EntityViewBase> entities = Entities(server);
            HostSystem host = entities.OfType<HostSystem>().FirstOrDefault(h => h.Name == hostName);
            if (host == null)
            {
                host = new HostSystem { Name = hostName, MoRef = new ManagedObjectReference { Type = "HostSystem", Value = "host-" + entities.Count } };
                entities.Add(host);
            }
            var vm = new VirtualMachine
            {
                Name = name,
                MoRef = new ManagedObjectReference { Type = "VirtualMachine", Value = "vm-" + entities.Count },
                Runtime = new VirtualMachineRuntimeInfo { PowerState = state, Host = host.MoRef }
            };
            entities.Add(vm);
            return vm;
        }

        public static void RemoveServer(string server)
        {
            servers.Remove(server);
        }

        private static List<EntityViewBase> Entities(string server)
        {
            List<EntityViewBase> entities;
            if (!servers.TryGetValue(server, out entities))
            {
                entities = new List<EntityViewBase>();
                servers[server] = entities;
            }
            return entities;
        }

        public ServiceContent Connect(string serviceUrl)
        {
            _entities = Entities(new Uri(serviceUrl).Host);
            ServiceContent = new ServiceContent();
            return ServiceContent;
        }

        /// <summary>
        /// Both arguments are ignored, so any user name and password log in, whereas a real server
        /// rejects wrong credentials.
        /// </summary>
        public void Login(string userName, string password)
        {
            if (ServiceContent == null)
            {
                throw new InvalidOperationException("Not connected.");
            }
            _loggedIn = true;
        }

        public void Disconnect()
        {
            _loggedIn = false;
            ServiceContent = null;
        }

        private IEnumerable<EntityViewBase> LoggedInEntities()
        {
            if (!_loggedIn)
            {
                throw new InvalidOperationException("Not logged in.");
            }
            return _entities;
        }

        /// <summary>
        /// The properties argument is ignored and the whole object comes back, whereas the SDK
        /// fills only the properties named.
        /// </summary>
        public EntityViewBase FindEntityView(Type viewType, ManagedObjectReference beginEntity, NameValueCollection filter, string[] properties)
        {
            return LoggedInEntities().FirstOrDefault(entity => viewType.IsInstanceOfType(entity)
                && (filter == null || filter.AllKeys.All(key => Regex.IsMatch(Convert.ToString(entity.GetType().GetProperty(key, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(entity)) ?? string.Empty, filter[key]))));
        }

        public ViewBase GetView(ManagedObjectReference moRef, string[] properties)
        {
            return LoggedInEntities().FirstOrDefault(entity => entity.MoRef.Value == moRef?.Value);
        }
    }
}
