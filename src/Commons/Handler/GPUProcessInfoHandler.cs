using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Handler
{
    /// <summary>
    /// The graphics process TouchpointGPU.exe, installed beside the program, which reads the
    /// temperatures of the graphics cards.
    /// </summary>
    public class GPUProcessInfoHandler
    {
        public const string GPU_PROCESS_NAME = "TouchpointGPU";

        /// <summary>
        /// PCI vendor ids of the graphics cards that the graphics process can read.
        /// </summary>
        private static readonly string[] SupportedManufacturers = { "10DE", "1002", "8086" };

        private static readonly ILog LOG = LogManager.GetLogger(typeof(GPUProcessInfoHandler));

        /// <summary>
        /// The vendor id that the graphics process is asked about.
        /// </summary>
        public string RequestedHardwareId { get; set; }

        /// <summary>
        /// The provider that asks the graphics process.
        /// </summary>
        public string RequestedProviderName { get; set; }

        public List<string> GetSupportedManufacturers(HashSet<string> manufacturers)
        {
            return manufacturers.Intersect(SupportedManufacturers).ToList();
        }

        public bool IsSupportedManufacturePresent(HashSet<string> manufacturers)
        {
            return GetSupportedManufacturers(manufacturers).Count > 0;
        }

        public bool TouchpointGPUProcessisRunning()
        {
            return Process.GetProcessesByName(GPU_PROCESS_NAME).Length > 0;
        }

        /// <summary>
        /// False when the graphics process can't be started.
        /// </summary>
        public bool StartGpuProcess(string argument)
        {
            try
            {
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GPU_PROCESS_NAME + ".exe"), argument).Dispose();
                return true;
            }
            catch (Exception ex)
            {
                LOG.Info("Graphics process could not be started: " + ex.Message);
                return false;
            }
        }
    }
}
