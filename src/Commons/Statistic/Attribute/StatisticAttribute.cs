using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    /// <summary>
    /// A figure reported for a property over each group, under its key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class StatisticAttribute : System.Attribute
    {
        protected StatisticAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public abstract double Compute(IEnumerable<double> values);
    }
}
