using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One monitor reading; readings are reported as statistics of their [GroupBy] groups.
    /// </summary>
    public abstract class MonitorDataClass : DataClass
    {
        public abstract string ClassID { get; }

        public override DateTime DateTime { get; set; }
    }
}
