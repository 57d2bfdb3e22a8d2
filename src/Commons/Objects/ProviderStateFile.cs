namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// State that the service keeps for a provider between collections; the thermal providers keep
    /// none.
    /// </summary>
    public class ProviderStateFile
    {
    }
}
