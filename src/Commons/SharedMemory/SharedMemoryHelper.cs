using System;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.SharedMemory
{
    /// <summary>
    /// A named memory map shared with the graphics process; texts in it end with a zero byte.
    /// </summary>
    public class SharedMemoryHelper : IDisposable
    {
        public const string GraphicsTemperatureType = "GraphicsTemperature";
        private const int CAPACITY = 4096;
        private readonly MemoryMappedFile _memory;

        public SharedMemoryHelper(string name)
        {
            _memory = MemoryMappedFile.CreateOrOpen(name, CAPACITY);
        }

        public void CreateOrOpenViewStreamWrite(string text, int offset)
        {
            var bytes = Encoding.UTF8.GetBytes(text + "\0");
            using (var stream = _memory.CreateViewStream(offset, bytes.Length))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The text at the start of the map, read to at most size bytes.
        /// </summary>
        public string CreateOrOpenViewStreamRead(int size)
        {
            var bytes = new byte[size];
            using (var stream = _memory.CreateViewStream(0, size))
            {
                stream.Read(bytes, 0, size);
            }
            return Encoding.UTF8.GetString(bytes).Split('\0')[0];
        }

        public void Dispose() => _memory.Dispose();
    }
}
