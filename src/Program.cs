using System;
using System.Collections.Generic;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;

namespace IXVEVO.TouchpointAnalyticsClient
{
    /// <summary>
    /// The service start: samples the thermal state and the thermal monitor every
    /// sampleIntervalSeconds and, after the first sample and then every collectIntervalSeconds,
    /// writes what the providers collected and the monitor's statistics. Ctrl+C ends it.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            Run(stop);
        }

        /// <summary>
        /// Samples and collects until stop is set, then closes the modules.
        /// </summary>
        internal static void Run(WaitHandle stop)
        {
            var sampleInterval = TimeSpan.FromSeconds(TaConfigurationFile.Instance.ReadObject<int>("sampleIntervalSeconds"));
            var collectInterval = TimeSpan.FromSeconds(TaConfigurationFile.Instance.ReadObject<int>("collectIntervalSeconds"));
            var stateMonitorProvider = new ThermalStateMonitorProvider();
            var thermalProvider = new ThermalProvider();
            var thermalMonitor = new ThermalMonitor();
            var collector = new ConsoleDataClassCollector();
            var readings = new List<ThermalMonitorDataClass>();

            stateMonitorProvider.ServiceModule.Setup(stateMonitorProvider);
            thermalMonitor.Setup();
            var nextCollection = DateTime.MinValue;
            do
            {
                stateMonitorProvider.ServiceModule.Run();
                readings.AddRange(thermalMonitor.Run() ?? new List<ThermalMonitorDataClass>());
                if (DateTime.Now >= nextCollection)
                {
                    stateMonitorProvider.CollectNewDataClasses(new ProviderStateFile(), collector);
                    thermalProvider.CollectNewDataClasses(new ProviderStateFile(), collector);
                    foreach (var statistics in StatisticAggregator.Aggregate(readings))
                    {
                        collector.Write(typeof(ThermalMonitorDataClass), statistics);
                    }
                    readings.Clear();
                    FileVersioning.Instance.DeleteScheduledDirectories();
                    nextCollection = DateTime.Now + collectInterval;
                }
            }
            while (!stop.WaitOne(sampleInterval));

            stateMonitorProvider.ServiceModule.Close();
            thermalMonitor.Close();
        }
    }
}
