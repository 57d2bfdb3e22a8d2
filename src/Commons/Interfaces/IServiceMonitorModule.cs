namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// A monitor that the service samples; each Run returns that sample's readings.
    /// </summary>
    public interface IServiceMonitorModule<T>
    {
        void Setup();

        T Run();

        void Close();
    }
}
