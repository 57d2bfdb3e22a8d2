/*
 * Adapts IEventLog, handed out by EventLogManager, to EventLogUtils: each public method fixes an
 * entry type and puts the class name before the message.
 */
using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    /// <summary>
    /// Writes through EventLogUtils, each message led by the name of the class that wrote it.
    /// </summary>
    internal class EventLogWrapper : IEventLog
    {
        /// <summary>
        /// Type name without namespace, as EventLogManager passes it.
        /// </summary>
        private readonly string _name;

        public EventLogWrapper(string name)
        {
            _name = name;
        }

        public void LogWindowsEventError(string message, WindowsEventCodes code) => Write(message, EventLogEntryType.Error, code);

        public void LogWindowsEventWarning(string message, WindowsEventCodes code) => Write(message, EventLogEntryType.Warning, code);

        public void LogWindowsEventInformation(string message, WindowsEventCodes code) => Write(message, EventLogEntryType.Information, code);

        private void Write(string message, EventLogEntryType type, WindowsEventCodes code)
        {
            // No provider name is passed, so entries go only under the service's source; "disk
            // full" from class Worker becomes "Worker: disk full".
            EventLogUtils.WriteEntryInEvents($"{_name}: {message}", type, code);
        }
    }
}
