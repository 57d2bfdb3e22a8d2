using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    /// <summary>
    /// Marks a property of the grouping key: readings that share every such value form one group.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GroupByAttribute : System.Attribute
    {
    }
}
