namespace PriviZo.Functions.WebBackup.webBackup {
    using System;
    using System.ComponentModel;

    // The completed-event arguments of the backup web service's asynchronous calls, named by the
    // delegates in data.Designer.cs. Nothing calls the service, so they carry only what an
    // AsyncCompletedEventArgs holds.

    public partial class ExistNeedBackupCompletedEventArgs : AsyncCompletedEventArgs {
        internal ExistNeedBackupCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }

    public partial class ExistSuccessBackupCompletedEventArgs : AsyncCompletedEventArgs {
        internal ExistSuccessBackupCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }

    public partial class ExistCanBackupCompletedEventArgs : AsyncCompletedEventArgs {
        internal ExistCanBackupCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }
}
