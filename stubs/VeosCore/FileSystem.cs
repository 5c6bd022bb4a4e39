// Stand-in for the missing torneTec.Veos.Libraries.VeosCore library: only the members ComponentFoundation uses.
using System;
using System.Diagnostics;
using System.IO;

namespace torneTec.Veos.Libraries.VeosCore.FileSystem
{
    /// <summary>
    /// Gives access to a directory by its path.
    /// </summary>
    public interface IDirectoryAccess
    {
        string FullPath { get; }
    }

    public class DirectoryAccess : IDirectoryAccess
    {
        public DirectoryAccess(string path)
        {
            this.FullPath = Path.GetFullPath(path);
        }

        public string FullPath { get; }
    }

    public static class DirectoryHelper
    {
        /// <summary>
        /// Creates the directory when it is missing; a failure is thrown, or only traced when
        /// <paramref name="throwOnError"/> is false.
        /// </summary>
        public static void CreateIfNotExists(IDirectoryAccess directory, bool throwOnError)
        {
            try
            {
                Directory.CreateDirectory(directory.FullPath);
            }
            catch (Exception ex) when (!throwOnError)
            {
                FileSystemHelper.LogFilesystemAccessException(ex);
            }
        }
    }

    public static class FileSystemHelper
    {
        public static void LogFilesystemAccessException(Exception exception)
        {
            Trace.WriteLine(exception);
        }
    }
}
