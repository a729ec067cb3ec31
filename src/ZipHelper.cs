/*
 * Wraps SharpZipLib to test, build and extract zip archives, mostly reporting failure through
 * return values rather than exceptions. The unzip overloads fill in an empty item name, an empty
 * password and null callbacks, then forward to the six-argument form. That form streams entries
 * through ZipInputStream and writes each file under the target folder. It reports copied bytes
 * through ZipProgressReport callbacks, which can stop work through their ref flag. IsInsideFolder
 * checks every entry path before anything is written.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
namespace PriviZo.Functions.WebBackup
{
    public static class ZipHelper
    {
        /// <summary>
        /// Progress callback: total and current are byte counts, text is the entry name, and
        /// setting cancel to true asks the extractor to stop.
        /// </summary>
        public delegate void ZipProgressReport(long total, long current, string text, ref bool cancel);

        /// <summary>
        /// True only when the file exists and opening it and reading the first entry header raise
        /// no exception; any exception yields false, and the stream is closed on every path.
        /// </summary>
        public static bool isZipFile(string zipFile)
        {
            bool canUnzip = false;

            if (!string.IsNullOrEmpty(zipFile) && File.Exists(zipFile))
            {
                ZipInputStream s = null;

                try
                {
                    s = new ZipInputStream(File.OpenRead(zipFile));
                    s.GetNextEntry();
                    canUnzip = true;
                }
                catch{}
                finally
                {
                    if (s != null)
                        s.Close();
                }
            }
            return canUnzip;
        }

        public static bool PackFiles(string zipfile, string sourceDirectory)
        {
            // Packs with an empty password through the three-argument overload.
            return PackFiles(zipfile, sourceDirectory, string.Empty);
        }

        /// <summary>
        /// Zips sourceDirectory recursively into zipfile and keeps empty folders; the empty file
        /// filter passes every file, and any exception is reported as false.
        /// </summary>
        public static bool PackFiles(string zipfile, string sourceDirectory, string password)
        {
            try
            {
                FastZip zipper = new FastZip();
                zipper.Password = password;
                zipper.CreateEmptyDirectories = true;
                zipper.CreateZip(zipfile, sourceDirectory, true, "");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 解压缩
        /// </summary>
        /// <param name="zipfile"></param>
        /// <param name="unzipTo"></param>
        /// <returns>返回解压状态0-失败或取消，1-解压完成，-1-文件无效或已经损坏或密码错误</returns>
        public static int unzip(string zipfile, string unzipTo)
        {
            // An empty zipItem selects extract-all mode in the full overload.
            return unzip(zipfile, string.Empty, unzipTo);
        }

        public static int unzip(string zipfile, string zipItem, string unzipTo)
        {
            return unzip(zipfile, zipItem, unzipTo, string.Empty, null, null);
        }

        public static int unzip(string zipfile, string unzipTo, ZipProgressReport progressCallback, ZipProgressReport itemProgressCallback)
        {
            return unzip(zipfile, unzipTo, string.Empty, progressCallback, itemProgressCallback);
        }

        public static int unzip(string zipfile, string unzipTo, string password, ZipProgressReport progressCallback, ZipProgressReport itemProgressCallback)
        {
            // Forwards with an empty zipItem, so every entry is extracted.
            return unzip(zipfile, string.Empty, unzipTo, password, progressCallback, itemProgressCallback);
        }

        public static int unzip(string zipFile, string zipItem, string unzipTo, string password, ZipProgressReport progressCallback, ZipProgressReport itemProgressCallback)
        {
            // Starts at 1; only a missing file or a cancel set 0, and only an exception sets -1.
            int code = 1;
            long current = 0;
            bool cancel = false;
            bool isExtractAll = string.IsNullOrEmpty(zipItem);
            // Leaves exactly one trailing backslash, e.g. C:\out\\ becomes C:\out\, so entry names
            // can be appended directly.
            unzipTo = unzipTo.TrimEnd('\\') + "\\";

            if (!File.Exists(zipFile))
            {
                code = 0;
                return code;
            }

            // Opened before the try, so a failure to open the file reaches the caller instead of
            // becoming -1.
            ZipInputStream s = new ZipInputStream(File.OpenRead(zipFile));
            try
            {
                if (!string.IsNullOrEmpty(password))
                    s.Password = password;
                // The overall total is the unpacked size of every entry, read from the archive's
                // directory, so it matches the bytes counted across all entries.
                long total = 0;
                // Summed only when an overall callback exists; otherwise total stays 0 and is
                // never reported.
                if (progressCallback != null)
                {
                    using (ZipFile zip = new ZipFile(zipFile))
                    {
                        foreach (ZipEntry entry in zip)
                        {
                            total += entry.Size;
                        }
                    }
                }
                ZipEntry theEntry = null;
                do
                {
                    theEntry = s.GetNextEntry();
                    if (theEntry != null)
                    {
                        string directoryName = unzipTo;
                        string fileName = Path.GetFileName(theEntry.Name);
                        // Names ending in a slash are directory records with an empty file name,
                        // so they write nothing.
                        if (fileName != string.Empty)
                        {
                            // Example: C:\out\ plus ItemSMS/sms.db becomes C:\out\ItemSMS\sms.db
                            // after the slash swap.
                            string filePath = unzipTo + theEntry.Name;
                            filePath = filePath.Replace("/", "\\");
                            // An entry whose full path does not start with the target root is
                            // skipped; continue goes to the loop test, which repeats because
                            // theEntry is non-null.
                            if (!IsInsideFolder(unzipTo, filePath))
                                continue;
                            directoryName = Path.GetDirectoryName(filePath);

                            // The folder is created before the name filter, so in single-item mode
                            // the folders of skipped entries are still created.
                            if (!Directory.Exists(directoryName))
                                Directory.CreateDirectory(directoryName);

                            if(!isExtractAll)
                            {
                                // Only the file-name part is compared, case-insensitively through
                                // lower-casing, so a matching file in any folder qualifies.
                                if (fileName.ToLower() != zipItem.ToLower())
                                {
                                    continue;
                                }
                            }

                            try
                            {
                                bool itemCancel = false;
                                long itemCurrent = 0;
                                using (FileStream fw = File.Create(filePath))
                                {
                                    int size = 2048;
                                    byte[] data = new byte[2048];
                                    while (true)
                                    {
                                        // Copies the current entry's decompressed bytes in
                                        // 2048-byte chunks until Read returns 0 at the end of the
                                        // entry.
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            fw.Write(data, 0, size);

                                            // cancel can only become true inside this callback, so
                                            // without an overall callback the extraction cannot be
                                            // cancelled.
                                            if (progressCallback != null)
                                            {
                                                // current runs across all entries, so it climbs
                                                // toward the archive-wide total.
                                                current += size;
                                                progressCallback(total, current, theEntry.Name, ref cancel);

                                                // Stops this copy; the check after the entry then
                                                // ends the whole extraction with code 0.
                                                if (cancel)
                                                    break;
                                            }
                                            if (itemProgressCallback != null)
                                            {
                                                itemCurrent += size;
                                                itemProgressCallback(theEntry.Size, itemCurrent, theEntry.Name, ref itemCancel);

                                                // Stops only this entry's copy, leaving a partial
                                                // file, and extraction goes on with the next entry.
                                                if (itemCancel)
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    fw.Flush();
                                }
                            }
                            catch (Exception)
                            {
                                //异常1--文件无效或已经损坏或密码错误
                                code = -1;
                                // A read or write failure ends the loop with -1; files already
                                // written stay on disk.
                                break;
                            }
                        }

                        // In single-item mode this is reached only after the matching entry is
                        // written, so the first match ends the scan; if nothing matches, the loop
                        // runs out and the result stays 1.
                        if (!isExtractAll && fileName != string.Empty)
                            break;

                        if (cancel)
                        {
                            //解压被取消
                            code = 0;
                            break;
                        }
                    }
                } while (theEntry != null);
            }
            catch
            {
                //异常1--文件无效或已经损坏或密码错误
                code = -1;
            }
            finally
            {
                s.Close();
            }
            return code;
        }

        /// <summary>
        /// Resolves both paths to full form and requires the entry path to begin with the root,
        /// ignoring case; a path that cannot be resolved counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string root = Path.GetFullPath(folder);
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
