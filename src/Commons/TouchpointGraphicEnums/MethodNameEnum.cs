namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicEnums
{
    /// <summary>
    /// What the graphics process is started for: answering through shared memory or through the
    /// named pipe of ThermalProviderCommunicationServer.
    /// </summary>
    public enum MethodNameEnum
    {
        CollectDataObject,
        CollectDataViaNamedpipe
    }
}
