using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic
{
    /// <summary>
    /// Reports monitor readings as statistics of their groups.
    /// </summary>
    public static class StatisticAggregator
    {
        /// <summary>
        /// One JSON object per group of readings with equal [GroupBy] values: the group's first
        /// reading with SamplePointsActual set to the group's count, where each property with
        /// statistic attributes is replaced by those figures under their keys.
        /// </summary>
        public static List<JObject> Aggregate<T>(IEnumerable<T> readings) where T : MonitorDataClass
        {
            var properties = typeof(T).GetProperties();
            var groupBy = properties.Where(p => p.IsDefined(typeof(GroupByAttribute))).ToList();
            var result = new List<JObject>();
            foreach (var group in readings.GroupBy(r => JsonConvert.SerializeObject(groupBy.Select(p => p.GetValue(r)))))
            {
                var first = group.First();
                typeof(T).GetProperty("SamplePointsActual")?.SetValue(first, group.Count());
                var statistics = JObject.FromObject(first);
                foreach (var property in properties.Where(p => p.IsDefined(typeof(StatisticAttribute))))
                {
                    var values = group.Select(r => Convert.ToDouble(property.GetValue(r))).ToList();
                    statistics.Remove(property.Name);
                    foreach (var statistic in property.GetCustomAttributes<StatisticAttribute>())
                    {
                        statistics[statistic.Key] = statistic.Compute(values);
                    }
                }
                result.Add(statistics);
            }
            return result;
        }
    }
}
