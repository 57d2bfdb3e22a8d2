// Stand-in for the BIOS bridge check: the simulated device is a Fusion device when its device
// file (see DeviceFile) has BIOS replies.
using IXVEVO.TouchpointAnalyticsClient.Stubs;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public static class FusionHelper
    {
        public static bool IsFusionDevice()
        {
            return DeviceFile.Read("bios") != null;
        }
    }
}
