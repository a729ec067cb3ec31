/*
 * Runs an import or export across a list of sync components in order, and reports overall progress
 * and completion through its own events. DoSync attaches forwarding handlers to each component and
 * calls it, then advances one shared progress object and raises the main progress event. It pumps
 * the Windows Forms message queue after each raise. A listener can stop the run by setting Cancel
 * on the progress args, and an exception from a component ends the loop and is passed to the
 * completion event instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

//專案參考
using PriviZo.Windows.Forms;

namespace PriviZo.Functions.WebBackup
{
    public class SyncManager
    {
        /// <summary>
        /// Components run in list order. SyncList exposes this same list, so callers add components
        /// to it before calling Import or Export.
        /// </summary>
        List<SyncInterface> m_SyncList = new List<SyncInterface>();
        /// <summary>
        /// Supplies the localized progress text and is used only in DoSync.
        /// </summary>
        ResourceInterface ndResource;

        #region properties
        public List<SyncInterface> SyncList
        {
            get { return m_SyncList; }
        }
        #endregion

        #region ctor

        public SyncManager( ResourceInterface iResource)
        {
            ndResource = iResource;
        }
        #endregion

        #region Event
        public event EventHandler< SyncProgressEventArgs> SyncMainProgress ;

        private void FireSyncMainProgressEvent(SyncProgressEventArgs args)
        {
            if (SyncMainProgress != null)
            {
                SyncMainProgress(this, args);
            }
        }

        public event EventHandler< SyncCompletedEventArgs > SyncMainCompleted;

        private void FireSyncMainCompletedEvent(SyncCompletedEventArgs args)
        {
            if (SyncMainCompleted != null)
            {
                SyncMainCompleted(this, args);
            }
        }

        public event EventHandler<SyncProgressEventArgs> SyncSubProgress ;
        public event EventHandler<SyncCompletedEventArgs> SyncSubCompleted ;

        #endregion

        #region method
        public void Import()
        {
            this.DoSync(true);
        }

        public void Export()
        {
            this.DoSync(false);
        }

        void DoSync(bool isImport)
        {
            // One args instance is reused for every report, so a Cancel set by a listener stays
            // set until the loop checks it. Step starts at 0 and Total is the component count.
            SyncProgressEventArgs args =
                new SyncProgressEventArgs(0, this.m_SyncList.Count, string.Empty);

            SyncCompletedEventArgs completedArgs = new SyncCompletedEventArgs();
            string text = string.Empty;

            if (isImport)
            {
                // The fetched text is used as a format string with Step and Total as its
                // arguments.
                text = ndResource.Language.GetString("WebBackup.Message.ImportProgress");
            }
            else
            {
                text = ndResource.Language.GetString("WebBackup.Message.ExportProgress");
            }

            args.Text = string.Format(text, args.Step, args.Total);
            try
            {
                FireSyncMainProgressEvent(args);
                // The whole run is synchronous on the calling thread, so DoEvents is what lets the
                // UI repaint and take a cancel click between components.
                System.Windows.Forms.Application.DoEvents();

                foreach (SyncInterface syncer in this.m_SyncList)
                {
                    // Sub events are forwarded with the component itself as sender, so listeners
                    // can tell which one is reporting.
                    // They are detached again even when the component throws.
                    syncer.SyncSubProgress += new EventHandler<SyncProgressEventArgs>(syncer_SyncSubProgress);
                    syncer.SyncCompleted += new EventHandler<SyncCompletedEventArgs>(syncer_SyncSubCompleted);

                    try
                    {
                        if (isImport)
                        {
                            syncer.Import();
                        }
                        else
                        {
                            syncer.Export();
                        }
                    }
                    finally
                    {
                        syncer.SyncCompleted -= new EventHandler<SyncCompletedEventArgs>(syncer_SyncSubCompleted);
                        syncer.SyncSubProgress -= new EventHandler<SyncProgressEventArgs>(syncer_SyncSubProgress);
                    }

                    // Step counts finished components. With three components, the reports read 0
                    // of 3, then 1, 2 and 3 of 3.
                    args.Step += 1;
                    args.Text = string.Format(text, args.Step, args.Total);
                    FireSyncMainProgressEvent(args);
                    System.Windows.Forms.Application.DoEvents();

                    // Cancel is checked only after a component has finished and been reported, so
                    // a component that is already running is never interrupted.
                    if (args.Cancel)
                    {
                        break;
                    }
                }
                // On an exception this line is skipped, so IsCancel is not set and LastErr carries
                // the error instead.
                completedArgs.IsCancel = args.Cancel;

            }
            catch (Exception exp)
            {
                completedArgs.LastErr = exp;
            }

            // Raised once per run, whether the run finished, was cancelled or threw.
            FireSyncMainCompletedEvent(completedArgs);
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Relays a component's progress to SyncSubProgress listeners, and does nothing when no
        /// listener is attached.
        /// </summary>
        void syncer_SyncSubProgress(object sender, SyncProgressEventArgs e)
        {
            if (this.SyncSubProgress != null)
            {
                this.SyncSubProgress (sender, e);
            }
        }

        void syncer_SyncMainProgress(object sender, SyncProgressEventArgs e)
        {
            if (SyncMainProgress != null)
            {
                SyncMainProgress(sender, e);
            }
        }

        /// <summary>
        /// Relays a component's own completion to SyncSubCompleted listeners, with that component
        /// as sender.
        /// </summary>
        void syncer_SyncSubCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (this.SyncSubCompleted != null)
            {
                this.SyncSubCompleted (sender, e);
            }
        }
        #endregion

    }
}
