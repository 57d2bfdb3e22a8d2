/*
 * Configuration object giving the comma-separated order in which thermal sources are tried.
 */
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Thermal
{
    internal class ConfigSwitch
    {
        [JsonProperty("providerCallSequence")]
        public string ProviderCallSequence { get; set; } = "1,2";
    }
}
