/*
 * Holds one thermal state monitor sample: sensor temperatures, the fan count, tach speeds and
 * speed steps for two fans, CPU package power, device mode and error flags.
 * ThermalStateMonitorProvider builds one per CSV line and aggregates the list.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Thermal
{
    internal class ThermalStateMonitorDataPackage : DataPackage<DataClasses.Thermal.ThermalStateMonitorDataClass>
    {
        public DateTime DateTime { get; set; }

        public int CPUTemp { get; set; }
        public int dGPUTemp { get; set; }
        public int ExtSensorTemp { get; set; }
        public int LocSensorTemp { get; set; }
        public int BatteryTemp { get; set; }
        public int ChargingSensorTemp { get; set; }
        public int SKN1SensorTemp { get; set; }
        public int SKN2SensorTemp { get; set; }

        public byte FanCount { get; set; }
        public int Fan1CurrentTachSpeed { get; set; }
        public int Fan1TargetTachSpeed { get; set; }
        public byte Fan1SpeedStep { get; set; }
        public int Fan2CurrentTachSpeed { get; set; }
        public int Fan2TargetTachSpeed { get; set; }
        public byte Fan2SpeedStep { get; set; }

        public int CPUPackagePower { get; set; }

        public byte DeviceMode { get; set; }

        public byte SystemErrorState { get; set; }
        public byte ThermalReadError { get; set; }
        public byte CriticalShutdownStatus { get; set; }

        /// <summary>Constructor</summary>
        public ThermalStateMonitorDataPackage()
            : base()
        {
        }

        /// <summary>
        /// Parsing is left entirely to the DataPackage base constructor, which must assign skip;
        /// ThermalStateMonitorProvider drops packages where skip is true.
        /// </summary>
        public ThermalStateMonitorDataPackage(string csv, out bool skip) : base(csv, out skip)
        { }
    }
}
