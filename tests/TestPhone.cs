/*
 * Builds throwaway sample phones for the sync tests. Each TestPhone owns a fresh temporary work
 * folder. Make runs the phone script into a named subfolder and wraps the result in a FolderPhone,
 * Folder creates backup folders beside it, and Dispose deletes everything.
 */
using System;
using System.Diagnostics;
using System.IO;
using PriviZo.Mobile.iPhone;
using PriviZo.Windows.Forms;

// The tests drive WinForms forms, which belong to one thread at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PriviZo.Functions.WebBackup.Tests
{
    /// <summary>
    /// Sample phones built by stubs/phone/make-phone.sh in a work folder of the test's own.
    /// </summary>
    public class TestPhone : IDisposable
    {
        public static readonly ResourceInterface Resource = new FileResource();

        /// <summary>
        /// A new Guid per instance keeps folders left over from other runs out of the way.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "webbackup-" + Guid.NewGuid());

        public TestPhone()
        {
            Directory.CreateDirectory(Work);
        }

        public FolderPhone Make(string name, int version = 400)
        {
            // The script is found four levels above the test binary folder, so this depends on the
            // build output layout.
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/phone/make-phone.sh"));
            string folder = Path.Combine(Work, name);
            using (Process bash = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" \"" + folder + "\" " + version) { UseShellExecute = false }))
            {
                bash.WaitForExit();
                // A failing script throws instead of handing back a half-built phone.
                if (bash.ExitCode != 0)
                {
                    throw new InvalidOperationException("make-phone.sh failed");
                }
            }
            return new FolderPhone(folder, version, "iPhone3,1");
        }

        public string Folder(string name)
        {
            string folder = Path.Combine(Work, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            Directory.Delete(Work, true);
        }
    }
}
