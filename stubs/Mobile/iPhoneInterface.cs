// Stand-in for the device library's phone interface (PriviZo.Mobile.iPhone), which can't be had
// here. It holds only the members the plug-in calls; FolderPhone implements it over a folder.
using System;

namespace PriviZo.Mobile.iPhone
{
    /// <summary>
    /// A connected phone: its file system, its settings and its connect events.
    /// </summary>
    public interface iPhoneInterface
    {
        bool IsConnected { get; }
        int VersionNumber { get; }
        string DeviceType { get; }
        CommonPath CommonPath { get; }

        event iPhoneConnectEventHandler ConnectEvent;

        bool DownFromPhone(string phonePath, string localPath, object arg1, object arg2);
        bool CopyToPhone(string localPath, string phonePath, object arg1, object arg2);
        bool Exists(string phonePath);
        string[] GetFiles(string phoneDir);
        string[] GetDirectories(string phoneDir);
        bool HasDirectories(string phoneDir, string[] skip);
        bool CreateDirectory(string phoneDir);
        bool ExecuteCmd(string cmd, string input, ref string output);
        bool SetAttribute(string attrSpec, ref string errmsg);
        bool Restart();
    }

    public delegate void iPhoneConnectEventHandler(object sender, NotificationMessage args);

    public enum ConnectNotificationMessage
    {
        Connected,
        Disconnected
    }

    public class NotificationMessage : EventArgs
    {
        private ConnectNotificationMessage message;

        public NotificationMessage(ConnectNotificationMessage message)
        {
            this.message = message;
        }

        public ConnectNotificationMessage Message
        {
            get { return message; }
        }
    }

    /// <summary>
    /// The phone paths of the databases whose place changes with the system version.
    /// </summary>
    public class CommonPath
    {
        public CommonPath(int versionNumber)
        {
            string user = versionNumber >= 113 ? "mobile" : "root";
            Notes_Folder = "/private/var/" + user + "/Library/Notes/";
            Notes_DB = Notes_Folder + (versionNumber >= 400 ? "notes.sqlite" : "notes.db");
            CallHistory_Folder = "/private/var/" + user + "/Library/CallHistory/";
            CallHistory_DB = CallHistory_Folder + "call_history.db";
        }

        public string Notes_DB { get; private set; }
        public string Notes_Folder { get; private set; }
        public string CallHistory_DB { get; private set; }
        public string CallHistory_Folder { get; private set; }
    }
}
