/*
 * Registers the web backup function with the host. The function opens SelectForm, allows a single
 * instance, requires a connected device, and supplies its text, info, icon and needed DLLs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PriviZo.Mobile.iPhone;
using PriviZo.Windows.Forms;

namespace PriviZo.Functions.WebBackup
{
    class WebBackupEntry:ndFunInterface
    {
        /// <summary>
        /// ndMobile and ndResource are inherited from ndFunInterface; the constructor only stores
        /// the two arguments in them.
        /// </summary>
        public WebBackupEntry(iPhoneInterface iphone, ResourceInterface iResource) {
            ndMobile = iphone;
            ndResource = iResource;
        }
        protected override Type TargetForm
        {
            get { return typeof(SelectForm); }
        }

        public override bool SingleInstance
        {
            get
            {
                return true;
            }
        }

        public override bool Model
        {
            get
            {
                return false;
            }
        }

        public override string FunctionText
        {
            get { return "WebBackup.Text"; }
        }
        public override string FunctionInfo
        {
            get { return "WebBackup.Info"; }
        }
        public override Image FunctionIcon
        {
            get
            {
                return Properties.Resources.icon_Backup;
            }
        }
        public override string[] DependDlls
        {
            get
            {
                // Relative paths of the two libraries that this function lists as its
                // dependencies.
                return new string[] { @"Dlls\WebBackup.dll", @"Dlls\ndPDI.dll" };
            }
        }
        public override bool CheckiPhoneConnected
        {
            get
            {
                return true;
            }
        }    
    }
}
