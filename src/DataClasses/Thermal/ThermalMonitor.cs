/*
 * Collects one round of thermal readings as ThermalMonitorDataClass records. CPU, battery, system
 * and fan values come from BIOS diagnostic byte replies, GPU temperatures from a shared sensor and
 * disk temperatures from SMART data. Setup opens the sensor, Run gathers every category in a fixed
 * order, and Close releases the sensor. For the byte-based categories, the configured call
 * sequence decides whether Fusion or CASL is tried first, and the first non-null reply wins. Each
 * category fails on its own and contributes an empty list, so one missing source does not drop the
 * others.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.Thermal;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    public class ThermalMonitor : Provider, IServiceMonitorModule<List<ThermalMonitorDataClass>>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalMonitor));
        private static readonly IEventLog _loggingWrapper = EventLogManager.GetEventLogWrapper(typeof(ThermalMonitor));
        /// <summary>
        /// Static, so all instances share one sensor: Setup on any instance replaces it, and Close
        /// on any instance closes it.
        /// </summary>
        private static ThermalMonitorSensor thermalSensor = null;
        /// <summary>
        /// Starts true and is only ever cleared, by Run when the disk-check executable fails its
        /// signature check. From then on this instance skips disk readings.
        /// </summary>
        private bool _canCollectHD = true;

        public override string Name => "ThermalMonitor";
        public override Type DataClassType => typeof(ThermalMonitorDataClass);
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.ETA_THERMAL_MONITOR;

        /// <summary>
        /// This sequence fixes the record order: CPU, GPU, battery, optional disks, system, then
        /// fans.
        /// </summary>
        private List<ThermalMonitorDataClass> FetchNewValues()
        {
            var results = new List<ThermalMonitorDataClass>();
            results.AddRange(FetchCpuValues());
            results.AddRange(FetchGpuValues());
            results.AddRange(FetchBatteryValues());

            if (_canCollectHD)
                results.AddRange(FetchHardDiskValues());

            results.AddRange(FetchSystemValues());
            results.AddRange(FetchFanValues());

            return results;
        }

        private List<ThermalMonitorDataClass> FetchGpuValues()
        {
            LOG.Debug("Fetching GPU values [ThermalMonitor]");
            var thermalValues = new List<ThermalMonitorDataClass>();
            var sensorValues = ThermalCommon.FetchThermalGpuHardwareValues(thermalSensor);
            // A null list from a failed fetch gives an empty loop, so this method never returns
            // null.
            foreach (var sensor in sensorValues ?? Enumerable.Empty<Interfaces.Thermal.ISensor>())
            {
                var thermalValue = new ThermalMonitorDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = ThermalCommon.THERMAL_TYPE_SENSOR,
                    ThermalName = string.Format("{0}-{1}", ThermalCommon.THERMAL_NAME_GPU, sensor.Name),
                    ThermalValue = Convert.ToInt64(sensor.TempValue),
                    DataSource = ThermalCommon.HP_GRAPHICS_ANALYTICS_LIB
                };
                thermalValues.Add(thermalValue);
            }
            return thermalValues;
        }

        private List<ThermalMonitorDataClass> FetchHardDiskValues()
        {
            LOG.Debug("Fetching HD values [ThermalMonitor]");
            var thermalValues = new List<ThermalMonitorDataClass>();
            // SMART attribute 194 is the drive temperature attribute, and only attributes with
            // this ID are kept.
            const int HardDriveTemperatureAttribute = 194;
            String sharedDataFolder = AdditionalSharedDataFolder("DiskCheck");
            String sharedExecutableFolder = SharedProviderDataSourceFolder("DiskCheck");

            var sensorValues = ThermalCommon.FetchHardDiskValues(sharedDataFolder, sharedExecutableFolder, HardDriveTemperatureAttribute);
            // Pre-increment numbers the disks from 1 in the set's enumeration order, as
            // HardDisk-1, HardDisk-2 and so on. HashSet order is not guaranteed, so a number need
            // not stay tied to one physical disk.
            var hardDiskId = 0;
            foreach (var sensor in sensorValues ?? Enumerable.Empty<SmartDiskAttributes>())
            {
                var thermalValue = new ThermalMonitorDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = ThermalCommon.THERMAL_TYPE_SENSOR,
                    ThermalName = $"{ThermalCommon.THERMAL_NAME_HARD_DISK}-{++hardDiskId}",
                    ThermalValue = sensor.AttributeRawHi,
                    DataSource = ThermalCommon.THERMAL_HARD_DISK_SOURCE
                };
                thermalValues.Add(thermalValue);
            }
            return thermalValues;
        }

        private List<ThermalMonitorDataClass> FetchCpuValues()
        {
            LOG.Debug("Fetching CPU values");
            return FetchValuesFromStrategy(ThermalCommon.CPU_COMMAND_CODE, ThermalCommon.THERMAL_TYPE_SENSOR, ThermalCommon.THERMAL_NAME_CPU, ThermalCommon.WMI_THERMAL_DIAGS);
        }

        private List<ThermalMonitorDataClass> FetchBatteryValues()
        {
            LOG.Debug("Fetching battery values [ThermalMonitor]");
            return FetchValuesFromStrategy(ThermalCommon.BATTERY_COMMAND_CODE, ThermalCommon.THERMAL_TYPE_SENSOR, ThermalCommon.THERMAL_NAME_BATTERY, ThermalCommon.WMI_BATTERY_INFO_SOURCE);
        }

        private List<ThermalMonitorDataClass> FetchSystemValues()
        {
            LOG.Debug("Fetching system values [ThermalMonitor]");
            return FetchValuesFromStrategy(ThermalCommon.SYSTEM_COMMAND_CODE, ThermalCommon.THERMAL_TYPE_SENSOR, ThermalCommon.THERMAL_NAME_SYSTEM, ThermalCommon.WMI_THERMAL_DIAGS);
        }

        private List<ThermalMonitorDataClass> FetchFanValues()
        {
            LOG.Debug("Fetching fan values [ThermalMonitor]");
            return FetchValuesFromStrategy(ThermalCommon.FAN_COMMAND_CODE, ThermalCommon.THERMAL_TYPE_FAN, ThermalCommon.THERMAL_NAME_FAN, ThermalCommon.WMI_THERMAL_DIAGS);
        }

        private byte[] GetThermalDiagnosticMonitorDataFusion(byte CommandCode)
        {
            return new FusionThermalValuesStrategy().FetchThermalValues(CommandCode);
        }

        private byte[] GetThermalDiagnosticMonitorDataCASL(byte CommandCode)
        {
            return new CASLThermalValuesStrategy().FetchThermalValues(CommandCode);
        }

        /// <summary>
        /// Virtual, so a subclass can replace the data source. Reads the providers.Thermal setting
        /// on every call and falls back to "1,2" when it is absent. Each token is tried in order:
        /// "1" asks Fusion, "2" asks CASL, and any other token does nothing. Tokens are not
        /// trimmed, so with "1, 2" the entry " 2" matches nothing.
        /// </summary>
        protected virtual List<ThermalMonitorDataClass> FetchValuesFromStrategy(byte commandCode, string thermalType, string thermalName, string source)
        {
            var thermalValues = new List<ThermalMonitorDataClass>();
            byte[] result = null;

            try
            {
                // If the setting yields an object whose sequence is null, Split throws here and
                // the catch logs it, leaving no readings.
                foreach (var sequence in (TaConfigurationFile.Instance.ReadObject<ConfigSwitch>("providers.Thermal") ?? new ConfigSwitch()).MonitorCallSequence.Split(','))
                {
                    switch (sequence)
                    {
                        case "1":
                            result = GetThermalDiagnosticMonitorDataFusion(commandCode);
                            // A failed attempt only logs and leaves result null, so the loop moves
                            // on to the next source.
                            if (result == null)
                            {
                                String Msg = " Failed to collect " + thermalName + "status information from Fusion Service";
                                LOG.Warn(Msg);
                                _loggingWrapper.LogWindowsEventInformation(Msg, WindowsEventCodes.GET_THERMAL_DIAGNOSTIC_FUSION_UNSUCCESSFUL);
                            }

                            break;
                        case "2":
                            result = GetThermalDiagnosticMonitorDataCASL(commandCode);
                            if (result == null)
                            {
                                String Msg = " Failed to collect" + thermalName + "status information from CASL Service";
                                LOG.Warn(Msg);
                                EventLogUtils.WriteEntryInEvents(Msg, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.GET_THERMAL_DIAGNOSTIC, this.Name, System.Diagnostics.EventLogEntryType.Error);
                            }

                            break;
                    }

                    // Once one source succeeds the later ones are never called; with "1,2", CASL
                    // runs only when Fusion returns null.
                    if (result != null)
                        break;
                }
            }
            catch (Exception bizException)
            {
                String Msg = " Failed to collect" + thermalName + "status information, Exception: " + bizException.Message + " " + bizException.InnerException?.Message;
                LOG.Warn(Msg);
                EventLogUtils.WriteEntryInEvents(Msg, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.GET_THERMAL_DIAGNOSTIC_FUSION_UNSUCCESSFUL, this.Name, System.Diagnostics.EventLogEntryType.Error);
            }            

            // In the reply, byte 0 holds the reading count n and bytes 1 to n hold the values. For
            // example, [3, 45, 50, 48] for CPU gives CPU-1=45, CPU-2=50 and CPU-3=48, while an
            // empty array or a count of 0 gives no records. This loop sits outside the try, so n
            // must not exceed the number of bytes that follow.
            if (result != null && result.Length > 0)
            {
                var numberOfReadings = result[0];
                for (var i = 1; i <= numberOfReadings; i++)
                {
                    thermalValues.Add(new ThermalMonitorDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = thermalType,
                        ThermalName = $"{thermalName}-{i}",
                        ThermalValue = result[i],
                        DataSource = source
                    });
                }
            }

            return thermalValues;
        }

        /// <summary>
        /// Must run before Run to get GPU readings. Without a sensor, the GPU fetch throws inside
        /// ThermalCommon, is logged, and yields no GPU records.
        /// </summary>
        public void Setup()
        {
            thermalSensor = new ThermalMonitorSensor();
            thermalSensor.Open();
        }

        /// <summary>
        /// Repeats the signature check on every call before gathering. Returns null rather than a
        /// partial list if anything throws outside the per-category catches.
        /// </summary>
        public List<ThermalMonitorDataClass> Run()
        {
            List<ThermalMonitorDataClass> results = null;
            try
            {
                var diskCheckPath = SharedProviderDataSourceFolder("DiskCheck");
                if (!ThermalCommon.DiskCheckExecutableIsSigned(diskCheckPath))
                {
                    var message = $"SmartDrive executable didn't pass digital signature validation - won't collect hard drive information. [{Path.Combine(diskCheckPath, "ETD_GetSMART.exe")}]";
                    LOG.Warn(message);
                    _canCollectHD = false;
                }
                results = FetchNewValues();
            }
            catch (Exception ex)
            {
                LOG.Warn("Error while running Thermal Monitor", ex);
            }
            return results;
        }

        public void Close()
        {
            // Guards against Close without a prior Setup. The static field is not cleared
            // afterward, so a later Run still uses the closed sensor.
            if (thermalSensor != null)
            {
                thermalSensor.Close();
            }
        }

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassColector)
        {
        }

        private void GetThermalInfo(int index, ref long lThermalvalue)
        {
            try
            {
                byte[] thermalDiagnosticResult = ThermalCommon.ExecuteCaslThermalDiagnosticCommand(ThermalCommon.CPU_COMMAND_CODE);

                if (thermalDiagnosticResult != null)
                    lThermalvalue = thermalDiagnosticResult[index];
                else
                    LOG.Info(string.Format("GetThermalInfo:ExecuteCaslThermalDiagnosticCommand Failed,unable to fetched the CPUthermalvalue from WMI CASL."));
            }
            catch (Exception e)
            {
                LOG.Info("Found Exception in " + nameof(ThermalMonitor) + "::GetThermalInfo() with Message:" + e.Message);
            }
        }

    }
}
