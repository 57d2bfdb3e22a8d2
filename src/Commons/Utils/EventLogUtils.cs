using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Writes Windows event log entries with the event code as the event id.
    /// </summary>
    public static class EventLogUtils
    {
        private const string EVENT_SOURCE = "TouchpointAnalyticsClient";

        /// <summary>
        /// Writes the entry under the service's source with entryType; when a provider is named, the
        /// same entry also goes under the provider's own source with providerEntryType.
        /// </summary>
        public static void WriteEntryInEvents(string message, EventLogEntryType entryType, WindowsEventCodes code, string providerName = null, EventLogEntryType providerEntryType = EventLogEntryType.Information)
        {
            EventLog.WriteEntry(EVENT_SOURCE, message, entryType, (int)code);
            if (providerName != null)
            {
                EventLog.WriteEntry(providerName, message, providerEntryType, (int)code);
            }
        }
    }
}
