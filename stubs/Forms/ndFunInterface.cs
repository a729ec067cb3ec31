// Stand-in for the host's function base class (PriviZo.Windows.Forms), which can't be had here. A
// function names its form in TargetForm; Open is the host's way of showing it.
using System;
using System.Drawing;
using System.Windows.Forms;
using PriviZo.Mobile.iPhone;

namespace PriviZo.Windows.Forms
{
    public abstract class ndFunInterface
    {
        protected iPhoneInterface ndMobile;
        protected ResourceInterface ndResource;

        private Form openForm;

        protected abstract Type TargetForm { get; }

        public virtual bool SingleInstance
        {
            get { return false; }
        }

        public virtual bool Model
        {
            get { return true; }
        }

        public virtual string FunctionText
        {
            get { return string.Empty; }
        }

        public virtual string FunctionInfo
        {
            get { return string.Empty; }
        }

        public virtual Image FunctionIcon
        {
            get { return null; }
        }

        public virtual string[] DependDlls
        {
            get { return new string[0]; }
        }

        public virtual bool CheckiPhoneConnected
        {
            get { return false; }
        }

        /// <summary>
        /// Creates TargetForm with the phone and the resource and shows it: modal when Model is
        /// set, else beside the host. A single-instance function brings its open form forward.
        /// </summary>
        public Form Open(IWin32Window owner)
        {
            if (SingleInstance && openForm != null && !openForm.IsDisposed)
            {
                openForm.Activate();
                return openForm;
            }
            Form form = (Form)Activator.CreateInstance(TargetForm, ndMobile, ndResource);
            openForm = form;
            if (Model)
            {
                form.ShowDialog(owner);
            }
            else
            {
                form.Show(owner);
            }
            return form;
        }
    }
}
