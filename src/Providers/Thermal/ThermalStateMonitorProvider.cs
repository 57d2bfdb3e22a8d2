/*
 * Turns hourly sample folders under AdditionalDataFolder into aggregated
 * ThermalStateMonitorDataClass records. Each folder name must parse as an hour stamp. Folders with
 * a bad name or no CSV are scheduled for deletion, and the folder for the hour still in progress
 * is left for a later run. Otherwise the first CSV's lines become data packages,
 * ThermalAggregationHelper aggregates them, and the folder is scheduled for deletion through
 * FileVersioning. Records aggregated before an exception are still handed to the collector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Thermal
{
    public class ThermalStateMonitorProvider : Provider
    {
        /// <summary>
        /// Hour folders are named in this format and parsed as local time at the start of that
        /// hour.
        /// </summary>
        public const string DATETIME_FORMAT = "yyyyMMddHH";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalStateMonitorProvider));
        private static readonly IEventLog _loggingWrapper = EventLogManager.GetEventLogWrapper(typeof(ThermalStateMonitorProvider));
        /// <summary>
        /// Lazy, so the service module is built only when ServiceModule is first read.
        /// </summary>
        private Lazy<ThermalStateMonitorServiceModule> _serviceModule = new Lazy<ThermalStateMonitorServiceModule>();

        public override string Name => "ThermalStateMonitor";

        public override Type DataClassType => typeof(ThermalStateMonitorDataClass);

        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.THERMAL_STATE_MONITOR_UNEXPECTED_ISSUE;

        public override IProviderServiceModule ServiceModule => _serviceModule.Value;

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassColector)
        {
            LOG.Debug("CollectNewDataClasses invoked for ThermalStateMonitorProvider");
            bool skip;

            var result = new List<ThermalStateMonitorDataClass>();
            try
            {
                var hourlyFolders = Directory.EnumerateDirectories(AdditionalDataFolder);
                if (hourlyFolders != null && hourlyFolders.Count() > 0)
                {
                    foreach (var dir in hourlyFolders)
                    {
                        LOG.Debug("Collecting thermal state monitor data classes from hour dir - " + dir);
                        var dirInfo = new DirectoryInfo(dir);
                        var dirName = dirInfo.Name;

                        // A name that doesn't match DATETIME_FORMAT exactly can never be
                        // processed, so the folder is scheduled for deletion instead of being
                        // checked again on every run.
                        if (!DateTime.TryParseExact(dirName, DATETIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dirCreateDate))
                        {
                            var invalidDirectory = "Invalid directory " + dir + ". Will delete it";
                            _loggingWrapper.LogWindowsEventWarning(invalidDirectory, WindowsEventCodes.THERMAL_INVALID_DIRECTORY_ERROR);
                            LOG.WarnFormat(invalidDirectory);
                            FileVersioning.Instance.ScheduleDirectoryForDeletion(dirInfo);
                            continue;
                        }
                        // skip directories of the last hour as that hour may still be collecting data samples
                        if ((DateTime.Now - dirCreateDate) <= TimeSpan.FromHours(1))
                        {
                            LOG.Debug("Not processing current hour: " + dirName);
                            continue;
                        }

                        var dataPackageSampleFile = Directory.GetFiles(dir, "*.csv");

                        if (dataPackageSampleFile.Length == 0)
                        {
                            string noFilefound = "No sample file found for " + dir + ". Folder will be deleted.";
                            _loggingWrapper.LogWindowsEventWarning(noFilefound, WindowsEventCodes.THERMAL_NO_SAMPLE_FILE_FOUND_ERROR);
                            LOG.WarnFormat(noFilefound);

                            FileVersioning.Instance.ScheduleDirectoryForDeletion(dirInfo);
                            continue;
                        }

                        // Only the first path that GetFiles returns is read. Any other CSV file in
                        // the folder is not read before the folder is scheduled for deletion.
                        string path = dataPackageSampleFile[0];
                        string[] localLogInformation;
                        try
                        {
                            localLogInformation = File.ReadAllLines(path);
                        }
                        catch (Exception ex)
                        {
                            string fileReadRetryAndLog = "File Read Exception for " + dir + " ,Retry two times, otherwise delete it." + "Error : " + ex.Message;
                            LOG.WarnFormat(fileReadRetryAndLog);
                            _loggingWrapper.LogWindowsEventError(fileReadRetryAndLog, WindowsEventCodes.THERMAL_PROVIDER_LOG_FILE_READ_ERROR);
                            if ((DateTime.Now - dirCreateDate) > TimeSpan.FromDays(2))
                            {
                                FileVersioning.Instance.ScheduleDirectoryForDeletion(dirInfo);
                            }
                            continue;
                        }

                        var dataPackages = new List<ThermalStateMonitorDataPackage>();
                        foreach (var sampleData in localLogInformation)
                        {
                            // Each line becomes one package, and skip decides whether it is kept.
                            var dataPackage = new ThermalStateMonitorDataPackage(sampleData, out skip);
                            if (!skip)
                            {
                                dataPackages.Add(dataPackage);
                            }
                            else
                            {
                                LOG.Debug("Skip data package found true. Dir - " + dirInfo.FullName);
                            }
                        }

                        // A null result adds nothing, but the folder is still scheduled for
                        // deletion below, so its samples are not read again.
                        var thermalStateMonitorDataClasses = ThermalAggregationHelper.AggregateDataPackages(dataPackages);

                        if (thermalStateMonitorDataClasses != null)
                        {
                            result.AddRange(thermalStateMonitorDataClasses);
                        }

                        FileVersioning.Instance.ScheduleDirectoryForDeletion(dirInfo);
                    }
                }
                else
                {
                    // Finding no hour folders only produces an event-log warning; an empty result
                    // still goes to the collector.
                    _loggingWrapper.LogWindowsEventWarning("No Directories found at path '" + AdditionalDataFolder + "'", WindowsEventCodes.THERMAL_NO_DIRECTORY_FOUND_ERROR);
                }
            }
            catch (Exception ex)
            {
                // An exception here, such as EnumerateDirectories on a missing folder, stops the
                // remaining folders. Records already in result are still collected below.
                var error = "Error while running Thermal state Monitor component." + "Error : " + ex.Message;
                _loggingWrapper.LogWindowsEventError(error, WindowsEventCodes.THERMAL_STATE_MONITOR_COLLECTION_ERROR);
                LOG.Error(error);
            }

            LOG.Debug(string.Format("Total data classes collected for [ThermalStateMonitorProvider] - {0}", result.Count()));
            CollectDataClasses(result, dataClassColector);
        }
    }
}
