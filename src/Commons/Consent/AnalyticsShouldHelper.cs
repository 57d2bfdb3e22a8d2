using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Consent.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Consent
{
    public static class AnalyticsShouldHelper
    {
        /// <summary>
        /// True only when the settings file gives analytics consent; no setting means no consent.
        /// </summary>
        public static bool ShouldCollect(IAnalyticsConsentHelper helper, ILog log)
        {
            var consent = TaConfigurationFile.Instance.ReadObject<bool?>("analyticsConsent") == true;
            if (!consent)
            {
                log.Info($"No analytics consent, {helper.Name} collects nothing.");
            }
            return consent;
        }
    }
}
