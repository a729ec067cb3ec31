using System;
using System.Collections.Generic;
using System.IO;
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
            ZipHelper.ZipProgressReport progress = delegate(long total, long current, string text, ref bool cancel) { reported.Add(text); };
            Assert.Equal(1, ZipHelper.unzip(zip, target, progress, null));

            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal(5000, new FileInfo(Path.Combine(target, "sub", "b.bin")).Length);
            Assert.Contains("sub/b.bin", reported);
        }

        [Fact]
        public void IsZipFileRefusesOtherFiles()
        {
            Directory.CreateDirectory(work);
            string text = Path.Combine(work, "notes.txt");
            File.WriteAllText(text, "not a zip file at all");

            Assert.False(ZipHelper.isZipFile(text));
            Assert.False(ZipHelper.isZipFile(Path.Combine(work, "missing.zip")));
        }
    }
}
