namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    /// <summary>
    /// One graphics card's temperature, as the graphics process reports it in JSON.
    /// </summary>
    public class GraphicsTemperaturesModel
    {
        public string ManufacturerId { get; set; }

        public string GraphicsName { get; set; }

        public int GPUTemperatures { get; set; }
    }
}
