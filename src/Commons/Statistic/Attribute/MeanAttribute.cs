/*
 * Reports the arithmetic mean of each group's values under its key, computed by Math.NET's
 * Statistics.Mean.
 */
using System.Collections.Generic;
using MathNet.Numerics.Statistics;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    public class MeanAttribute : StatisticAttribute
    {
        public MeanAttribute(string key) : base(key)
        {
        }

        public override double Compute(IEnumerable<double> values) => Statistics.Mean(values);
    }
}
