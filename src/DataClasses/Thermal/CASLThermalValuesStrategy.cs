using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Interfaces;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
	/// <summary>
	/// The fetch work is delegated to ThermalCommon.
	/// </summary>
	internal class CASLThermalValuesStrategy : IThermalValuesStrategy
    {
		public byte[] FetchThermalValues(byte commandCode) 
		{ 
			// The command code is passed through unchanged.
			return ThermalCommon.ExecuteCaslThermalDiagnosticCommand(commandCode);
        }
	}
}
