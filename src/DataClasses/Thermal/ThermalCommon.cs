/*
 * Gathers the raw thermal readings that ThermalMonitor turns into records. These are byte replies
 * to BIOS diagnostic commands sent through either the CASL service or the Fusion WMI helper, GPU
 * sensor lists from a ThermalMonitorSensor, and SMART disk attributes from a disk-check
 * executable. Each fetch catches its own exceptions, logs them and returns null, so callers must
 * treat null as no data. The class holds no state beyond its logger, and its constants supply the
 * command codes, type names and source labels stamped on each record.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Thermal;
using Hp.Bridge.Client.SDKs.WMISDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    class ThermalCommon
    {
        private const string THERMAL_DIAGNOSTICS_CASL_COMMAND = "Diags.ThermalDiagnostics";
        /// <summary>
        /// Re-evaluated on every access, so a change in CaslUtils.CaslPresent takes effect on the
        /// next CASL call.
        /// </summary>
        internal static bool CheckCaslPresence => CaslUtils.CaslPresent;
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalCommon));
        /// <summary>
        /// Command codes go in the first request byte; ThermalMonitor reads the reply's first byte
        /// as the reading count.
        /// </summary>
        public const byte CPU_COMMAND_CODE = 0x00;
        public const byte FAN_COMMAND_CODE = 0x03;
        public const byte BATTERY_COMMAND_CODE = 0x04;
        public const byte SYSTEM_COMMAND_CODE = 0x02;
        public const byte SUPPLEMENTARY_DATA_COMMAND_CODE = 0x5E;

        public const string OPEN_HARDWARE_LIB = "OpenHardwareLib";
        public const string WMI_THERMAL_DIAGS = "WMIThermalDiags";
        public const string WMI_BATTERY_INFO_SOURCE = "WMIBatteryInfo";
        public const string THERMAL_TYPE_FAN = "Fan";
        public const string THERMAL_TYPE_SENSOR = "Sensor";
        public const string THERMAL_TYPE_DEVICEMODE = "DeviceMode";
        public const string THERMAL_NAME_BATTERY = "Battery";
        public const string THERMAL_NAME_SYSTEM = "System";
        public const string THERMAL_NAME_FAN = "Fan";
        public const string THERMAL_NAME_CPU = "CPU";
        public const string THERMAL_NAME_GPU = "GPU";
        public const string THERMAL_NAME_DEVICEMODECHANGED = "DeviceMode";
        public const string THERMAL_NAME_HARD_DISK = "HardDisk";
        public const string THERMAL_HARD_DISK_SOURCE = "GetSMART";
        public const string HP_GRAPHICS_ANALYTICS_LIB = "HPGraphicsLibrary";

        public const string THERMAL_DEVICEMODE_DATETIMEFORMAT = "yyyyMMddHHmmss";

        private static HashSet<SmartDiskAttributes> GetSmartDiskAttributes(String sharedDataFolder, String sharedExecutableFolder)
        {
            LOG.Debug("Reading disk values from smart disk executable...");
            return DiskCheckUtils.GetData(sharedDataFolder, sharedExecutableFolder);
        }

        /// <summary>
        /// ThermalMonitor passes the disk-check folder path here before any disk read and skips
        /// disks when this returns false.
        /// </summary>
        internal static bool DiskCheckExecutableIsSigned(string filePath)
        {
            LOG.Debug("Validating if the disk check executable is signed...");
            return DiskCheckUtils.ExecutableIsSigned(filePath);
        }

        /// <summary>
        /// Any exception from the sensor, including a null sensor, is logged at Info level and
        /// becomes null, which FetchGpuValues treats as empty.
        /// </summary>
        internal static List<ISensor> FetchThermalGpuHardwareValues(ThermalMonitorSensor thermalSensor)
        {
            try
            {
                return thermalSensor.FetchGPUThermalTempData();
            }
            catch (Exception e)
            {
                LOG.Info(String.Format("Error while fetching ThermalGpu values from HPGraphicsAnalytics Lib.Exception {0}", e));
            }

            return null;
        }

        /// <summary>
        /// Reads all SMART attributes and keeps those whose AttributeID equals the requested one.
        /// Returns null when the executable yields null or anything throws, and an empty set when
        /// nothing matches.
        /// </summary>
        internal static HashSet<SmartDiskAttributes> FetchHardDiskValues(String sharedDataFolder, String sharedExecutableFolder, int AttributeID)
        {
            try
            {
                var diskData = GetSmartDiskAttributes(sharedDataFolder, sharedExecutableFolder);
                if (diskData != null)
                    return new HashSet<SmartDiskAttributes>(diskData.Where(smartAttribute => smartAttribute.AttributeID.Equals(AttributeID)));
            }
            catch (Exception e)
            {
                LOG.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Sends a four-byte request through CASL: the command code followed by three zero bytes.
        /// Returns null without any call when CASL is absent, and null after a Windows event
        /// warning and an error log when the command throws.
        /// </summary>
        internal static byte[] ExecuteCaslThermalDiagnosticCommand(byte commandCode)
        {
            byte[] thermalDiagnosticResult = null;
            if (CheckCaslPresence)
            {
                byte[] inputData = new byte[4];
                inputData[0] = commandCode;
                // A new byte array is already zero-filled; the loop only spells out the padding.
                for (int i = 1; i <= 3; i++)
                    inputData[i] = 0;

                try
                {
                    thermalDiagnosticResult = CaslUtils.ExecuteCaslCommand<byte[]>(THERMAL_DIAGNOSTICS_CASL_COMMAND, inputData);
                }
                catch (Exception e)
                {
                    string message = $"Error executing ThermalDiagnostics command: {e.Message}";
                    EventLogUtils.WriteEntryInEvents(message, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.GET_THERMAL_DIAGNOSTIC);
                    LOG.Error(message);
                    thermalDiagnosticResult = null;
                }
            }

            return thermalDiagnosticResult;
        }

        /// <summary>
        /// Sends a four-byte request through the Fusion BIOS WMI helper and decodes the Base64
        /// reply. On failure it only logs a warning, whereas the CASL path also writes a Windows
        /// event.
        /// </summary>
        internal static byte[] ExecuteFusionThermalDiagnosticCommand(byte commandCode)
        {
            byte[] inputData = new byte[4];
            byte[] thermalDiagnosticResult = null;
            inputData[0] = commandCode;

            // Clears bytes 1 and 2, while byte 3 stays zero from allocation, so the request still
            // ends in three zero bytes.
            for (int i = 1; i < 3; i++)
                inputData[i] = 0;
            try
            {
                // Waiting on a thread-pool task keeps this method synchronous. A failure then
                // arrives as an AggregateException, which is why the log line appends the inner
                // exception's message.
                Task<Newtonsoft.Json.Linq.JObject> commandTask = Task.Run(async () =>
                {
                    return await WMIHelper.ExecuteBiosWmiCommandAsync(1, 0x28, 4, inputData, 128);
                });
                commandTask.Wait();
                // Only a returnCode of 0 counts as success, and any other code leaves the result
                // null. A missing key makes the indexer return null, so the next call throws and
                // the catch also yields null.
                if (commandTask.Result["returnCode"].ToObject<int>() == 0)
                    thermalDiagnosticResult = Convert.FromBase64String(commandTask.Result["returnData"].ToObject<string>());
            }
            catch (Exception bizException)
            {
                string Msg = " ExecuteFusionThermalDiagnosticCommand() Failed to collect Post Code Error information from Fusion Service, Exception: " + bizException.Message + bizException.InnerException?.Message;
                LOG.Warn(Msg);
                thermalDiagnosticResult = null;
            }

            return thermalDiagnosticResult;
        }


        /// <summary>
        /// Uses the same pattern with an empty payload, a size of 0 and 0x5E, the
        /// supplementary-data code, as the command.
        /// </summary>
        internal static byte[] ExecuteFusionThermalDiagnosticCommandForSupplementaryData()
        {
            byte[] inputData = new byte[0];
            byte[] thermalDiagnosticResult = null;
            try
            {
                Task<Newtonsoft.Json.Linq.JObject> commandTask = Task.Run(async () =>
                {
                    return await WMIHelper.ExecuteBiosWmiCommandAsync(1, 0x5E, 0, inputData, 128);
                });

                commandTask.Wait();
                if (commandTask.Result["returnCode"].ToObject<int>() == 0)
                    thermalDiagnosticResult = Convert.FromBase64String(commandTask.Result["returnData"].ToObject<string>());
            }
            catch (Exception bizException)
            {
                string Msg = " ExecuteFusionThermalDiagnosticCommandForSupplementaryData() Failed to collect Post Code Error information from Fusion Service, Exception: " + bizException.Message + bizException.InnerException?.Message;
                LOG.Warn(Msg);
                thermalDiagnosticResult = null;
            }

            return thermalDiagnosticResult;
        }
    }
}
