using System;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class FileSystemUtils
    {
        /// <summary>
        /// Deletes the directory if it exists; with ignoreErrors a failure is swallowed.
        /// </summary>
        public static void DirectoryDelete(DirectoryInfo directory, bool recursive, bool ignoreErrors)
        {
            try
            {
                directory.Refresh();
                if (directory.Exists)
                {
                    directory.Delete(recursive);
                }
            }
            catch (Exception) when (ignoreErrors)
            {
            }
        }
    }
}
