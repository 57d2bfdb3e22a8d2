/*
 * Names kinds of thermal readings, numbered from 0 in declaration order with CPUTemp first.
 */
namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    enum ThermalType
    {
        CPUTemp,
        dGPUTemp,
        ExtSensorTemp,
        LocSensorTemp,
        BatteryTemp,
        ChargingSensorTemp,
        SKN1Temp,
        SKN2Temp,
        Fan1,
        Fan2,
        CpuPower
    }
}
