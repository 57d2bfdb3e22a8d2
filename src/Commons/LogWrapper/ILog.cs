/*
 * Logging levels used across the service; LogManager hands out StandardErrorLog, which writes each
 * entry to standard error.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Diagnostic logger of one class.
    /// </summary>
    public interface ILog
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Warn(string message, Exception exception);

        /// <summary>
        /// StandardErrorLog fills the format in invariant culture.
        /// </summary>
        void WarnFormat(string format, params object[] args);

        void Error(object message);
    }
}
