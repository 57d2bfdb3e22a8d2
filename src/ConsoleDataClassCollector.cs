using System;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient
{
    /// <summary>
    /// Writes each collected record to standard output as one JSON line, led by its DataClassKey.
    /// </summary>
    internal class ConsoleDataClassCollector : IDataClassCollector
    {
        public void CollectDataClass(DataClass dataClass)
        {
            Write(dataClass.GetType(), JObject.FromObject(dataClass));
        }

        public void Write(Type dataClassType, JObject record)
        {
            record.AddFirst(new JProperty("DataClassKey", dataClassType.GetCustomAttribute<DataClassKeyAttribute>().Key));
            Console.WriteLine(record.ToString(Formatting.None));
        }
    }
}
