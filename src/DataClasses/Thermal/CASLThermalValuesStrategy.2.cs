namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    /// <summary>
    /// CASL transport. Yields null when CASL is absent or the command fails.
    /// </summary>
    class CASLThermalValuesStrategy : IThermalValuesStrategy
    {
        public byte[] FetchThermalValues(byte commandCode)
        {
            return ThermalCommon.ExecuteCaslThermalDiagnosticCommand(commandCode);
        }
    }
}
