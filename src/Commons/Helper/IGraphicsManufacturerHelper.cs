namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public interface IGraphicsManufacturerHelper
    {
        /// <summary>
        /// Whether the provider is to collect from the graphics cards of that vendor id.
        /// </summary>
        bool CheckWorkingStatusResposibility(string providerName, string manufacturerId);
    }
}
