namespace IXVEVO.TouchpointAnalyticsClient.Providers.Thermal
{
    /// <summary>
    /// Bit numbers of the error bytes of a thermal state sample. The read-error bits of
    /// ThermalReadError (the same bits mark CriticalShutdownStatus) follow ThermalType's order;
    /// SensorTimeOutState and PL1EnabledState are bits of SystemErrorState.
    /// </summary>
    enum ActiveErrorState
    {
        CPUTempReadError = 0,
        dGPUTempReadError = 1,
        ExtSensorTempReadError = 2,
        LocSensorTempReadError = 3,
        BatteryTempReadError = 4,
        ChargingSensorTempReadError = 5,
        SensorTimeOutState = 0,
        PL1EnabledState = 1
    }
}
