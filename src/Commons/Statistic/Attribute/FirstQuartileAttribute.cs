/*
 * Reports the lower quartile of each group's values under its key, computed by Math.NET's
 * Statistics.LowerQuartile.
 */
using System.Collections.Generic;
using MathNet.Numerics.Statistics;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    public class FirstQuartileAttribute : StatisticAttribute
    {
        public FirstQuartileAttribute(string key) : base(key)
        {
        }

        public override double Compute(IEnumerable<double> values) => Statistics.LowerQuartile(values);
    }
}
