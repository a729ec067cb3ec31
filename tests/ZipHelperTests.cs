/*
 * Tests ZipHelper on real files in a unique temporary folder: packing a tree and unzipping it back
 * with progress, failing on an entry whose compressed bytes were altered, and rejecting files that
 * are not zip archives. Each test creates the folder itself, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PriviZo.Functions.WebBackup.Tests
{
    public class ZipHelperTests : IDisposable
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), "ziptest-" + Guid.NewGuid());

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        [Fact]
        public void PackFilesThenUnzipGivesTheSameFiles()
        {
            string source = Path.Combine(work, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            Directory.CreateDirectory(Path.Combine(source, "empty"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            File.WriteAllBytes(Path.Combine(source, "sub", "b.bin"), new byte[5000]);
            string zip = Path.Combine(work, "backup.zip");

            Assert.True(ZipHelper.PackFiles(zip, source));
            Assert.True(ZipHelper.isZipFile(zip));

            string target = Path.Combine(work, "target");
            Directory.CreateDirectory(target);
            List<string> reported = new List<string>();
            List<long[]> steps = new List<long[]>();
            // The delegate records every report; it never sets cancel, so extraction runs to the
            // end.
            ZipHelper.ZipProgressReport progress = delegate(long total, long current, string text, ref bool cancel)
            {
                reported.Add(text);
                steps.Add(new[] { total, current });
            };
            // unzip returns 1 on success here and -1 for the damaged archive further down.
            Assert.Equal(1, ZipHelper.unzip(zip, target, progress, null));

            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal(5000, new FileInfo(Path.Combine(target, "sub", "b.bin")).Length);
            Assert.Contains("sub/b.bin", reported);
            // The overall progress counts up to the size of every file together.
            Assert.All(steps, step => Assert.Equal(5005, step[0]));
            // The total is 5005: the five bytes of "first" plus the 5000-byte file, and the last
            // report reaches it.
            Assert.Equal(5005, steps[steps.Count - 1][1]);
        }

        [Fact]
        public void UnzipOfAnEntryWithDamagedDataFails()
        {
            string source = Path.Combine(work, "source");
            Directory.CreateDirectory(source);
            // Two thousand joined numbers give the entry enough compressed data that bytes 10 to
            // 19 past its start fall inside it.
            File.WriteAllText(Path.Combine(source, "a.txt"), string.Join(",", Enumerable.Range(0, 2000)));
            string zip = Path.Combine(work, "backup.zip");
            Assert.True(ZipHelper.PackFiles(zip, source));
            DamageFirstEntry(zip);

            Assert.Equal(-1, ZipHelper.unzip(zip, Path.Combine(work, "target")));
        }

        /// <summary>
        /// Flips ten bytes of the first entry's compressed data, which starts after the local
        /// header, its name and its extra field.
        /// </summary>
        internal static void DamageFirstEntry(string zip)
        {
            byte[] bytes = File.ReadAllBytes(zip);
            // The local header is 30 bytes, with the name length at offset 26 and the extra-field
            // length at 28. For a.txt with no extra field the data would start at 35, and bytes 45
            // to 54 would be flipped.
            int data = 30 + BitConverter.ToUInt16(bytes, 26) + BitConverter.ToUInt16(bytes, 28);
            for (int i = data + 10; i < data + 20; i++)
            {
                bytes[i] ^= 0x55;
            }
            File.WriteAllBytes(zip, bytes);
        }

        [Fact]
        public void IsZipFileRefusesOtherFiles()
        {
            Directory.CreateDirectory(work);
            string text = Path.Combine(work, "notes.txt");
            File.WriteAllText(text, "not a zip file at all");

            Assert.False(ZipHelper.isZipFile(text));
            // A missing path also gives false rather than an exception.
            Assert.False(ZipHelper.isZipFile(Path.Combine(work, "missing.zip")));
        }
    }
}
