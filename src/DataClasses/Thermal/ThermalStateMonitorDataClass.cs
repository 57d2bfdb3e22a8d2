/*
 * Record for one thermal type registered as data class 7.73. It holds the first state value with
 * its minimum, maximum, standard deviation, median and quartiles, three further state values,
 * start and end times, and a sample count. All of these go under numeric JSON keys "1" to "14".
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    [DataClassKey("7.73")]
    public class ThermalStateMonitorDataClass : DataClass
    {
        public override string ClassVersion
        {
            get { return "1.0"; }
        }

        public override DateTime DateTime { get; set; }

        [JsonProperty("1")]
        public string ThermalType { get; set; }

        [JsonProperty("2")]
        public double ThermalState1 { get; set; }

        [JsonProperty("3")]
        public double MinThermalState1 { get; set; }

        [JsonProperty("4")]
        public double MaxThermalState1 { get; set; }

        [JsonProperty("5")]
        public double StdDevThermalState1 { get; set; }

        [JsonProperty("6")]
        public double MedianThermalState1 { get; set; }

        [JsonProperty("7")]
        public double FirstQuartileThermalState1 { get; set; }

        [JsonProperty("8")]
        public double ThirdQuartileThermalState1 { get; set; }

        [JsonProperty("9")]
        public double ThermalState2 { get; set; }

        [JsonProperty("10")]
        public double ThermalState3 { get; set; }

        [JsonProperty("11")]
        public double ThermalState4 { get; set; }

        /// <summary>
        /// StartTime and EndTime are written through the project's
        /// TouchpointAnalyticsClientDateTimeConverter rather than Json.NET's default date handling.
        /// </summary>
        [JsonProperty("12")]
        [JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime StartTime { get; set; }

        [JsonProperty("13")]
        [JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime EndTime { get; set; }

        [JsonProperty("14")]
        public int SamplePointsActual { get; set; }

        /// <summary>
        /// Compares every payload property, including StartTime and EndTime, but not the inherited
        /// DateTime. Doubles are compared with ==, so two distinct records holding NaN in any state
        /// field never compare equal.
        /// </summary>
        protected bool Equals(ThermalStateMonitorDataClass other)
        {
            return ThermalState1 == other.ThermalState1 && MinThermalState1 == other.MinThermalState1 && MaxThermalState1 == other.MaxThermalState1 && StdDevThermalState1 == other.StdDevThermalState1 && MedianThermalState1 == other.MedianThermalState1 && FirstQuartileThermalState1 == other.FirstQuartileThermalState1 && ThirdQuartileThermalState1 == other.ThirdQuartileThermalState1 && ThermalState2 == other.ThermalState2 && ThermalState3 == other.ThermalState3 && ThermalState4 == other.ThermalState4 && string.Equals(ThermalType, other.ThermalType) && StartTime == other.StartTime && EndTime == other.EndTime && SamplePointsActual == other.SamplePointsActual;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ThermalStateMonitorDataClass)obj);
        }

        /// <summary>
        /// Hashes the same fields Equals compares, in the same order, by multiplying by 397 and
        /// applying XOR. Unchecked lets the product wrap instead of throwing, and a null
        /// ThermalType contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = ThermalState1.GetHashCode();
                hashCode = (hashCode * 397) ^ MinThermalState1.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxThermalState1.GetHashCode();
                hashCode = (hashCode * 397) ^ StdDevThermalState1.GetHashCode();
                hashCode = (hashCode * 397) ^ MedianThermalState1.GetHashCode();
                hashCode = (hashCode * 397) ^ FirstQuartileThermalState1.GetHashCode();
                hashCode = (hashCode * 397) ^ ThirdQuartileThermalState1.GetHashCode();
                hashCode = (hashCode * 397) ^ ThermalState2.GetHashCode();
                hashCode = (hashCode * 397) ^ ThermalState3.GetHashCode();
                hashCode = (hashCode * 397) ^ ThermalState4.GetHashCode();
                hashCode = (hashCode * 397) ^ (ThermalType != null ? ThermalType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ StartTime.GetHashCode();
                hashCode = (hashCode * 397) ^ EndTime.GetHashCode();
                hashCode = (hashCode * 397) ^ SamplePointsActual.GetHashCode();
                return hashCode;
            }
        }
    }
}
