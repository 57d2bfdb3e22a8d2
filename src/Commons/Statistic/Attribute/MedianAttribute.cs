/*
 * Reports the median of each group's values under its key, computed by Math.NET's
 * Statistics.Median.
 */
using System.Collections.Generic;
using MathNet.Numerics.Statistics;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    public class MedianAttribute : StatisticAttribute
    {
        public MedianAttribute(string key) : base(key)
        {
        }

        public override double Compute(IEnumerable<double> values) => Statistics.Median(values);
    }
}
