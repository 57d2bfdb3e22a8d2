// Stand-in for the disk tool ETD_GetSMART.exe: writes the SMART attributes of the simulated
// device's disks (the "smart" section of the device file, see DeviceFile) into the data folder
// given as its argument, where DiskCheckUtils reads them.
using System.IO;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Stubs
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            File.WriteAllText(Path.Combine(args[0], "SmartAttributes.json"), (DeviceFile.Read("smart") ?? new JArray()).ToString());
        }
    }
}
