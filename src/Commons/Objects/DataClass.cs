using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One collected record; its [DataClassKey] names the kind of record.
    /// </summary>
    public abstract class DataClass
    {
        public abstract string ClassVersion { get; }

        public abstract DateTime DateTime { get; set; }
    }
}
