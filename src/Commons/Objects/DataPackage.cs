using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One sample kept as a CSV line: the derived class's public properties in declaration order,
    /// in invariant culture, DateTime in round-trip form. T is the data class the samples are
    /// summarised into.
    /// </summary>
    public abstract class DataPackage<T> where T : DataClass
    {
        protected DataPackage()
        {
        }

        /// <summary>
        /// Fills the properties from one CSV line; skip is set for a blank line or one whose fields
        /// don't fit the properties.
        /// </summary>
        protected DataPackage(string csv, out bool skip)
        {
            var properties = Properties;
            var fields = (csv ?? string.Empty).Split(',');
            skip = string.IsNullOrWhiteSpace(csv) || fields.Length != properties.Length;
            try
            {
                for (var i = 0; !skip && i < properties.Length; i++)
                {
                    var type = properties[i].PropertyType;
                    properties[i].SetValue(this, type == typeof(DateTime)
                        ? DateTime.Parse(fields[i], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                        : Convert.ChangeType(fields[i], type, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                skip = true;
            }
        }

        private PropertyInfo[] Properties => GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.MetadataToken).ToArray();

        /// <summary>
        /// The CSV line, ending with a line break.
        /// </summary>
        public string Serialize()
        {
            return string.Join(",", Properties.Select(p => p.GetValue(this)).Select(value => value is DateTime dateTime
                ? dateTime.ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture))) + Environment.NewLine;
        }
    }
}
