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
                // For "C:\a\b" this checks "C:\a", then "C:\a\b". Levels no longer than the
                // path's root are skipped: the empty first level of "/a/b" or "\a\b", and the
                // server and share of "\\server\share\a", which can't be created.
                int rootLength = Path.GetPathRoot(path).Length;
                for (int index = 1; index <= folders.Length; index++)
                {
                    string createFolder = string.Join(@"\", folders, 0, index);
                    if (createFolder.Length > rootLength && !Directory.Exists(createFolder))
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
