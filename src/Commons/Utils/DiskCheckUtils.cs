using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Runs the disk tool ETD_GetSMART.exe, which writes the SMART attributes of the machine's
    /// disks into a data folder.
    /// </summary>
    public static class DiskCheckUtils
    {
        private const string EXECUTABLE_NAME = "ETD_GetSMART.exe";
        private const string DATA_FILE_NAME = "SmartAttributes.json";

        /// <summary>
        /// True when the tool in that folder carries an Authenticode signature.
        /// </summary>
        public static bool ExecutableIsSigned(string executableFolder)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(Path.Combine(executableFolder, EXECUTABLE_NAME)) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the tool and reads the attributes that it wrote into dataFolder.
        /// </summary>
        public static HashSet<SmartDiskAttributes> GetData(string dataFolder, string executableFolder)
        {
            var dataFile = Path.Combine(dataFolder, DATA_FILE_NAME);
            Directory.CreateDirectory(dataFolder);
            File.Delete(dataFile);
            var startInfo = new ProcessStartInfo(Path.Combine(executableFolder, EXECUTABLE_NAME), $"\"{dataFolder}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
            return JsonConvert.DeserializeObject<HashSet<SmartDiskAttributes>>(File.ReadAllText(dataFile));
        }
    }
}
