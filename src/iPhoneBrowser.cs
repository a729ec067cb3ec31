/*
 * Modal dialog for picking a path on a connected device by browsing a lazily loaded tree.
 * InitControls seeds a root node keyed "/" with a placeholder child. Selecting or expanding a node
 * runs LoadSubNodes, which asks ndMobile for that node's directories and files and replaces its
 * children. Each node's Name holds its full device path, which is shown in txt_Path; OK copies
 * that text into iPath, and ShownDialog returns it along with the dialog result.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using PriviZo.Mobile.iPhone;
using PriviZo.Windows.Forms;
using System.Collections.Generic;

namespace PriviZo.Functions.WebBackup
{
    public partial class iPhoneBrowser : ndGuiBaseForm
    {
        private iPhoneInterface ndMobile;
        /// <summary>
        /// Set only by btn_Ok_Click, so it stays empty unless OK accepted a non-empty path.
        /// </summary>
        private string iPath = string.Empty;
        /// <summary>
        /// ndResource is a field of the base form; it supplies the localized strings for
        /// SetInterface and the message in btn_Ok_Click.
        /// </summary>
        public iPhoneBrowser(iPhoneInterface iPhone,ResourceInterface iResource)
        {
            ndMobile = iPhone;
            ndResource = iResource;
            InitializeComponent();
        }

        protected override void InitControls()
        {
            base.InitControls();
            tvwPhone.Nodes.Clear();
            TreeNode node = tvwPhone.Nodes.Add("/", "iPhone", 0, 0);
            // The placeholder makes the root show an expander before anything is fetched; its GUID
            // key cannot clash with the path keys that real nodes use.
            node.Nodes.Add(Guid.NewGuid().ToString(), "opening...", 1, 1);
            tvwPhone.SelectedNode = node;
        }

        protected override void SetSkinInterface()
        {
            base.SetSkinInterface();
            SetBottomButtonSkin(btn_exit);
            SetBottomButtonSkin(btn_Ok);
        }

        protected override void SetInterface()
        {
            base.SetInterface();
            this.Text = ndResource.Language.GetString("iPhoneBrowser.Text");
            btn_Ok.Text = ndResource.Language.GetString("Common.Button.OK");
            btn_exit.Text = ndResource.Language.GetString("Common.Button.Exit");
        }

        /// <summary>
        /// Both listings are fetched before the node is cleared, so if a device call throws, the
        /// empty catch leaves the old children, placeholder included, in place. A null or
        /// disconnected device changes nothing. If both lists are empty, the node ends up with no
        /// children. Only folders with subdirectories get a placeholder, so a folder holding only
        /// files shows no expander and loads when it is selected.
        /// </summary>
        private void LoadSubNodes(TreeNode node)
        {
            try
            {
                if (ndMobile != null && ndMobile.IsConnected)
                {
                    List<string> folders = GetiPhoneDirectoryList(node.Name);
                    List<string> files = GetiPhoneFileList(node.Name);

                    node.Nodes.Clear();

                    if (folders.Count > 0 || files.Count > 0)
                    {
                        TreeNode fnode;
                        foreach (string folder in folders)
                        {
                            fnode = node.Nodes.Add(folder, GetPathTarget(folder), 1, 2);
                            if (ndMobile.HasDirectories(folder, new string[0]))
                            {
                                fnode.Nodes.Add(Guid.NewGuid().ToString(), "opening...", 1, 1);
                            }
                        }

                        foreach (string file in files)
                        {
                            node.Nodes.Add(file, GetPathTarget(file), 3, 3);
                        }
                    }
                }
            }
            catch
            { 
            }
        }

        private string GetPathTarget(string path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                // The root is returned as is, because trimming the slash would leave an empty
                // name.
                if (path == "/")
                {
                    return path;
                }
                try
                {
                    // For "/Media/DCIM/", trimming gives "/Media/DCIM" and GetFileName returns
                    // "DCIM"; trailing backslashes are stripped too.
                    string newPath = path.Trim().TrimEnd('\\');
                    return System.IO.Path.GetFileName(newPath.TrimEnd('/'));
                }
                catch
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        private List<string> GetiPhoneFileList(string path)
        {
            List<string> results = new List<string>();
           
            string[] files= ndMobile.GetFiles(path);
            if (files != null && files.Length > 0)
            {
                foreach (string file in files)
                {
                    // Joins with exactly one slash: "/" and "Media" give "/Media", while "/Media"
                    // and "DCIM" give "/Media/DCIM"; a null or empty listing yields an empty list.
                    results.Add(path + (path.EndsWith("/") ? "" : "/") + file);
                }
            }
            return results;
        }

        private List<string> GetiPhoneDirectoryList(string path)
        {
            List<string> results = new List<string>();

            string[] directories = ndMobile.GetDirectories(path);
            if (directories != null && directories.Length > 0)
            {
                foreach (string dir in directories)
                {
                    // Same joining rule as GetiPhoneFileList.
                    results.Add(path + (path.EndsWith("/") ? "" : "/")  + dir);
                }
            }
            return results;
        }

       

        private void tvwPhone_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node == null)
            {
                return;
            }
            // A collapsed node with children is only expanded here, and tvwPhone_AfterExpand then
            // does the loading, so the device is not queried twice.
            if (e.Node.Nodes.Count > 0 && !e.Node.IsExpanded)
            {
                e.Node.Expand();
                return;
            }
            // Lets pending UI messages run before the device call; BeginUpdate and EndUpdate keep
            // the tree from redrawing while children are replaced.
            Application.DoEvents();
            tvwPhone.BeginUpdate();
            LoadSubNodes(e.Node);
            tvwPhone.EndUpdate();
            txt_Path.Text = e.Node.Name;
        }

        private void tvwPhone_AfterExpand(object sender, TreeViewEventArgs e)
        {
            if (tvwPhone.SelectedNode == null)
            {
                return;
            }

            Application.DoEvents();
            tvwPhone.BeginUpdate();
            LoadSubNodes(e.Node);
            tvwPhone.EndUpdate();
            txt_Path.Text = e.Node.Name;
        }

        private void btn_Ok_Click(object sender, EventArgs e)
        {
            iPath = txt_Path.Text.Trim();
            if (iPath == string.Empty)
            {
                MessageBox.Show(ndResource.Language.GetString("Restore.Message.NoPath"), ndResource.Language.GetString("Common.Message.Info"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);                
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btn_exit_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// path is assigned first because it is an out parameter; iPath is read after ShowDialog
        /// returns and before the using block disposes the form.
        /// </summary>
        public static DialogResult ShownDialog(IWin32Window owner, iPhoneInterface iPhone,ResourceInterface iResource,
            out string path)
        {
            path = string.Empty;
            using (iPhoneBrowser brwIPhone = new iPhoneBrowser(iPhone,iResource))
            {
                DialogResult result = brwIPhone.ShowDialog(owner);
                path = brwIPhone.iPath;
                return result;
            }
        }

        private void txt_Path_TextChanged(object sender, EventArgs e)
        {

        }
    }
}
