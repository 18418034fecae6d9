#region USING NAMESPACES

using System.Collections.Generic;

#endregion

namespace OSOT.CollectorMechanism
{
    /// <summary>
    /// Creates the collectors of one kind of source (this machine, or a remote one).
    /// </summary>
    abstract class IAbstractCollectorFactory
    {
        public abstract IAbstractRegistryCollector CreateRegistryCollector();
        public abstract IAbstractServicesCollector CreateServiceCollector();
        public abstract IAbstractSchedulerCollector CreateSchedulerCollector();
        public abstract IAbstractDiskCollector CreateDiskCollector();
        public abstract IAbstractProgramCollector CreateProgramCollector();
        public abstract IAbstractOSCollector CreateOSCollector();
    }

    /// <summary>
    /// Reads a registry value (a null value name checks that the key exists) and loads or unloads
    /// hive files. The outcome text comes back in strResult.
    /// </summary>
    abstract class IAbstractRegistryCollector
    {
        public abstract bool Collect(string strKeyPath, string valueName, string valType, ref string strResult);
        public abstract bool LoadRegistryKey(string subKeyPath, string fileName, out int errorCode, out string strResult);
        public abstract bool UnLoadRegistryKey(string subKeyPath, out int errorCode, out string strResult);
    }

    abstract class IAbstractServicesCollector
    {
        public abstract bool Collect(string strServiceName, string strAttributeToBeCollected, ref string strResult);
    }

    abstract class IAbstractSchedulerCollector
    {
        public abstract bool Collect(string taskPath, string strAttributeToBeCollected, ref string strResult);
    }

    abstract class IAbstractDiskCollector
    {
        public abstract int GetDiskCount();
        public abstract List<double> GetDiskSpace(ref string Result);
    }

    abstract class IAbstractProgramCollector
    {
        public abstract bool Collect(string programName, ref string Result);
    }

    abstract class IAbstractOSCollector
    {
        public abstract bool Collect(string attributeToCollect, ref string Result);
    }
}
