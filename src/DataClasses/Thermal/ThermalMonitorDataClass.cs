/*
 * Aggregatable thermal sample registered as data class 7.46. It has four string properties marked
 * GroupBy, and ThermalValue carries Mean, Median and quartile attributes with keys "5" to "8",
 * while SamplePointsActual is written under key "9".
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    [DataClassKey("7.46")]
    public class ThermalMonitorDataClass : MonitorDataClass
    {
        public override string ClassVersion
        {
            get { return "1.2"; }
        }

        /// <summary>
        /// Returns the same key as the DataClassKey attribute on this class.
        /// </summary>
        public override string ClassID
        {
            get { return "7.46"; }
        }

        [GroupBy]
        [JsonProperty("1")]
        public string MonitorGroup { get; set; }

        [GroupBy]
        [JsonProperty("2")]
        public string ThermalType { get; set; }

        [GroupBy]
        [JsonProperty("3")]
        public string ThermalName { get; set; }

        [GroupBy]
        [JsonProperty("4")]
        public string DataSource { get; set; }

        /// <summary>
        /// ThermalValue has no JsonProperty of its own, so its keys come only from the statistic
        /// attributes.
        /// </summary>
        [Mean("5")]
        [Median("6")]
        [FirstQuartile("7")]
        [ThirdQuartile("8")]
        public long ThermalValue { get; set; }

        [JsonProperty("9")]
        public int SamplePointsActual { get; set; }

        /// <summary>
        /// Unlike ThermalDataClass, equality also covers the measured value and the sample count,
        /// but not the DateTime that ThermalMonitor sets.
        /// </summary>
        protected bool Equals(ThermalMonitorDataClass other)
        {
            return string.Equals(MonitorGroup, other.MonitorGroup)
                && string.Equals(ThermalType, other.ThermalType)
                && string.Equals(ThermalName, other.ThermalName)
                && string.Equals(DataSource, other.DataSource)
                && ThermalValue.Equals(other.ThermalValue)
                && SamplePointsActual.Equals(other.SamplePointsActual);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ThermalMonitorDataClass)obj);
        }

        /// <summary>
        /// Null and empty strings both hash to 0. An empty and a null string are unequal under
        /// Equals yet hash alike, which the hash contract allows.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (!string.IsNullOrEmpty(MonitorGroup) ? MonitorGroup.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(MonitorGroup) ? MonitorGroup.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(ThermalType) ? ThermalType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(ThermalName) ? ThermalName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(DataSource) ? DataSource.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ThermalValue.GetHashCode();
                hashCode = (hashCode * 397) ^ SamplePointsActual.GetHashCode();
                return hashCode;
            }
        }
    }
}
