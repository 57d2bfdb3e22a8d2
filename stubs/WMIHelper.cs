// Stand-in for the BIOS WMI SDK: answers BIOS commands from the "bios" section of the device file
// (see DeviceFile) instead of the laptop's firmware.
using System;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Stubs;
using Newtonsoft.Json.Linq;

namespace Hp.Bridge.Client.SDKs.WMISDK
{
    public static class WMIHelper
    {
        /// <summary>
        /// The reply is looked up as "0x&lt;commandType&gt;/&lt;input[0]&gt;", or "0x&lt;commandType&gt;"
        /// when there is no input, and padded with zeros to outputSize. Without a reply the
        /// returnCode is nonzero.
        /// </summary>
        public static Task<JObject> ExecuteBiosWmiCommandAsync(int command, int commandType, int inputSize, byte[] input, int outputSize)
        {
            var key = inputSize > 0 ? $"0x{commandType:X2}/{input[0]}" : $"0x{commandType:X2}";
            var reply = DeviceFile.Read("bios")?[key];
            if (reply == null)
            {
                return Task.FromResult(new JObject { ["returnCode"] = 4, ["returnData"] = "" });
            }
            var data = new byte[outputSize];
            reply.ToObject<byte[]>().CopyTo(data, 0);
            return Task.FromResult(new JObject { ["returnCode"] = 0, ["returnData"] = Convert.ToBase64String(data) });
        }
    }
}
