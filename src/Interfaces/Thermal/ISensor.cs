/*
 * Sensor contract combining one reading's name, temperature, card serial and source with Open,
 * Close and a GPU fetch returning further sensors.
 */
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal
{
    interface ISensor
    {
        string Name { get; set; }

        double TempValue { get; set; }

        string GraphicsCardSN { get; set; }

        string Source { get; set; }

        void Open();

        void Close();

        List<ISensor> FetchGPUThermalTempData();
    }
}
