using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A source of data classes that the service collects on its schedule.
    /// </summary>
    public abstract class Provider
    {
        public abstract string Name { get; }

        public abstract Type DataClassType { get; }

        public abstract WindowsEventCodes DefaultErrorCode { get; }

        /// <summary>
        /// The module that the service sets up and runs between collections; none by default.
        /// </summary>
        public virtual IProviderServiceModule ServiceModule => null;

        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        /// <summary>
        /// This provider's own data folder under the common data folder.
        /// </summary>
        public string AdditionalDataFolder => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Provider Data", Name);

        /// <summary>
        /// Where the shared tool of that name writes its data.
        /// </summary>
        public string AdditionalSharedDataFolder(string name)
        {
            return Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Shared Provider Data", name);
        }

        /// <summary>
        /// Where the shared tool of that name is installed, beside the program.
        /// </summary>
        public string SharedProviderDataSourceFolder(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        protected void CollectDataClasses(IEnumerable<DataClass> dataClasses, IDataClassCollector dataClassCollector)
        {
            foreach (var dataClass in dataClasses)
            {
                dataClassCollector.CollectDataClass(dataClass);
            }
        }
    }
}
