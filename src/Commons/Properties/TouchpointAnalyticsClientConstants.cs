using System;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Properties
{
    public static class TouchpointAnalyticsClientConstants
    {
        /// <summary>
        /// The machine-wide data folder of the service.
        /// </summary>
        public static string CommonDataFolderPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVEVO", "TouchpointAnalyticsClient");
    }
}
