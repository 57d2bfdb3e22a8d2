/*
 * Turns a batch of raw thermal monitor samples into summary records. It builds one record per
 * temperature sensor type, one per fan speed step seen for each fan, and one for CPU package
 * power. AggregateDataPackages is the entry point: it calls the temperature, fan and power
 * builders in a fixed order, joins their lists, then stamps every record with the current time and
 * the batch's earliest and latest sample times. Each builder computes mean, min, max, population
 * standard deviation, and MathNet median and quartiles over its values, plus extra figures taken
 * from error bit flags. Builders catch and log their own failures and return a list, so one
 * failing type does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;
using MathNet.Numerics.Statistics;


namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    /// <summary>
    /// Holds no instance state; the two static loggers are the only state shared by all methods.
    /// </summary>
    class ThermalAggregationHelper
    {

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalAggregationHelper));
        /// <summary>
        /// Failures are written both here, as Windows event log errors with ERR_SERVICE_ERROR, and
        /// to LOG; debug traces go only to LOG.
        /// </summary>
        private static readonly IEventLog _loggingWrapper = EventLogManager.GetEventLogWrapper(typeof(ThermalAggregationHelper));

        /// <summary>
        /// Returns null only for null input. The result lists the eight temperature records first,
        /// then Fan1 records by ascending step, then Fan2 records, then CPU power. For an empty
        /// list, every builder fails on Max inside its own try and returns nothing, so the result
        /// is an empty list.
        /// </summary>
        internal static List<ThermalStateMonitorDataClass> AggregateDataPackages(List<ThermalStateMonitorDataPackage> dataPackages)
        {
            LOG.Debug("Starting Aggregation for Thermal State Monitor data class");
            if (dataPackages == null)
            {
                LOG.Debug("Data packages found null. Skipping data aggregation");
                return null;
            }
            LOG.Debug($"Data packages before aggregation - {dataPackages.Count()}");
            List<ThermalStateMonitorDataClass> aggregatedDataClasses = new List<ThermalStateMonitorDataClass>();
            try
            {
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.CPUTemp));
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.dGPUTemp));
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.ExtSensorTemp));
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.LocSensorTemp));
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.BatteryTemp));
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.ChargingSensorTemp));
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.SKN1Temp));
                aggregatedDataClasses.AddRange(FetchDataClassesForTemperature(dataPackages, ThermalType.SKN2Temp));

                aggregatedDataClasses.AddRange(FetchDataClassesForFan(dataPackages, ThermalType.Fan1));
                aggregatedDataClasses.AddRange(FetchDataClassesForFan(dataPackages, ThermalType.Fan2));
                aggregatedDataClasses.AddRange(FetchDataClassForCpuPowerPackage(dataPackages));

                // The time range covers the whole batch, not each type separately, so every record
                // gets the same start and end. On an empty batch, Min throws here and the catch
                // below logs it.
                DateTime startTime = dataPackages.Select(x => x.DateTime).Min();
                DateTime endTime = dataPackages.Select(x => x.DateTime).Max();

                foreach (var dataClass in aggregatedDataClasses)
                {
                    // DateTime.Now is read once per record, so records in one batch can differ
                    // slightly in this field.
                    dataClass.DateTime = DateTime.Now;
                    dataClass.StartTime = startTime;
                    dataClass.EndTime = endTime;
                }
            }
            catch (Exception e)
            {
                // Because each builder catches its own errors, this catch is reached mainly by the
                // Min/Max over timestamps; any records gathered so far are still returned.
                string Error = "Error while aggregating Thermal state Monitor datapackages." + "Error : " + e.Message; 
                _loggingWrapper.LogWindowsEventError(Error, WindowsEventCodes.ERR_SERVICE_ERROR);
                LOG.Error(Error);
            }
            LOG.Debug($"Data classes count post aggregation - {aggregatedDataClasses.Count()}");
            return aggregatedDataClasses;
        }

        /// <summary>
        /// Builds a single record over all packages. ThermalState2 holds the percentage of packages
        /// whose SystemErrorState has the PL1EnabledState bit set, and ThermalState3 and
        /// ThermalState4 are fixed at -1. On an empty batch, Max throws and an empty list is
        /// returned.
        /// </summary>
        private static List<ThermalStateMonitorDataClass> FetchDataClassForCpuPowerPackage(List<ThermalStateMonitorDataPackage> dataPackages)
        {
            List<ThermalStateMonitorDataClass> aggregatedDataPackages = new List<ThermalStateMonitorDataClass>();
            try
            {
                LOG.Debug("Aggregating data package for thermal type - " + ThermalType.CpuPower.ToString());
                // Get the Raw values for the thermal type

                var valuesToBeProcessed = dataPackages.Select(package => package.CPUPackagePower);

                // The projection is lazy and is re-enumerated by each aggregate below. If count is
                // zero, Max throws InvalidOperationException before any division by count.
                var count = valuesToBeProcessed.Count();

                // 1. Get Avg Max Min
                double max = valuesToBeProcessed.Max();
                double min = valuesToBeProcessed.Min();
                // The deviation divides by count, the population form: for 40, 50, 60 the mean is
                // 50, the squared deviations sum to 200, 200/3 ≈ 66.67, and the root is ≈ 8.165.
                double avg = valuesToBeProcessed.Average(); 


                // 2. Find standard deviation
                double stdDev = Math.Sqrt(valuesToBeProcessed.Sum(value => Math.Pow(value - avg, 2)) / count);


                // Materialises the values as doubles for the MathNet median and quartile calls.
                // Those three results are rounded to three decimals, while mean and deviation are
                // not.
                List<double> doubleElements = valuesToBeProcessed.Select(element =>
                            Convert.ToDouble(element)).ToList();

                // 3. Median, 1 and 3 quartiles
                double median = Math.Round(Statistics.Median(doubleElements), 3);
                double firstQuartil = Math.Round(Statistics.LowerQuartile(doubleElements), 3);

                double thirdQuartil = Math.Round(Statistics.UpperQuartile(doubleElements), 3);


                // 4.Calculate percent of cpu power packages where PL1 is enabled
                double countPL1Enabled = dataPackages.Count(package => GetBit(package.SystemErrorState, (int)ActiveErrorState.PL1EnabledState));
                // Example: 3 flagged packages out of 12 gives 100 * 3 / 12 = 25.0.
                double percentPL1Enabled = 100d * countPL1Enabled / count;



                ThermalStateMonitorDataClass data = new ThermalStateMonitorDataClass();

                // The type is stored as its enum name string, the same way as in the other
                // builders.
                data.ThermalType = ThermalType.CpuPower.ToString();
                data.ThermalState1 = avg;
                data.MaxThermalState1 = max;
                data.MinThermalState1 = min;
                data.StdDevThermalState1 = stdDev;
                data.MedianThermalState1 = median;
                data.FirstQuartileThermalState1 = firstQuartil;
                data.ThirdQuartileThermalState1 = thirdQuartil;
                data.ThermalState2 = percentPL1Enabled;
                // -1 marks the slots this type does not use.
                data.ThermalState3 = -1;
                data.ThermalState4 = -1;
                data.SamplePointsActual = count;
                aggregatedDataPackages.Add(data);
            }
            catch (Exception e)
            {
                // Add is the last step in the try, so a failure leaves no partial CPU power
                // record, only an empty list.
                string Error = "Error while aggregating Thermal state Monitor datapackages."
                    + "Thermal type - " + ThermalType.CpuPower.ToString()
                    + " .Error : " + e.Message;
                _loggingWrapper.LogWindowsEventError(Error, WindowsEventCodes.ERR_SERVICE_ERROR);
                LOG.Error(Error);
            }
            return aggregatedDataPackages;
        }

        /// <summary>
        /// Only Fan1 and Fan2 produce records; any other type returns an empty list. Fan1 uses
        /// every package, while Fan2 uses only packages with FanCount == 2. One record is built for
        /// each speed step 0 to 11 that has samples; steps outside that range are ignored.
        /// ThermalState2 is the mean target tach speed, ThermalState3 the step, and ThermalState4
        /// the Fan1 sensor timeout percentage or -1 for Fan2.
        /// </summary>
        private static List<ThermalStateMonitorDataClass> FetchDataClassesForFan(List<ThermalStateMonitorDataPackage> dataPackages, ThermalType thermalType)
        {

            List<ThermalStateMonitorDataClass> aggregatedDataPackages = new List<ThermalStateMonitorDataClass>();
            try
            {
                LOG.Debug("Aggregating data package for thermal type - " + thermalType.ToString());

                if (thermalType == ThermalType.Fan1)
                {
                    // Cycle over each of speed steps for Fan
                    for (int step = 0; step < 12; step++)
                    {
                        // The lambda captures the loop variable step. This is fine because the
                        // lazy query is fully enumerated within the same iteration, before step
                        // changes.
                        var packagesFilteredOnFanStep = dataPackages.Where(x => x.Fan1SpeedStep == step);
                        if (packagesFilteredOnFanStep.Count() != 0)
                        {
                            // The check above guarantees count is at least 1, so the divisions
                            // below never divide by zero.
                            var count = packagesFilteredOnFanStep.Count();
                            var valuesToBeProcessed = packagesFilteredOnFanStep.Select(package => package.Fan1CurrentTachSpeed);
                            double max = valuesToBeProcessed.Max();
                            double min = valuesToBeProcessed.Min();
                            double avg = valuesToBeProcessed.Average();

                            double stdDev = Math.Sqrt(valuesToBeProcessed.Sum(value => Math.Pow(value - avg, 2)) / count);

                            List<double> doubleElements = valuesToBeProcessed.Select(element =>
                                Convert.ToDouble(element)).ToList();

                            double median = Math.Round(Statistics.Median(doubleElements), 3);
                            double firstQuartil = Math.Round(Statistics.LowerQuartile(doubleElements), 3);

                            double thirdQuartil = Math.Round(Statistics.UpperQuartile(doubleElements), 3);

                            double avgTargetSpeed = packagesFilteredOnFanStep.Select(package => package.Fan1TargetTachSpeed).Average();
                            // Counts this step's packages whose SystemErrorState has
                            // SensorTimeOutState set; 1 of 4 gives 25.0 below.
                            double countForTimedoutSensors = packagesFilteredOnFanStep.Where(package => GetBit(package.SystemErrorState, (int)ActiveErrorState.SensorTimeOutState)).Count();
                            double percentSystemTimedoutSensors = 100d * countForTimedoutSensors / count;

                            ThermalStateMonitorDataClass data = new ThermalStateMonitorDataClass();

                            data.ThermalType = thermalType.ToString();
                            data.ThermalState1 = avg;
                            data.MaxThermalState1 = max;
                            data.MinThermalState1 = min;
                            data.StdDevThermalState1 = stdDev;
                            data.MedianThermalState1 = median;
                            data.FirstQuartileThermalState1 = firstQuartil;
                            data.ThirdQuartileThermalState1 = thirdQuartil;
                            data.ThermalState2 = avgTargetSpeed;
                            // The step number is what tells apart records that share the same fan
                            // type.
                            data.ThermalState3 = step;
                            data.ThermalState4 = percentSystemTimedoutSensors;
                            data.SamplePointsActual = count;
                            aggregatedDataPackages.Add(data);
                        }
                    }
                }
                else if (thermalType == ThermalType.Fan2)
                {
                    // Unlike Fan1, Fan2 is gated on FanCount, so single-fan batches yield no Fan2
                    // records.
                    var filteredPackages = dataPackages.Where(x => x.FanCount == 2);
                    LOG.Debug($"Data packages count with fan count == 2 are {filteredPackages.Count()}.");
                    if (filteredPackages.Count() > 0)
                    {
                        // Cycle over each of speed steps for Fan
                        for (int step = 0; step < 12; step++)
                        {
                            var packagesFilteredOnFanStep = filteredPackages.Where(x => x.Fan2SpeedStep == step);
                            if (packagesFilteredOnFanStep.Count() != 0)
                            {
                                var count = packagesFilteredOnFanStep.Count();
                                var valuesToBeProcessed = packagesFilteredOnFanStep.Select(package => package.Fan2CurrentTachSpeed);
                                double max = valuesToBeProcessed.Max();
                                double min = valuesToBeProcessed.Min();
                                double avg = valuesToBeProcessed.Average();

                                // 2. Find standard deviation
                                double stdDev = Math.Sqrt(valuesToBeProcessed.Sum(value => Math.Pow(value - avg, 2)) / count);

                                List<double> doubleElements = valuesToBeProcessed.Select(element =>
                                    Convert.ToDouble(element)).ToList();

                                double median = Math.Round(Statistics.Median(doubleElements), 3);
                                double firstQuartil = Math.Round(Statistics.LowerQuartile(doubleElements), 3);

                                double thirdQuartil = Math.Round(Statistics.UpperQuartile(doubleElements), 3);

                                double avgTargetSpeed = packagesFilteredOnFanStep.Select(package => package.Fan2TargetTachSpeed).Average();

                                ThermalStateMonitorDataClass data = new ThermalStateMonitorDataClass();

                                data.ThermalType = thermalType.ToString();
                                data.ThermalState1 = avg;
                                data.MaxThermalState1 = max;
                                data.MinThermalState1 = min;
                                data.StdDevThermalState1 = stdDev;
                                data.MedianThermalState1 = median;
                                data.FirstQuartileThermalState1 = firstQuartil;
                                data.ThirdQuartileThermalState1 = thirdQuartil;
                                data.ThermalState2 = avgTargetSpeed;
                                data.ThermalState3 = step;
                                // Fan2 records carry no timeout percentage.
                                data.ThermalState4 = -1;
                                data.SamplePointsActual = count;
                                aggregatedDataPackages.Add(data);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Records for steps finished before a failure remain in the returned list, unlike
                // the single-record builders.
                string Error = "Error while aggregating Thermal state Monitor datapackages."
                    + "Thermal type - " + thermalType.ToString()
                    + " .Error : " + e.Message;
                _loggingWrapper.LogWindowsEventError(Error, WindowsEventCodes.ERR_SERVICE_ERROR);
                LOG.Error(Error);
            }
            // Logged after the catch, so the count includes records kept from a partial run.
            LOG.Debug($"Data classes created for thermal type - {thermalType.ToString()} . Count - {aggregatedDataPackages.Count()}");

            return aggregatedDataPackages;
        }


        /// <summary>
        /// Builds one record over all packages for a temperature type, using the values from
        /// GetValuesListToBeProcessedForTemperatures. ThermalState2 and ThermalState3 are the
        /// percentages of packages with the type's bit set in ThermalReadError and
        /// CriticalShutdownStatus, each -1 when the type has no bit number. ThermalState4 is always
        /// -1.
        /// </summary>
        private static List<ThermalStateMonitorDataClass> FetchDataClassesForTemperature(List<ThermalStateMonitorDataPackage> dataPackages, ThermalType thermalType)
        {

            List<ThermalStateMonitorDataClass> aggregatedDataPackages = new List<ThermalStateMonitorDataClass>();
            try
            {
                LOG.Debug("Aggregating data package for thermal type - " + thermalType.ToString());

                // Get the Raw values for the thermal type

                var valuesToBeProcessed = GetValuesListToBeProcessedForTemperatures(dataPackages, thermalType);

                // An unmapped type yields an empty sequence, so Max throws and the catch returns
                // an empty list.
                var count = valuesToBeProcessed.Count();

                // 1. Get Avg Max Min
                double max = valuesToBeProcessed.Max();
                double min = valuesToBeProcessed.Min();
                double avg = valuesToBeProcessed.Average();


                // 2. Find standard deviation
                double stdDev = Math.Sqrt(valuesToBeProcessed.Sum(value => Math.Pow(value - avg, 2)) / count);


                List<double> doubleElements = valuesToBeProcessed.Select(element =>
                            Convert.ToDouble(element)).ToList();

                // 3. Median, 1 and 3 quartiles
                double median = Math.Round(Statistics.Median(doubleElements), 3);
                double firstQuartil = Math.Round(Statistics.LowerQuartile(doubleElements), 3);

                double thirdQuartil = Math.Round(Statistics.UpperQuartile(doubleElements), 3);


                // 4.Calculate percentage thermalsensor reading errors
                // 5.Critical Shutdown state percentage
                // Check the bit to be tested

                double percentthermalSensorReadError = -1;
                // Both percentages keep -1 when the bit lookup returns -1, as it does for SKN1Temp
                // and SKN2Temp.
                double percentCriticalshutdownState = -1;

                int thermalReadErrorBit = GetBitNumberForThermalReadError(thermalType);
                if (thermalReadErrorBit != -1)
                {
                    // The projection has one value per package, so count equals the package count.
                    // For example, 2 packages with the bit set out of 8 gives 25.0.
                    double countForSensorReadError = dataPackages
                        .Where(package => GetBit(package.ThermalReadError, thermalReadErrorBit))
                        .Count();
                    percentthermalSensorReadError = 100d * countForSensorReadError / count;
                }
                // The bit number from GetBitNumberForCriticalShutdownState is tested against
                // CriticalShutdownStatus, a separate byte from ThermalReadError.
                int criticalShutdownStateBit = GetBitNumberForCriticalShutdownState(thermalType);
                if (criticalShutdownStateBit != -1)
                {
                    double countForShutdownState = dataPackages
                        .Where(package => GetBit(package.CriticalShutdownStatus, criticalShutdownStateBit))
                        .Count();
                    percentCriticalshutdownState = 100d * countForShutdownState / count;
                }


                ThermalStateMonitorDataClass data = new ThermalStateMonitorDataClass();

                data.ThermalType = thermalType.ToString();
                data.ThermalState1 = avg;
                data.MaxThermalState1 = max;
                data.MinThermalState1 = min;
                data.StdDevThermalState1 = stdDev;
                data.MedianThermalState1 = median;
                data.FirstQuartileThermalState1 = firstQuartil;
                data.ThirdQuartileThermalState1 = thirdQuartil;
                data.ThermalState2 = percentthermalSensorReadError;
                data.ThermalState3 = percentCriticalshutdownState;
                data.ThermalState4 = -1;
                data.SamplePointsActual = count;
                aggregatedDataPackages.Add(data);


            }
            catch (Exception e)
            {
                string Error = "Error while aggregating Thermal state Monitor datapackages."
                    + "Thermal type - " + thermalType.ToString()
                    + " .Error : " + e.Message;
                _loggingWrapper.LogWindowsEventError(Error, WindowsEventCodes.ERR_SERVICE_ERROR);
                LOG.Error(Error);
            }
            return aggregatedDataPackages;
        }

        /// <summary>
        /// Example: b = 6 (binary 110) with bitNumber 2 gives 6 &amp; 4 = 4, which is true; with
        /// bitNumber 0 it gives 6 &amp; 1 = 0, which is false.
        /// </summary>
        private static bool GetBit(byte b, int bitNumber)
        {
            return (b & (1 << bitNumber)) != 0;
        }

        /// <summary>
        /// Maps six sensor types to ActiveErrorState values, used as bit positions in
        /// ThermalReadError. Any other type gets -1, which makes the caller skip the percentage.
        /// </summary>
        private static int GetBitNumberForThermalReadError(ThermalType thermalType)
        {
            switch (thermalType)
            {
                case ThermalType.CPUTemp:
                    return (int)ActiveErrorState.CPUTempReadError;
                case ThermalType.dGPUTemp:
                    return (int)ActiveErrorState.dGPUTempReadError;
                case ThermalType.ExtSensorTemp:
                    return (int)ActiveErrorState.ExtSensorTempReadError;
                case ThermalType.LocSensorTemp:
                    return (int)ActiveErrorState.LocSensorTempReadError;
                case ThermalType.BatteryTemp:
                    return (int)ActiveErrorState.BatteryTempReadError;
                case ThermalType.ChargingSensorTemp:
                    return (int)ActiveErrorState.ChargingSensorTempReadError;
                default:// Skn1 and Skn2 don't have thermal read error states
                    return -1;
            }
        }

        /// <summary>
        /// Maps the same six sensor types to ActiveErrorState values, used as bit positions in
        /// CriticalShutdownStatus. Any other type gets -1.
        /// </summary>
        private static int GetBitNumberForCriticalShutdownState(ThermalType thermalType)
        {
            switch (thermalType)
            {
                case ThermalType.CPUTemp:
                    return (int)ActiveErrorState.CPUTempReadError;
                case ThermalType.dGPUTemp:
                    return (int)ActiveErrorState.dGPUTempReadError;
                case ThermalType.ExtSensorTemp:
                    return (int)ActiveErrorState.ExtSensorTempReadError;
                case ThermalType.LocSensorTemp:
                    return (int)ActiveErrorState.LocSensorTempReadError;
                case ThermalType.BatteryTemp:
                    return (int)ActiveErrorState.BatteryTempReadError;
                case ThermalType.ChargingSensorTemp:
                    return (int)ActiveErrorState.ChargingSensorTempReadError;
                default:// Skn1 and Skn2 don't have thermal shutdown states
                    return -1;
            }
        }
        /// <summary>
        /// Returns a lazy projection with one reading per package, in list order. Types without a
        /// case get an empty list.
        /// </summary>
        private static IEnumerable<int> GetValuesListToBeProcessedForTemperatures(List<ThermalStateMonitorDataPackage> dataPackages, ThermalType thermalType)
        {
            switch (thermalType)
            {
                case ThermalType.CPUTemp:
                    return dataPackages.Select(package => package.CPUTemp);
                case ThermalType.dGPUTemp:
                    return dataPackages.Select(package => package.dGPUTemp);
                case ThermalType.ExtSensorTemp:
                    return dataPackages.Select(package => package.ExtSensorTemp);
                case ThermalType.LocSensorTemp:
                    return dataPackages.Select(package => package.LocSensorTemp);
                case ThermalType.BatteryTemp:
                    return dataPackages.Select(package => package.BatteryTemp);
                case ThermalType.ChargingSensorTemp:
                    return dataPackages.Select(package => package.ChargingSensorTemp);
                case ThermalType.SKN1Temp:
                    return dataPackages.Select(package => package.SKN1SensorTemp);
                case ThermalType.SKN2Temp:
                    return dataPackages.Select(package => package.SKN2SensorTemp);
                default:
                    return new List<int>();
            }
        }

    }
}
