using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    /// <summary>
    /// Windows event log entries of one class.
    /// </summary>
    public interface IEventLog
    {
        void LogWindowsEventError(string message, WindowsEventCodes code);

        void LogWindowsEventWarning(string message, WindowsEventCodes code);

        void LogWindowsEventInformation(string message, WindowsEventCodes code);
    }
}
