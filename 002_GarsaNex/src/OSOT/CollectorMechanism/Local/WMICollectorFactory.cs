using _Logger;
using OSOT.CollectorMechanism;
using System.Security.Principal;
using System.Management;
using GarsaNex.Common;
using GarsaNex.ViewModel;
using System.Windows.Controls;

/// <summary>
/// Namespace for collector classes
/// </summary>
namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Class for creating collector objects for WMI based data
    /// </summary>
    class WMICollectorFactory : IAbstractCollectorFactory
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WMICollectorFactory()
        {
            
        }
        /// <summary>
        /// Creates a service collector object
        /// </summary>
        /// <returns></returns>
        public override IAbstractServicesCollector CreateServiceCollector()
        {
            // Each call returns a new instance; CollectorXMLParser caches the registry, service
            // and scheduler collectors itself.
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateServiceCollector] Creating service collector object");
            return new WMIServicesCollector();
        }
        /// <summary>
        /// Creates a registry collector object
        /// </summary>
        /// <returns></returns>
        public override IAbstractRegistryCollector CreateRegistryCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateRegistryCollector] Creating registry collector object");
            return new WMIRegistryCollector();
        }

        /// <summary>
        /// Creates a scheduler collector object
        /// </summary>
        /// <returns></returns>
        public override IAbstractSchedulerCollector CreateSchedulerCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating scheduler collector object");
            return new WMISchedulerCollector();
        }

        /// <summary>
        /// Creates os collector object
        /// </summary>
        /// <returns></returns>
        public override IAbstractOSCollector CreateOSCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating os collector object");
            return new WMIOSCollector();
        }

        /// <summary>
        /// Creates Disk collector object
        /// </summary>
        /// <returns></returns>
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
