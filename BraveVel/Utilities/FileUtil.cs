using System;
using System.IO;

namespace BraveVel
{
    /// <summary>
    /// The program's folders: the root folder chosen in the settings (Documents\BraveVel by default),
    /// the storage folder (the root ending in a separator) and the settings and temp folders, which do
    /// not depend on the settings.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// the longest recording title, in characters
        /// </summary>
        public const int MaxTitleLength = 64;

        private const string RootFolderKey = "RootFolder";
        private const string AppFolderName = "BraveVel";
        private const int MaxPath = 260;

        /// <summary>
        /// A recording lands at root\yyyy-MM-dd HH-mm-ss\title.mp4, which must stay below MAX_PATH.
        /// </summary>
        private const int MaxRootFolderLength = MaxPath - 1 - (1 + 19 + 1 + MaxTitleLength + 4);

        public static string GetRootFolder()
        {
            return Settings.Get(RootFolderKey, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), AppFolderName));
        }

        public static void SetRootFolder(string path)
        {
            Settings.Set(RootFolderKey, path);
        }

        public static string GetStorageFolder()
        {
            string root = GetRootFolder();
            if (root.EndsWith(Path.DirectorySeparatorChar.ToString()) || root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return root;
            }
            return root + Path.DirectorySeparatorChar;
        }

        public static string GetSettingsFolder()
        {
            return CreateFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppFolderName, "Settings"));
        }

        public static string GetTmpFolder()
        {
            return CreateFolder(Path.Combine(Path.GetTempPath(), AppFolderName));
        }

        /// <summary>
        /// A root folder must be named and short enough for the recordings below it.
        /// </summary>
        public static bool CheckRootFolder(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && path.Length <= MaxRootFolderLength;
        }

        /// <summary>
        /// Writes and deletes a probe file to see whether the folder takes new files.
        /// </summary>
        public static bool HasOperationPermission(string path)
        {
            try
            {
                string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string CreateFolder(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
            return path;
        }
    }
}
