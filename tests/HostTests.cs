/*
 * Checks the web backup's host screens on a folder-backed test phone. The entry point opens its
 * select form and returns that same open form on a second call. The phone browser fills its tree
 * one level at a time as nodes are expanded, writing each node's path into its path box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PriviZo.Mobile.iPhone;
using Xunit;

namespace PriviZo.Functions.WebBackup.Tests
{
    public class HostTests : IDisposable
    {
        private readonly TestPhone phones = new TestPhone();

        public void Dispose()
        {
            phones.Dispose();
        }

        [Fact]
        public void OpeningTheEntryShowsSelectFormWithItsTexts()
        {
            WebBackupEntry entry = new WebBackupEntry(phones.Make("phone"), TestPhone.Resource);

            Form form = entry.Open(null);
            try
            {
                Assert.IsType<SelectForm>(form);
                Assert.True(form.Visible);
                Assert.Equal("Backup", form.Text);
                // A second Open while the form is up returns that form instead of making another.
                Assert.Same(form, entry.Open(null));
            }
            finally
            {
                // The form is closed in finally, so a failed assert leaves no visible form behind.
                form.Close();
            }
        }

        [Fact]
        public void PhoneBrowserLoadsPathsThroughItsTree()
        {
            FolderPhone phone = phones.Make("phone");
            using (iPhoneBrowser browser = new iPhoneBrowser(phone, TestPhone.Resource))
            {
                browser.Show();
                Assert.Equal("Browse the phone", browser.Text);
                TreeNode root = browser.tvwPhone.Nodes[0];

                // Expanding a node loads its children and puts the node's path in the path box.
                root.Expand();
                Assert.Equal("/", browser.txt_Path.Text);
                TreeNode privateNode = root.Nodes["/private"];
                Assert.NotNull(privateNode);

                privateNode.Expand();
                Assert.Equal("/private", browser.txt_Path.Text);
                Assert.Equal(new[] { "/private/var" }, privateNode.Nodes.Cast<TreeNode>().Select(n => n.Name).ToArray());
            }
        }
    }
}
