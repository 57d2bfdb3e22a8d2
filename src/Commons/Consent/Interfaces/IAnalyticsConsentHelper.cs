namespace IXVEVO.TouchpointAnalyticsClient.Commons.Consent.Interfaces
{
    /// <summary>
    /// A part that collects only with analytics consent.
    /// </summary>
    public interface IAnalyticsConsentHelper
    {
        string Name { get; }
    }
}
