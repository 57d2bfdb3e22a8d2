using System;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Writes each entry as one line of level, logger name and message to standard error, so that
    /// standard output carries only the collected records.
    /// </summary>
    internal class StandardErrorLog : ILog
    {
        private readonly string _name;

        public StandardErrorLog(string name)
        {
            _name = name;
        }

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Warn(string message, Exception exception) => Write("WARN", message + " " + exception);

        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(CultureInfo.InvariantCulture, format, args));

        public void Error(object message) => Write("ERROR", Convert.ToString(message, CultureInfo.InvariantCulture));

        private void Write(string level, string message)
        {
            Console.Error.WriteLine($"{level} {_name} - {message}");
        }
    }
}
