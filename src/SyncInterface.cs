/*
 * Contract for a sync job: Export and Import each return success and report progress and
 * completion through the two events.
 */
namespace PriviZo.Functions.WebBackup
{
    using System;

    public interface SyncInterface
    {
        event EventHandler<PriviZo.Functions.WebBackup.SyncProgressEventArgs> SyncSubProgress;
        event EventHandler<PriviZo.Functions.WebBackup.SyncCompletedEventArgs> SyncCompleted;

        bool Export();
        bool Import();
    }
}
