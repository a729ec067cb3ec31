/*
 * Checks that WebBackupManager.CreateFolder creates three missing nested folders inside a
 * TestPhone work folder, which disposal then deletes.
 */
using System.IO;
using Xunit;

namespace PriviZo.Functions.WebBackup.Tests
{
    public class WebBackupManagerTests
    {
        [Fact]
        public void CreateFolderMakesAFullPathLevelByLevel()
        {
            using (TestPhone phones = new TestPhone())
            {
                string path = Path.Combine(phones.Work, "a", "b", "c");

                Assert.True(WebBackupManager.CreateFolder(path));
                Assert.True(Directory.Exists(path));
            }
        }
    }
}
