using System;
using System.IO;
using System.IO.Pipes;

namespace IXVEVO.TouchpointAnalyticsClient
{
    /// <summary>
    /// The named pipe of this process that the graphics process connects to, to answer one request
    /// line with one reply line.
    /// </summary>
    public class ThermalProviderCommunicationServer
    {
        public const string PIPE_NAME = "TouchpointThermalProvider";

        public static ThermalProviderCommunicationServer ProcessInstance { get; } = new ThermalProviderCommunicationServer();

        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

        private ThermalProviderCommunicationServer()
        {
        }

        /// <summary>
        /// The reply, or null when the graphics process doesn't connect within a minute.
        /// </summary>
        public string Request(string request)
        {
            using (var pipe = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                if (!pipe.WaitForConnectionAsync().Wait(Timeout))
                {
                    return null;
                }
                new StreamWriter(pipe) { AutoFlush = true }.WriteLine(request);
                return new StreamReader(pipe).ReadLine();
            }
        }
    }
}
