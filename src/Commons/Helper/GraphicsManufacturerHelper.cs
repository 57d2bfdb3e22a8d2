using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    /// <summary>
    /// A provider collects from every vendor id but those that the settings list under
    /// GraphicsInfoProcss.BlackListed&lt;provider name&gt;Id.
    /// </summary>
    public class GraphicsManufacturerHelper : IGraphicsManufacturerHelper
    {
        public bool CheckWorkingStatusResposibility(string providerName, string manufacturerId)
        {
            var blackList = TaConfigurationFile.Instance.ReadList<string>($"GraphicsInfoProcss.BlackListed{providerName}Id");
            return blackList == null || !blackList.Contains(manufacturerId);
        }
    }
}
