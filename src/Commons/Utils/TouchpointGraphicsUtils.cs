using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicEnums;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Starts the graphics process for a caller and asks it, over the named pipe of the
    /// communication server, for the temperatures of the supported, not blacklisted vendors.
    /// </summary>
    public class TouchpointGraphicsUtils
    {
        private readonly GPUProcessInfoHandler _gpuProcess = new GPUProcessInfoHandler();
        private readonly List<string> _manufacturerIds;
        private readonly string _callerName;
        private readonly ThermalProviderCommunicationServer _server;

        public TouchpointGraphicsUtils(HashSet<string> manufacturers, string callerName, ThermalProviderCommunicationServer server, string[] blackListedManufacturers)
        {
            _manufacturerIds = _gpuProcess.GetSupportedManufacturers(manufacturers).Except(blackListedManufacturers).ToList();
            _callerName = callerName;
            _server = server;
        }

        public void InitiateTouchpointGraphic()
        {
            if (_manufacturerIds.Count > 0 && !_gpuProcess.TouchpointGPUProcessisRunning())
            {
                _gpuProcess.StartGpuProcess(GraphicsInfoUtils.SetArgument(MethodNameEnum.CollectDataViaNamedpipe.ToString(), string.Join(",", _manufacturerIds), _callerName));
            }
        }

        /// <summary>
        /// One JSON list of GraphicsTemperaturesModel per vendor id, null for an id without reply.
        /// </summary>
        public List<string> CollectDataViaNamedpipe()
        {
            if (!_gpuProcess.TouchpointGPUProcessisRunning())
            {
                return new List<string>();
            }
            return _manufacturerIds.Select(id => _server.Request(id)).ToList();
        }

        public void StopGpuProcess()
        {
            foreach (var process in Process.GetProcessesByName(GPUProcessInfoHandler.GPU_PROCESS_NAME))
            {
                process.Kill();
                process.Dispose();
            }
        }
    }
}
