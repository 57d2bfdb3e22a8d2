/*
 * Holds the thermal provider's order of data sources as a comma-separated list; ThermalMonitor
 * tries each entry in turn.
 */
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    class ConfigSwitch
    {
        // 1 = Fusion communication
        // 2 = CASL communication (fallback)
        [JsonProperty(propertyName: "monitorCallSequence")]
        public string MonitorCallSequence { get; set; } = "1,2";
    }
}
