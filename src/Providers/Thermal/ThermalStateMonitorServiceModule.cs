/*
 * Reads a thermal supplementary-data byte buffer through FusionThermalValuesStrategy and unpacks
 * it into a ThermalStateMonitorDataPackage. Each run appends that package's serialized line to one
 * CSV file in an hourly subfolder of the provider's additional data folder. Setup must run first,
 * because it sets _baseDataFolder, which Run and Close both build paths from. After a successful
 * write, Run records a change of device mode in DeviceMode.dat, comparing against the mode this
 * instance last recorded. Failures in each step are caught and written to both the Windows event
 * log and the file logger instead of being thrown.
 */
using System;
using System.Globalization;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Consent;
using IXVEVO.TouchpointAnalyticsClient.Commons.Consent.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.DataClasses;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Thermal
{
    /// <summary>
    /// Thermal State Monitor module
    /// </summary>
    internal class ThermalStateMonitorServiceModule : IProviderServiceModule, IAnalyticsConsentHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalStateMonitorServiceModule));
        private static readonly IEventLog _loggingWrapper = EventLogManager.GetEventLogWrapper(typeof(ThermalStateMonitorServiceModule));
        private const string FILE_EXTENSION = ".csv";
        /// <summary>
        /// Set only in Setup, so it is null until then. A Run or Close before Setup fails inside
        /// Path.Combine, and that failure is caught and logged.
        /// </summary>
        private string _baseDataFolder;

        /// <summary>
        /// Reports the provider type's name, not this module's class name.
        /// </summary>
        public string Name
        {
            get
            {
                return typeof(ThermalStateMonitorProvider).Name;
            }
        }

        /// <summary>
        /// Held only in memory and null until the first successful append to DeviceMode.dat. The
        /// first run of each instance therefore always writes an entry, even if the file already
        /// ends with the same mode.
        /// </summary>
        private byte? LastDeviceMode { get; set; }

        public void Close()
        {
            LOG.Debug("Close called for ThermalStateMonitorServiceModule");
            try
            {
                // The folder name changes every hour, so Close only targets the folder of the hour
                // in which it is called. Folders left from earlier hours are not touched here.
                FileSystemUtils.DirectoryDelete(new DirectoryInfo(Path.Combine(_baseDataFolder, DateTime.Now.ToString("yyyyMMddHH"))), true, true);
            }
            catch (Exception ex)
            {
                var message = "Error while closing Thermal state Monitor component.Error : " + ex.Message;
                _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.TM_MODULE_CLOSE_FAILED);
                LOG.Error(message);
            }
        }

        public void Run()
        {
            LOG.Debug(message: "Run called for ThermalStateMonitorServiceModule");
            try
            {
                // Throwing sends a refused consent to the catch below, where it is logged as a run
                // failure. Nothing is fetched or written.
                if (!AnalyticsShouldHelper.ShouldCollect(this, LOG))
                {
                    throw new InvalidOperationException("Consent does not allow collection : '[ThermalStateMonitorServiceModule]'");
                }

                var data = FetchThermalStateMonitorDataPackage();
                if (data == null)
                {
                    var message = "Error while running Thermal state Monitor component. No data returned in package";
                    _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.TM_MODULE_RUN_FAILED);
                    LOG.Error(message);
                    return;
                }
                // This uses the same hourly naming as Close, so every run within one hour lands in
                // the same folder and appends to the same file.
                string tempDataFolder = Path.Combine(_baseDataFolder, DateTime.Now.ToString("yyyyMMddHH"));
                DirectoryInfo dirInfo = new DirectoryInfo(tempDataFolder);
                var nextLine = data.Serialize();
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                    var tfName = Guid.NewGuid() + FILE_EXTENSION;
                    // The file gets a GUID name. Later runs in the same hour find it by its .csv
                    // extension rather than by name.
                    File.WriteAllText(Path.Combine(dirInfo.FullName, tfName), nextLine);
                }
                else
                {
                    var files = Directory.GetFiles(tempDataFolder, "*.csv");
                    // Extra CSV files only raise a warning. Data still goes to the first path that
                    // GetFiles returns.
                    if (files.Length > 1)
                    {
                        LOG.Warn("Unexpected number of temporary files found for ThermalStateMonitorServiceModule.");
                    }
                    // A folder that exists but holds no CSV is treated like a new folder, and a
                    // fresh GUID-named file is started.
                    if (files.Length == 0)
                    {
                        LOG.Warn(message: "Found an empty directory for ThermalStateMonitorServiceModule");
                        var tfName = Guid.NewGuid() + FILE_EXTENSION;
                        File.WriteAllText(Path.Combine(dirInfo.FullName, tfName), nextLine);
                    }
                    else
                    {
                        File.AppendAllText(files[0], nextLine);
                    }
                }

                // Runs only after the line was written. If the write throws, the device-mode check
                // is skipped for this run.
                HandleDeviceModeChangeEventIfRequired(data);
            }
            catch (Exception ex)
            {
                var message = "Error while running Thermal state Monitor component.Error : " + ex.Message;
                _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.TM_MODULE_RUN_FAILED);
                LOG.Error(message);
            }
        }

        public void Setup(Provider mainProvider)
        {
            LOG.Debug("Setup called for ThermalStateMonitorServiceModule");
            try
            {
                _baseDataFolder = mainProvider.AdditionalDataFolder;
                DirectoryInfo dataDir = new DirectoryInfo(_baseDataFolder);
                if (!dataDir.Exists)
                {
                    dataDir.Create();
                }
            }
            catch (Exception ex)
            {
                var message = "Error while initializing Thermal state Monitor component.Error : " + ex.Message;
                _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.TM_MODULE_INIT_FAILED);
                LOG.Error(message);
            }
        }

        private void HandleDeviceModeChangeEventIfRequired(ThermalStateMonitorDataPackage package)
        {
            LOG.Debug(message: "Checking if Device mode change occurred.");
            try
            {
                // Returns early only when a mode was recorded before and it equals the package's
                // mode. A null LastDeviceMode always proceeds.
                if (LastDeviceMode.HasValue && LastDeviceMode.Value == package.DeviceMode)
                {
                    return;
                }

                string deviceModeEventFile = Path.Combine(_baseDataFolder, "DeviceMode.dat");
                if (!File.Exists(deviceModeEventFile))
                {
                    LOG.Debug($"{ deviceModeEventFile } file does not exist. Creating file.");
                    // File.Create returns an open stream. Disposing it releases the handle before
                    // AppendAllText opens the same file.
                    File.Create(deviceModeEventFile).Dispose();
                }

                LOG.Debug($"Updating file { deviceModeEventFile } to include latest device mode entry.");
                // Each entry is a 14-digit local timestamp, a space and the mode as an invariant
                // decimal. For example, mode 3 gives "<timestamp> 3".
                var dataToAppend = $"{ package.DateTime.ToString("yyyyMMddHHmmss") } { package.DeviceMode.ToString(CultureInfo.InvariantCulture) }";
                File.AppendAllText(deviceModeEventFile, dataToAppend + Environment.NewLine);

                // Updated only after the append succeeds, so a failed write is attempted again on
                // the next run.
                LastDeviceMode = package.DeviceMode;
            }
            catch (Exception ex)
            {
                var message = "Error while checking for Device mode change event in Thermal state Monitor." + "Error : " + ex.Message;
                _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.TM_MODULE_RUN_FAILED);
                LOG.Error(message);
            }
        }

        private ThermalStateMonitorDataPackage FetchThermalStateMonitorDataPackage()
        {
            LOG.Debug(message: "Fetching thermal values for supplementary data");
            // A null or empty buffer skips parsing, is logged, and ends in the null return that
            // Run reports as "No data returned".
            var bytes = new FusionThermalValuesStrategy().FetchThermalSupplementaryDataValues();
            if (bytes != null && bytes.Length > 0)
            {
                try
                {
                    var package = new ThermalStateMonitorDataPackage();
                    // Fields are read at fixed offsets up to index 51, so the buffer needs at
                    // least 52 bytes. A shorter non-empty buffer throws inside this try, and the
                    // method returns null. Bytes 8–15, 27–31 and 36–47 are not read. Multi-byte
                    // values use BitConverter's machine byte order, which is little-endian on x86.
                    // For example, bytes 0x10 and 0x27 at offsets 17–18 give a
                    // Fan1CurrentTachSpeed of 10000.
                    LOG.Info("Command code for supplementary thermal data found. Collecting thermal data.");
                    package.CPUTemp = bytes[0];
                    package.dGPUTemp = bytes[1];
                    package.ExtSensorTemp = bytes[2];
                    package.LocSensorTemp = bytes[3];
                    package.BatteryTemp = bytes[4];
                    package.ChargingSensorTemp = bytes[5];
                    package.SKN1SensorTemp = bytes[6];
                    package.SKN2SensorTemp = bytes[7];
                    package.FanCount = bytes[16];
                    package.Fan1CurrentTachSpeed = BitConverter.ToInt16(bytes, 17);
                    package.Fan1TargetTachSpeed = BitConverter.ToInt16(bytes, 19);
                    package.Fan1SpeedStep = bytes[21];
                    package.Fan2CurrentTachSpeed = BitConverter.ToInt16(bytes, 22);
                    package.Fan2TargetTachSpeed = BitConverter.ToInt16(bytes, 24);
                    package.Fan2SpeedStep = bytes[26];
                    package.CPUPackagePower = BitConverter.ToInt32(bytes, 32);
                    package.DeviceMode = bytes[48];
                    package.SystemErrorState = bytes[49];
                    package.ThermalReadError = bytes[50];
                    package.CriticalShutdownStatus = bytes[51];
                    package.DateTime = DateTime.Now;
                    LOG.Info("Thermal data collection for supplementary thermal data complete.");
                    return package;
                }
                catch (Exception ex)
                {
                    var message = "Failed to collect data for thermal supplementary values. Error - " + ex.Message;
                    _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.TM_MODULE_DATA_COLLECT_FAILED);
                    LOG.Error(message);
                }
            }
            else
            {
                var message = "Returned results for ThermalStateMonitor empty. Wmi command not supported or error when fetching the data.";
                _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.TM_MODULE_DATA_COLLECT_FAILED);
                LOG.Error(message);
            }
            // Reached after either logged failure path, so callers must treat null as "nothing
            // collected".
            return null;
        }
    }
}
