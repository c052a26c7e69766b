// Stand-in for the Crestron SimplSharp file API (Crestron.SimplSharp.CrestronIO): hands on to System.IO.
// Setting: CRESTRON_ROOT names the application root folder (default ./crestron-root), created when missing.
using System;

namespace Crestron.SimplSharp.CrestronIO
{
    public enum FileMode
    {
        Open = 3
    }

    [Flags]
    public enum FileAccess
    {
        ReadWrite = 3
    }

    [Flags]
    public enum FileShare
    {
        None = 0
    }

    public class IOException : Exception
    {
        public IOException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class Directory
    {
        /// <summary>
        /// The folder CRESTRON_ROOT names, or crestron-root under the current directory; created
        /// when missing.
        /// </summary>
        public static string GetApplicationRootDirectory()
        {
            var root = Environment.GetEnvironmentVariable("CRESTRON_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "crestron-root");
            }
            root = System.IO.Path.GetFullPath(root);
            System.IO.Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>
        /// The program's own folder is the root folder here.
        /// </summary>
        public static string GetApplicationDirectory()
        {
            return GetApplicationRootDirectory();
        }

        public static void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }

        public static bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public static string[] GetFiles(string path, string searchPattern)
        {
            return System.IO.Directory.GetFiles(path, searchPattern);
        }
    }

    public static class Path
    {
        public static string Combine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }

        public static string GetDirectoryName(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }
    }

    public class DirectoryInfo
    {
        private readonly System.IO.DirectoryInfo _info;

        public DirectoryInfo(string path)
        {
            _info = new System.IO.DirectoryInfo(path);
        }

        public FileInfo[] GetFiles(string searchPattern)
        {
            return Array.ConvertAll(_info.GetFiles(searchPattern), f => new FileInfo(f.FullName));
        }
    }

    public class FileInfo
    {
        private readonly System.IO.FileInfo _info;

        public FileInfo(string path)
        {
            _info = new System.IO.FileInfo(path);
        }

        public string Name
        {
            get { return _info.Name; }
        }

        public DateTime LastWriteTime
        {
            get { return _info.LastWriteTime; }
        }

        /// <summary>
        /// A file that can't be opened as asked (for instance one in use) throws this namespace's
        /// IOException.
        /// </summary>
        public System.IO.FileStream Open(FileMode mode, FileAccess access, FileShare share)
        {
            try
            {
                // Hands back System.IO's FileStream, whereas Crestron's FileInfo.Open returns the
                // FileStream type of its own CrestronIO namespace.
                return _info.Open((System.IO.FileMode)mode, (System.IO.FileAccess)access, (System.IO.FileShare)share);
            }
            catch (System.IO.IOException ex)
            {
                throw new IOException(ex.Message, ex);
            }
        }

        public void Delete()
        {
            _info.Delete();
        }
    }
}
