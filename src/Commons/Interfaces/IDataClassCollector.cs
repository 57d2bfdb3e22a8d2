using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Takes the records that providers collect.
    /// </summary>
    public interface IDataClassCollector
    {
        void CollectDataClass(DataClass dataClass);
    }
}
