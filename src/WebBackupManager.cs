using System;
using System.IO;
using PriviZo.Functions.WebBackup.Properties;

namespace PriviZo.Functions.WebBackup
{
    public static class WebBackupManager
    {
        /// <summary>
        /// Creates each missing folder along the path, one level at a time, after turning "/" into
        /// "\". Returns whether the path exists; any exception, a null path included, gives false.
        /// </summary>
        public static bool CreateFolder(string path)
        {
            try
            {
                string[] folders = path.Replace("/", @"\").Split('\\');
                // For "C:\a\b" this checks "C:", then "C:\a", then "C:\a\b".
                // A full path such as "/a/b" has an empty first level, which is skipped.
                for (int index = 1; index <= folders.Length; index++)
                {
                    string createFolder = string.Join(@"\", folders, 0, index);
                    if (createFolder.Length > 0 && !Directory.Exists(createFolder))
                    {
                        Directory.CreateDirectory(createFolder);
                    }
                }

                return Directory.Exists(path);
            }
            catch
            {
                return false;
            }
        }
    }
}
