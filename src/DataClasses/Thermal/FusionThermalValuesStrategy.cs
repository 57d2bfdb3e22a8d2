/*
 * Both methods forward to ThermalCommon, which sends BIOS WMI commands and returns null on any
 * failure or nonzero return code. The supplementary-data fetch is not on the interface, so calling
 * it needs this concrete type.
 */
namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    class FusionThermalValuesStrategy : IThermalValuesStrategy
    {
        public byte[] FetchThermalValues(byte commandCode)
        {
            return ThermalCommon.ExecuteFusionThermalDiagnosticCommand(commandCode);
        }

        public byte[] FetchThermalSupplementaryDataValues()
        {
            return ThermalCommon.ExecuteFusionThermalDiagnosticCommandForSupplementaryData();
        }
    }
}
