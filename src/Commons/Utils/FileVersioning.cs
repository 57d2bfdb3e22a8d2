using System.Collections.Generic;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Keeps the directories that providers are done with until the collected records are written,
    /// then deletes them.
    /// </summary>
    public class FileVersioning
    {
        public static FileVersioning Instance { get; } = new FileVersioning();

        private readonly List<DirectoryInfo> _scheduledDirectories = new List<DirectoryInfo>();

        public void ScheduleDirectoryForDeletion(DirectoryInfo directory)
        {
            _scheduledDirectories.Add(directory);
        }

        public void DeleteScheduledDirectories()
        {
            foreach (var directory in _scheduledDirectories)
            {
                FileSystemUtils.DirectoryDelete(directory, true, true);
            }
            _scheduledDirectories.Clear();
        }
    }
}
