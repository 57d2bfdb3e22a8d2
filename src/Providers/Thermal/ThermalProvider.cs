/*
 * Collects one round of thermal readings and passes them to the collector as ThermalDataClass
 * records. CollectNewDataClasses checks the disk-check executable's signature, which decides
 * whether hard-disk values are read. If a supported graphics manufacturer is present, it then
 * makes sure the GPU helper process runs and asks it for temperatures, one manufacturer id at a
 * time, through shared memory and two named semaphores. CPU, battery, disk, system and fan values
 * come from byte arrays returned by the Fusion or CASL strategy in the configured order. GPU
 * results follow, then device-mode records from a dat file and from the current supplementary
 * data.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.SharedMemory;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicEnums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Thermal
{
    public class ThermalProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalProvider));

        /// <summary>
        /// Starts true and is cleared when the disk-check executable fails signature validation.
        /// Nothing in this class sets it back, so once it is cleared this instance never reads
        /// hard-disk values again.
        /// </summary>
        private bool _canCollectHD = true;

        public string ProviderName { get; private set; } = "ThermalProvider";
        /// <summary>
        /// This field and _manufacturerHelper are replaced with new instances at the start of every
        /// CollectNewDataClasses call, so values set on them, such as the requested hardware id,
        /// last only for that round.
        /// </summary>
        public GPUProcessInfoHandler GPUProcessHandler;
        public IGraphicsManufacturerHelper _manufacturerHelper;
        /// <summary>
        /// Also used as the provider name in the GPU process argument, in the working-status check
        /// and in the request handed to the GPU handler.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Thermal";
            }
        }

        public override Type DataClassType
        {
            get
            {
                return typeof(ThermalDataClass);
            }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get
            {
                return WindowsEventCodes.THERMAL_PROVIDER_CREATE_OR_OPEN_SIGNALING_SEMAPHORE_FAILED;
            }
        }

        /// <summary>
        /// Runs one request/response exchange with the GPU helper. The id is written into shared
        /// memory, the read semaphore is released to signal that a request is waiting, and the
        /// reply is awaited on the write semaphore for up to one minute. A non-empty reply is
        /// deserialized as a JSON list and appended to graphicsTemperature, so replies for
        /// successive ids build up in one list. Returns false on a timeout or any exception.
        /// Returns true otherwise, including when the reply is empty and nothing is added.
        /// </summary>
        private bool CollectDataViaSharedMemory(string id, SharedMemoryHelper sharedMemory, Semaphore processCanReadSemaphore,
            Semaphore processCanWriteSemaphore, List<GraphicsTemperaturesModel> graphicsTemperature)
        {
            var isSuccess = true;

            try
            {
                sharedMemory.CreateOrOpenViewStreamWrite(id, 0);
                // The release has to come after the write so the helper finds the id already
                // stored when it wakes. When this class creates the semaphore, its maximum count
                // is 1, so releasing while an earlier release is still unconsumed raises
                // SemaphoreFullException.
                processCanReadSemaphore.Release();

                if (processCanWriteSemaphore.WaitOne(TimeSpan.FromMinutes(1)))
                {
                    var response = sharedMemory.CreateOrOpenViewStreamRead(256);
                    LOG.Info("Got response : " + response);
                    if (!string.IsNullOrEmpty(response))
                    {
                        graphicsTemperature
                            .AddRange(JsonConvert.DeserializeObject<List<GraphicsTemperaturesModel>>
                                (response));
                    }
                }
                else
                {
                    isSuccess = false;
                    LOG.Info("Timed out while waiting for response from Graphics client.");
                }
            }
            catch (ObjectDisposedException e)
            {
                LOG.Info($"Graphics client killed or not responding: {e.Message}");
                isSuccess = false;
            }
            catch (SemaphoreFullException e)
            {
                LOG.Info($"Graphics client killed or not responding: {e.Message}");
                isSuccess = false;
            }
            catch (Exception e)
            {
                isSuccess = false;
                LOG.Info($"Exception getting data for {id} : {e}");
            }

            return isSuccess;
        }

        /// <summary>
        /// Runs the stages in a fixed order: signature check, GPU exchange, the strategy-based and
        /// device-mode reads, and finally one CollectDataClasses call. The GPU stage has its own
        /// try block, so an error there still lets the other values be fetched and collected.
        /// </summary>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            GPUProcessHandler = new GPUProcessInfoHandler();
            _manufacturerHelper = new GraphicsManufacturerHelper();
            var diskCheckFolder = SharedProviderDataSourceFolder("DiskCheck");

            // A failed check writes a warning to the event log and the log and clears
            // _canCollectHD; every other value is still collected.
            if (!ThermalCommon.DiskCheckExecutableIsSigned(diskCheckFolder))
            {
                var diskCheckExecutableNotSigned = string.Format("SmartDrive executable didn't pass digital signature validation - won't collect hard drive information. [{0}]", Path.Combine(diskCheckFolder, "ETD_GetSMART.exe"));

                EventLogUtils.WriteEntryInEvents(diskCheckExecutableNotSigned, EventLogEntryType.Warning, WindowsEventCodes.THERMAL_PROVIDER_HD_LIBRARY_SIGNATURE_FAILURE);
                LOG.Warn(diskCheckExecutableNotSigned);
                _canCollectHD = false;
            }

            var gpuManufacturerList = new HashSet<string>();
            // Stays null when no supported manufacturer is found, when the helper can't be
            // started, or when an exception comes first. FetchGpuValues treats null as producing
            // no GPU records.
            List<GraphicsTemperaturesModel> graphicsTemperature = null;
            try
            {
                gpuManufacturerList = GraphicsInfoUtils.GetManufacturerList();
                if (GPUProcessHandler.IsSupportedManufacturePresent(gpuManufacturerList))
                {
                    LOG.Debug("Found graphics cards to collect data");
                    var supportedGpuManufacturerList = GPUProcessHandler.GetSupportedManufacturers(gpuManufacturerList);
                    var isProcessRunning = false;
                    // The helper is started only when it isn't already running. Its argument
                    // carries the CollectDataObject method name, the supported manufacturers
                    // joined with commas, and this provider's name.
                    if (!GPUProcessHandler.TouchpointGPUProcessisRunning())
                    {
                        var gpuArgument = GraphicsInfoUtils.SetArgument(
                            MethodNameEnum.CollectDataObject.ToString(),
                            string.Join(",", supportedGpuManufacturerList),
                            Name);
                        isProcessRunning = GPUProcessHandler.StartGpuProcess(gpuArgument);
                    }
                    else
                    {
                        isProcessRunning = true;
                    }

                    if (isProcessRunning)
                    {
                        var idsNotCollected = new List<string>();
                        var sharedMemory = new SharedMemoryHelper(SharedMemoryHelper.GraphicsTemperatureType);

                        graphicsTemperature = new List<GraphicsTemperaturesModel>();

                        // Each named semaphore is opened if another process already created it.
                        // Otherwise it is created with initial count 0 and maximum 1, so neither
                        // side proceeds until the other releases. The fixed names are what let
                        // this process and the GPU helper share them.
                        if (!Semaphore.TryOpenExisting("GPUTemperatureRead",
                            out var processCanReadSemaphore))
                        {
                            processCanReadSemaphore = new Semaphore(0, 1, "GPUTemperatureRead");
                        }
                        if (!Semaphore.TryOpenExisting("GPUTemperatureWrite",
                           out var graphicsCanProcessWriteSemaphore))
                        {
                            graphicsCanProcessWriteSemaphore = new Semaphore(0, 1, "GPUTemperatureWrite");
                        }

                        // The stacked using statements dispose the shared memory and both
                        // semaphore handles when the loop ends, including when an exception
                        // escapes it.
                        using (sharedMemory)
                        using (processCanReadSemaphore)
                        using (graphicsCanProcessWriteSemaphore)
                        foreach (var id in supportedGpuManufacturerList ??
                                           Enumerable.Empty<string>())
                        {
                            // Ids whose working status is false for this provider are skipped
                            // without any exchange, so they add no GPU records.
                            if (_manufacturerHelper.CheckWorkingStatusResposibility(Name, id))
                            {
                                LOG.Debug("Collect data for '" + id + "'");
                                // set the requested provider and pass the data to Touchpoint GPU process instance
                                GPUProcessHandler.RequestedHardwareId = id;
                                GPUProcessHandler.RequestedProviderName = Name;
                                // Each id gets its own exchange. A failure for one id is logged
                                // and the loop moves on, keeping the replies already appended.
                                if (!CollectDataViaSharedMemory(id, sharedMemory, processCanReadSemaphore,
                                    graphicsCanProcessWriteSemaphore, graphicsTemperature))
                                {
                                    LOG.Debug("No data returned for '" + id + "'");
                                    idsNotCollected.Add(id);
                                }
                            }
                            else
                            {
                                LOG.Debug("Working Status is 'False' for provider : '" + Name + "' and Id : '" + id + "'");
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception from the manufacturer lookup, the process start or the semaphore
                // setup ends the GPU stage here. Replies that the loop already appended to
                // graphicsTemperature are still reported below.
                var error = $"Error collecting data for {Name}";
                LOG.Warn(error, exc);
                EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Warning, WindowsEventCodes.TELEMETRY_UNEXPECTED_ISSUE);
            }

            // Records are ordered CPU, battery, hard disk, system, fan, then GPU, then device
            // mode, and all go to CollectDataClasses in a single call.
            List<DataClass> dataClasses = FetchNewValues();
            dataClasses.AddRange(FetchGpuValues(graphicsTemperature));
            dataClasses.AddRange(FetchDeviceModeChangeDataClasses());

            CollectDataClasses(dataClasses, dataClassCollector);
        }

        /// <summary>
        /// Returns the byte at index 48 of the Fusion supplementary data array. Returns null when
        /// the array is null or empty or any exception occurs; a non-empty array shorter than 49
        /// bytes throws on the index and so also yields null.
        /// </summary>
        private byte? FetchCurrentDeviceModeValue()
        {
            try
            {
                byte[] deviceModeArray = new FusionThermalValuesStrategy().FetchThermalSupplementaryDataValues();
                if (deviceModeArray != null && deviceModeArray.Length > 0)
                {
                    LOG.Debug("[ThermalProvider] Command code for supplementary thermal data found. Collecting thermal data for Device Mode");
                    byte deviceModeValue = deviceModeArray[48];

                    LOG.Debug("[ThermalProvider] Thermal data collection for supplementary thermal data complete for Device Mode");
                    return deviceModeValue;
                }
                else
                {
                    var message = "[ThermalProvider] Returned results for ThermalProvider empty. Wmi command not supported or error when fetching the data for Device Mode.";
                    LOG.Error(message);
                }
            }
            catch (Exception ex)
            {
                var message = "[ThermalProvider] Failed to collect data for thermal supplementary values for Device Mode. Error - " + ex.Message;
                LOG.Error(message);
            }
            return null;
        }

        /// <summary>
        /// Builds device-mode records from DeviceMode.dat in the ThermalStateMonitor provider data
        /// folder and from the current value. Each file line must hold a yyyyMMddHHmmss local
        /// timestamp and a byte value separated by spaces. The file is deleted after reading, so
        /// its lines are reported only once. The current value is added, stamped with the current
        /// time, only when it differs from the last valid value in the file or when the file gave
        /// none.
        /// </summary>
        private List<DataClass> FetchDeviceModeChangeDataClasses()
        {
            var dataClasses = new List<DataClass>();
            LOG.Debug("ThermalProvider - Trying to check for device mode change payloads.");
            try
            {
                byte? existingDeviceModeValue = null;
                string dataSourceFilePath = Path.Combine(string.Format(@"{0}\Provider Data\{1}", TouchpointAnalyticsClientConstants.CommonDataFolderPath, "ThermalStateMonitor"), "DeviceMode.dat");
                if (File.Exists(dataSourceFilePath))
                {
                    LOG.Debug("Device mode dat file exists - " + dataSourceFilePath);
                    string[] data = File.ReadAllLines(dataSourceFilePath);

                    if (data.Count() > 0)
                    {
                        for (int i = 0; i < data.Count(); i++)
                        {
                            var splittedData = data[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            // A line with exactly two tokens, a parsable timestamp and a value
                            // from 0 to 255 becomes one record. A line with a third token, a
                            // larger value or a malformed timestamp is skipped without logging.
                            if (splittedData.Count() == 2 && byte.TryParse(splittedData[1], out byte deviceMode) &&
                                DateTime.TryParseExact(splittedData[0],
                                                "yyyyMMddHHmmss",
                                                CultureInfo.InvariantCulture,
                                                DateTimeStyles.AssumeLocal,
                                                out DateTime deviceModeCollectionTime))
                            {
                                dataClasses.Add(new ThermalDataClass()
                                {
                                    DateTime = deviceModeCollectionTime,
                                    ThermalType = "DeviceMode",
                                    ThermalName = "DeviceMode",
                                    ThermalState = deviceMode,
                                    Source = "WMIThermalDiags"
                                });
                                // Record the device mode value so that there are no overlapping data classes
                                existingDeviceModeValue = deviceMode;
                            }
                        }

                    }
                    LOG.Debug(string.Format("Total data classes collected for device mode - {0}", dataClasses.Count()));
                    LOG.Debug("Deleting file - " + dataSourceFilePath);
                    // The file is deleted even when no line was valid. If reading or deleting
                    // throws, the catch returns the records parsed so far, and the current device
                    // mode is not fetched.
                    File.Delete(dataSourceFilePath);
                }

                byte? deviceModeValue = FetchCurrentDeviceModeValue();

                if (deviceModeValue != null)
                {

                    // Example: file values 2 then 5 leave existingDeviceModeValue at 5. A current
                    // value of 5 then adds nothing, while a current value of 3 adds a record with
                    // ThermalState 3.
                    if (existingDeviceModeValue == null || deviceModeValue.Value != existingDeviceModeValue.Value)
                    {
                        dataClasses.Add(new ThermalDataClass()
                        {
                            DateTime = DateTime.Now,
                            ThermalType = "DeviceMode",
                            ThermalName = "DeviceMode",
                            ThermalState = deviceModeValue.Value,
                            Source = "WMIThermalDiags"
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                string errorMessage = "Failed to collect device mode change data from Thermal Provider" + ex.Message;
                LOG.Warn(errorMessage);
            }

            return dataClasses;
        }

        /// <summary>
        /// Hard-disk values are fetched only while _canCollectHD is true. Each strategy-based fetch
        /// returns an empty list when no source provides data.
        /// </summary>
        private List<DataClass> FetchNewValues()
        {
            var result = new List<DataClass>();
            result.AddRange(FetchCpuValues());
            result.AddRange(FetchBatteryValues());
            if (_canCollectHD)
            {
                result.AddRange(FetchHardDiskValues());
            }
            result.AddRange(FetchSystemValues());
            result.AddRange(FetchFanValues());

            return result;
        }

        /// <summary>
        /// Makes one Sensor record per reply entry, named GPU- plus the entry's ManufacturerId. A
        /// null list gives an empty result.
        /// </summary>
        private List<DataClass> FetchGpuValues(List<GraphicsTemperaturesModel> graphicsTemperatures)
        {
            LOG.Debug("Fetching GPU values");
            var list = new List<DataClass>();

            foreach (var dgpu in graphicsTemperatures ?? Enumerable.Empty<GraphicsTemperaturesModel>())
            {
                var dc = new ThermalDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = "Sensor",
                    ThermalName = "GPU-" + dgpu.ManufacturerId,
                    ThermalState = dgpu.GPUTemperatures,
                    Source = "HPGraphicsLibrary"
                };
                    list.Add(dc);
            }

            return list;
        }



        /// <summary>
        /// Asks ThermalCommon for SMART entries, passing both DiskCheck folders and 194, and takes
        /// each entry's AttributeRawHi. The pre-increment names the records HardDisk-1, HardDisk-2
        /// and so on, in returned order.
        /// </summary>
        private List<DataClass> FetchHardDiskValues()
        {
            LOG.Debug("Fetching HD Values");

            var list = new List<DataClass>();
            var hdAttributeValues = ThermalCommon.FetchHardDiskValues(AdditionalSharedDataFolder("DiskCheck"),
                SharedProviderDataSourceFolder("DiskCheck"), 194);
            var i = 0;

            foreach (var smartDiskAttribute in hdAttributeValues ?? Enumerable.Empty<SmartDiskAttributes>())
            {
                var dc = new ThermalDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = "Sensor",
                    ThermalName = "HardDisk-" + ++i,
                    ThermalState = smartDiskAttribute.AttributeRawHi,
                    Source = "GetSMART"
                };
                    list.Add(dc);
            }

            return list;
        }

        /// <summary>
        /// These four fetchers differ only in what they pass to FetchValuesFromStrategy. Fan
        /// records use type Fan and the others use Sensor. Battery records carry source
        /// WMIBatteryInfo and the others WMIThermalDiags.
        /// </summary>
        private List<DataClass> FetchCpuValues()
        {
            LOG.Debug("Fetching CPU values");
            return FetchValuesFromStrategy(ThermalCommon.CPU_COMMAND_CODE, "Sensor",
                "CPU", "WMIThermalDiags");
        }

        private List<DataClass> FetchBatteryValues()
        {
            LOG.Debug("Fetching battery values");
            return FetchValuesFromStrategy(ThermalCommon.BATTERY_COMMAND_CODE, "Sensor",
                "Battery", "WMIBatteryInfo");
        }

        private List<DataClass> FetchSystemValues()
        {
            LOG.Debug("Fetching system values");
            return FetchValuesFromStrategy(ThermalCommon.SYSTEM_COMMAND_CODE, "Sensor",
                "System", "WMIThermalDiags");
        }

        private List<DataClass> FetchFanValues()
        {
            LOG.Debug("Fetching fan values");
            return FetchValuesFromStrategy(ThermalCommon.FAN_COMMAND_CODE, "Fan",
                "Fan", "WMIThermalDiags");
        }

        private byte[] GetThermalDiagnosticDataFusion(byte commandCode)
        {
            return new FusionThermalValuesStrategy().FetchThermalValues(commandCode);
        }

        private byte[] GetThermalDiagnosticDataCASL(byte commandCode)
        {
            return new CASLThermalValuesStrategy().FetchThermalValues(commandCode);
        }

        /// <summary>
        /// Tries the sources in the providerCallSequence setting under providers.Thermal, where
        /// token 1 means Fusion and 2 means CASL. Tokens are not trimmed, so any other token,
        /// including one with a space, is ignored. The first non-null array ends the search. The
        /// array holds a count byte followed by that many values: [3, 40, 42, 45] with name CPU
        /// gives CPU-1 = 40, CPU-2 = 42 and CPU-3 = 45.
        /// </summary>
        protected virtual List<DataClass> FetchValuesFromStrategy(byte commandCode, string thermalType, string thermalName, string source)
        {
            var result = new List<DataClass>();
            byte[] ThermalArrayData = null;
            try
            {
                // A null result from ReadObject falls back to the default sequence, which tries
                // Fusion and then CASL.
                var providerCallSequence = TaConfigurationFile.Instance.ReadObject<ConfigSwitch>("providers.Thermal") ?? new ConfigSwitch();
                var ProviderCallSequenceArray = providerCallSequence.ProviderCallSequence.Split(new[] { ',' });

                foreach (var seqElement in ProviderCallSequenceArray)
                {
                    switch (seqElement)
                    {
                        case "1":
                            ThermalArrayData = GetThermalDiagnosticDataFusion(commandCode);
                            if (ThermalArrayData != null)
                            {
                                // This break leaves only the switch; the null check after the
                                // switch is what stops the loop.
                                break;
                            }
                            var message = $" Failed to collect" + thermalName + "status information from Fusion Service";
                            LOG.Warn(message);

                            // A Fusion failure goes to the event log only on Fusion devices, while
                            // a CASL failure below is always written there.
                            if (FusionHelper.IsFusionDevice())
                                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Information, WindowsEventCodes.THERMAL_PROVIDER_CREATE_OR_OPEN_SIGNALING_SEMAPHORE_FAILED,
                                ProviderName, EventLogEntryType.Error);
                            break;
                        case "2":
                            ThermalArrayData = GetThermalDiagnosticDataCASL(commandCode);
                            if (ThermalArrayData == null)
                            {
                                message = $" Failed to collect" + thermalName + "status information from CASL Service";
                                LOG.Warn(message);
                                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Information, WindowsEventCodes.THERMAL_PROVIDER_CREATE_OR_OPEN_SIGNALING_SEMAPHORE_FAILED,
                                ProviderName, EventLogEntryType.Error);
                            }
                            break;
                    }
                    // A non-null but empty array also ends the search, yet yields no records,
                    // because the length check below needs at least one byte.
                    if (ThermalArrayData != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                var message = $" Failed to collect" + thermalName + "status information from Fusion Service" + ", Exception: " + ex.Message + " " + ex.InnerException?.Message;
                LOG.Warn(message);
                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Information, WindowsEventCodes.THERMAL_PROVIDER_CREATE_OR_OPEN_SIGNALING_SEMAPHORE_FAILED,
                    ProviderName, EventLogEntryType.Error);
            }
            if (ThermalArrayData != null && ThermalArrayData.Length > 0)
            {
                var numberOfValues = ThermalArrayData[0];
                for (int i = 1; i <= numberOfValues; i++)
                {
                    var dc = new ThermalDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = thermalType,
                        ThermalName = thermalName + "-" + i,
                        ThermalState = ThermalArrayData[i],
                        Source = source
                    };
                        result.Add(dc);
                }
            }
            return result;
        }

        public override IProviderServiceModule ServiceModule
        {
            // Returns null; this provider has no service module.
            get { return null; }
        }
    }
}
