using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal;
using Newtonsoft.Json;
using System;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient;

namespace IXVEVO.TouchpointAnalyticsClient.Thermal
{
    /// <summary>
    ///  Represents thermal sensor interface to collect data
    /// </summary>
    internal class ThermalMonitorSensor : ThermalSensorAbstract, ISensor
    {
        /// <summary>
        /// Static GPU manufacturer list
        /// </summary>
        private static readonly HashSet<string> _manufacturersList = null;

        /// <summary>
        /// Graphics manufacturer Ids to be blacklisted from thermal monitor sensor
        /// </summary>
        private static readonly string[] _blackListManufacturersList = null;

        /// <summary>
        /// Callername for logging
        /// </summary>
        private const string _callerName = "ThermalMonitor";

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalMonitorSensor));

        /// <summary>
        /// Fusion utils
        /// </summary>
        private static readonly TouchpointGraphicsUtils _graphicUtils = null;

        /// <summary>
        /// Attribute representing current sensor's name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Attribute representing current sensor's temperature 
        /// </summary>
        public double TempValue { get; set; }

        /// <summary>
        /// Graphics Serial Number of the GPU or External GPU
        /// </summary>
        public string GraphicsCardSN { get; set; }

        /// <summary>
        /// The source of the Thermal Sensors
        /// </summary>
        /// <remarks>
        /// <para>GPU0</para>
        /// <para>GPU1</para>
        /// <para>GPU2</para>
        /// <para>GPU3</para>
        /// </remarks>
        public string Source { get; set; }

        /// <summary>
        /// Static constructor
        /// </summary>
        static ThermalMonitorSensor()
        {
            //get Manufacturers list
            _manufacturersList = GraphicsInfoUtils.GetManufacturerList();

            //Blacklisted Manufacturer Ids list
            _blackListManufacturersList = GetblackListManufacturers();

            // Runs once per process. If any of these calls throws, the type fails to initialize
            // and every later use of ThermalMonitorSensor throws TypeInitializationException.
            _graphicUtils = new TouchpointGraphicsUtils(_manufacturersList, _callerName, ThermalProviderCommunicationServer.ProcessInstance, _blackListManufacturersList);
        }

        /// <summary>
        /// Open GPU process
        /// </summary>
        public void Open()
        {
            // Failures are only warned, so the fetch that follows may return no data rather than
            // throw.
            try
            {
                _graphicUtils.InitiateTouchpointGraphic();

            }
            catch (Exception ex)
            {
                LOG.Warn($@"Error in ThermalSensor::Open.Error : {ex.Message}");
            }
        }

        /// <summary>
        /// Gets the sensor's data
        /// </summary>
        /// <returns></returns>
        public List<ISensor> FetchGPUThermalTempData()
        {
            // Define TempData list
            List<ISensor> items = null;
            // On an exception items stays null, so callers must handle both null and an empty
            // list.
            try
            {
                //Collect fusion data
                var result = _graphicUtils.CollectDataViaNamedpipe();
                //Convert data to sensor dataclass
                items = ConvertDataToDataClass(result, _manufacturersList);
            }
            catch (Exception ex)
            {
                // The exception is logged at Info level with its full ToString, including the
                // stack trace.
                LOG.Info(string.Format("Error while ThermalSensor::FetchGPUThermalTempData.Exception : '{0}'", ex)); ;
            }
            return items;
        }

        /// <summary>
        /// Close TouchPoint Graphic process
        /// </summary>
        public void Close()
        {
            // Guards against the static field being null, although the static constructor always
            // assigns it once type initialization succeeds.
            if (_graphicUtils != null)
            {
                _graphicUtils.StopGpuProcess();
            }
        }
    }
}
