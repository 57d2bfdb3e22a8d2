using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Work that the service runs for a provider between its collections.
    /// </summary>
    public interface IProviderServiceModule
    {
        string Name { get; }

        void Setup(Provider mainProvider);

        void Run();

        void Close();
    }
}
