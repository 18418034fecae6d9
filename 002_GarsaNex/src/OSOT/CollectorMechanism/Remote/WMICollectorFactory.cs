using System;
using System.Management;

namespace OSOT.CollectorMechanism.Remote
{
    using _Logger;
    using GarsaNex.Common;

    internal class WMICollectorFactory : IAbstractCollectorFactory
    {
        /// <summary>
        /// The password is stored as received; WMIServicesCollector decrypts it when connecting.
        /// </summary>
        private string serverName;
        private string userName;
        private string password;
        private string domainName;

        /// <summary>
        /// With a backslash in userName, the part before it becomes the domain and the next part
        /// the user, ignoring domainName: "a\b\c" gives domain "a" and user "b". Without one, the
        /// server name serves as domain; only a null userName keeps the domainName argument.
        /// </summary>
        public WMICollectorFactory(string serverName, string userName, string password,string domainName)
        {
            this.serverName = serverName;
            this.password = password;
            if (userName != null)
            {
                if (userName.Contains("\\"))
                {
                    string[] data = userName.Split('\\');
                    this.domainName = data[0];
                    this.userName = data[1];
                }
                else
                {
                    this.userName = userName;
                    this.domainName = serverName;
                }
            }
            else
            {
                this.serverName = serverName;
                this.password = password;
                this.userName = userName;
                this.domainName = domainName;
            }
        }

        public override IAbstractServicesCollector CreateServiceCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateServiceCollector] Creating service collector object");
            // Service, registry, scheduler and OS collectors get the remote credentials; the disk
            // and program collectors are made without them.
            return new WMIServicesCollector(this.serverName, this.userName, this.domainName, this.password);

        }

        public override IAbstractRegistryCollector CreateRegistryCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateRegistryCollector] Creating registry collector object");
            return new WMIRegistryCollector(this.serverName, this.userName, this.domainName, this.password);
        }

        public override IAbstractSchedulerCollector CreateSchedulerCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating scheduler collector object");
            return new WMISchedulerCollector(this.serverName, this.userName, this.domainName, this.password);
        }


        public override IAbstractOSCollector CreateOSCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating scheduler collector object");
            // The OS collector takes the password before the domain, unlike the other collectors
            // given credentials.
            return new WMIOSCollector(this.serverName, this.userName, this.password, this.domainName);
        }

        public override IAbstractDiskCollector CreateDiskCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating disk collector object");
            return new WMIDiskCollector();
        }

        public override IAbstractProgramCollector CreateProgramCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating program collector object");
            return new WMIProgramCollector();
        }
    }
}
