/*
 * Contract for a data source that returns raw thermal reply bytes for a command code.
 */
namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    interface IThermalValuesStrategy
    {
        byte[] FetchThermalValues(byte commandCode);
    }
}
