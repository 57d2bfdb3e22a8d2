using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Interfaces;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
	/// <summary>
	/// CASL transport. Yields null when CASL is absent or the command fails.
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
