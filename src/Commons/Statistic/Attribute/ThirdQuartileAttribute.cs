/*
 * Reports the upper quartile of each group's values under its key, computed by Math.NET's
 * Statistics.UpperQuartile.
 */
using System.Collections.Generic;
using MathNet.Numerics.Statistics;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    public class ThirdQuartileAttribute : StatisticAttribute
    {
        public ThirdQuartileAttribute(string key) : base(key)
        {
        }

        public override double Compute(IEnumerable<double> values) => Statistics.UpperQuartile(values);
    }
}
