using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Thermal
{
    /// <summary>
    /// Abstract class to represent Analytics Result Service sensors
    /// </summary>
    internal abstract class ThermalSensorAbstract
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalSensorAbstract));

        /// <summary>
        /// <para>Converts Json string data to dataclass.</para>
        /// <para>Selects the classes of the manufacturers to be collected from the Json string.</para>
        /// </summary>
        /// <param name="inputData"> Input data from </param>
        /// <param name="manufacturersList"> ManufacturersId list </param>
        /// <returns> List of sensor data </returns>
        protected List<ISensor> ConvertDataToDataClass(List<string> inputData, HashSet<string> manufacturersList)
        {
            //ThermalMonitorSensor holder
            List<ISensor> items = new List<ISensor>();

            //GPU temperature data's Json representation
            foreach (var result in inputData ?? Enumerable.Empty<string>())
            {
                // Each JSON string is parsed in its own try, so one bad entry is skipped without
                // losing sensors from the others.
                try
                {
                    // Null or empty strings are skipped without an attempt to parse them.
                    if (!string.IsNullOrEmpty(result))
                    {
                        //Temp Sensor
                        ThermalMonitorSensor sensor = null;

                        //GPU temperature data
                        var tempData = JsonConvert.DeserializeObject<List<GraphicsTemperaturesModel>>(result);

                        //Selecting data of only known manufacturers
                        foreach (var data in tempData ?? Enumerable.Empty<GraphicsTemperaturesModel>())
                        {
                            // Throws if manufacturersList is null; the catch then drops this whole
                            // string.
                            if (manufacturersList.Contains(data.ManufacturerId))
                            {
                                // Creating a ThermalMonitorSensor here triggers its static
                                // constructor the first time, if it has not already run.
                                sensor = new ThermalMonitorSensor()
                                {
                                    Name = data.ManufacturerId,
                                    TempValue = data.GPUTemperatures,
                                    Source = data.GraphicsName
                                };

                                // There is no deduplication, so the same GPU reported in two
                                // strings gives two sensors.
                                items.Add(sensor);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    //Exception while fetching gpu temperature data from json string.
                    //Occurs in case of data not a known manufacturer.
                    LOG.Debug($"Error in ConvertDataToDataClass.Exception :: {ex.Message}");
                }
            }
            // Always returns a list, never null; with no input or no matches the list is empty.
            return items;
        }

        /// <summary>
        /// Get blacklisted manufacturers list
        /// </summary>
        /// <returns></returns>
        protected static string[] GetblackListManufacturers()
        {
            //Get the list from Json
            try
            {
                // Any read error is swallowed by the catch below, so a broken configuration just
                // means nothing is blocked.
                var list = TaConfigurationFile.Instance.ReadList<string>("GraphicsInfoProcss.BlackListedThermalMonitorId");

                if (list != null && list.Count > 0)
                {
                    // The array is handed to the graphics utility as the blocked manufacturer IDs.
                    return list.ToArray();
                }
            }
            catch { }

            //return empty array
            return new string[] { };
        }
    }

}
