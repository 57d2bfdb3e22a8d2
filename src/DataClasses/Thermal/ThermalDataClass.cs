/*
 * Serializable record of one thermal reading holding type, name, state and source under JSON keys
 * "1" to "4", registered as data class 7.17.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    [DataClassKey("7.17")]
    public class ThermalDataClass : DataClass
    {
        public override string ClassVersion
        {
            get { return "1.2"; }
        }

        public override DateTime DateTime { get; set; }

        [JsonProperty("1")]
        public string ThermalType { get; set; }

        [JsonProperty("2")]
        public string ThermalName { get; set; }

        [JsonProperty("3")]
        public long ThermalState { get; set; }

        [JsonProperty("4")]
        public string Source { get; set; }

        public override string ToString()
        {
            return $"{ClassVersion}, {DateTime}, {ThermalType}, {ThermalName}, {ThermalState}, {Source}";
        }

        /// <summary>
        /// Compares only the four payload properties, so two readings taken at different times with
        /// the same values are equal.
        /// </summary>
        protected bool Equals(ThermalDataClass other)
        {
            return string.Equals(ThermalType, other.ThermalType) && string.Equals(ThermalName, other.ThermalName) && ThermalState == other.ThermalState && string.Equals(Source, other.Source);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((ThermalDataClass)obj);
        }

        /// <summary>
        /// Hashes the same four properties that Equals compares. Each one is folded in by
        /// multiplying by 397 and applying XOR, and a null string contributes 0. Unchecked lets the
        /// multiplication wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (ThermalType != null ? ThermalType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ThermalName != null ? ThermalName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ThermalState.GetHashCode();
                hashCode = (hashCode * 397) ^ (Source != null ? Source.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
