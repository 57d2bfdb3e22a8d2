using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// The service's JSON settings file, shipped beside the program and read on each call.
    /// </summary>
    public class TaConfigurationFile
    {
        public static TaConfigurationFile Instance { get; } = new TaConfigurationFile();

        public string FilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaConfiguration.json");

        /// <summary>
        /// The section at the dotted path, for example "providers.Thermal"; default (null) when the
        /// section is absent.
        /// </summary>
        public T ReadObject<T>(string path)
        {
            var section = JObject.Parse(File.ReadAllText(FilePath)).SelectToken(path);
            return section == null ? default(T) : section.ToObject<T>();
        }

        public List<T> ReadList<T>(string path)
        {
            return ReadObject<List<T>>(path);
        }
    }
}
