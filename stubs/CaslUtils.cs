// Stand-in for the CASL service: present when the device file (see DeviceFile) has a "casl"
// section, whose entries, keyed by the command code in input[0], answer Diags.ThermalDiagnostics.
using System;
using IXVEVO.TouchpointAnalyticsClient.Stubs;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class CaslUtils
    {
        private const string THERMAL_DIAGNOSTICS_COMMAND = "Diags.ThermalDiagnostics";

        public static bool CaslPresent => DeviceFile.Read("casl") != null;

        /// <summary>
        /// Throws, as a failed service call does, when the device has no answer to the command.
        /// </summary>
        public static T ExecuteCaslCommand<T>(string command, byte[] input)
        {
            var reply = command == THERMAL_DIAGNOSTICS_COMMAND ? DeviceFile.Read("casl")?[input[0].ToString()] : null;
            if (reply == null)
            {
                throw new InvalidOperationException($"CASL has no answer to {command} {input[0]}");
            }
            return reply.ToObject<T>();
        }
    }
}
