// Stand-in for a connected phone: the device can't be had here, so a folder on disk holds the
// phone's file system. Phone path "/private/var/x" is that folder + "private/var/x". The phone
// counts as connected while the folder exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Mono.Unix.Native;

namespace PriviZo.Mobile.iPhone
{
    public class FolderPhone : iPhoneInterface
    {
        private string root;
        private int versionNumber;
        private string deviceType;
        private bool wasConnected;
        private Timer watcher;
        private iPhoneConnectEventHandler connectEvent;

        public FolderPhone(string folder, int versionNumber, string deviceType)
        {
            this.root = Path.GetFullPath(folder);
            this.versionNumber = versionNumber;
            this.deviceType = deviceType;
            this.wasConnected = IsConnected;
        }

        public bool IsConnected
        {
            get { return Directory.Exists(root); }
        }

        public int VersionNumber
        {
            get { return versionNumber; }
        }

        public string DeviceType
        {
            get { return deviceType; }
        }

        public CommonPath CommonPath
        {
            get { return new CommonPath(versionNumber); }
        }

        /// <summary>
        /// Raised from a timer thread when the folder appears or goes away.
        /// </summary>
        public event iPhoneConnectEventHandler ConnectEvent
        {
            add
            {
                connectEvent += value;
                if (watcher == null)
                {
                    watcher = new Timer(CheckConnection, null, 500, 500);
                }
            }
            remove
            {
                connectEvent -= value;
            }
        }

        private void CheckConnection(object state)
        {
            bool connected = IsConnected;
            if (connected != wasConnected)
            {
                wasConnected = connected;
                iPhoneConnectEventHandler handler = connectEvent;
                if (handler != null)
                {
                    handler(this, new NotificationMessage(connected ? ConnectNotificationMessage.Connected : ConnectNotificationMessage.Disconnected));
                }
            }
        }

        /// <summary>
        /// The local path of a phone path.
        /// </summary>
        public string ToLocal(string phonePath)
        {
            return Path.Combine(root, phonePath.Replace('\\', '/').TrimStart('/'));
        }

        public bool DownFromPhone(string phonePath, string localPath, object arg1, object arg2)
        {
            string source = ToLocal(phonePath);
            if (!File.Exists(source))
            {
                return false;
            }
            // The local path names the file itself; a folder there can't be written. (Mono's
            // File.Copy would copy into the folder instead.)
            using (FileStream from = File.OpenRead(source))
            using (FileStream to = File.Create(localPath.Replace('\\', '/')))
            {
                from.CopyTo(to);
            }
            return true;
        }

        public bool CopyToPhone(string localPath, string phonePath, object arg1, object arg2)
        {
            string source = localPath.Replace('\\', '/');
            if (!IsConnected || !File.Exists(source))
            {
                return false;
            }
            string target = ToLocal(phonePath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
            return true;
        }

        public bool Exists(string phonePath)
        {
            string path = ToLocal(phonePath);
            return File.Exists(path) || Directory.Exists(path);
        }

        public string[] GetFiles(string phoneDir)
        {
            return Names(Directory.Exists(ToLocal(phoneDir)) ? Directory.GetFiles(ToLocal(phoneDir)) : new string[0]);
        }

        public string[] GetDirectories(string phoneDir)
        {
            return Names(Directory.Exists(ToLocal(phoneDir)) ? Directory.GetDirectories(ToLocal(phoneDir)) : new string[0]);
        }

        private static string[] Names(string[] paths)
        {
            string[] names = new string[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                names[i] = Path.GetFileName(paths[i]);
            }
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        public bool HasDirectories(string phoneDir, string[] skip)
        {
            foreach (string name in GetDirectories(phoneDir))
            {
                if (Array.IndexOf(skip, name) < 0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool CreateDirectory(string phoneDir)
        {
            Directory.CreateDirectory(ToLocal(phoneDir));
            return true;
        }

        /// <summary>
        /// "GetAttribute" takes one phone path a line and answers "path\ttype\tmode\towner" a line;
        /// "SetAttribute" takes "owner\tpath\tmode" a line and answers each line with SUCCEED or
        /// FAILED at its end. Modes are octal, owners user ids.
        /// </summary>
        public bool ExecuteCmd(string cmd, string input, ref string output)
        {
            StringBuilder reply = new StringBuilder();
            foreach (string line in input.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split('\t');
                if (cmd == "GetAttribute")
                {
                    Stat stat;
                    if (Syscall.stat(ToLocal(fields[0]), out stat) != 0)
                    {
                        return false;
                    }
                    string type = (stat.st_mode & FilePermissions.S_IFDIR) == FilePermissions.S_IFDIR ? "d" : "f";
                    int mode = (int)(stat.st_mode & FilePermissions.ALLPERMS);
                    reply.Append(fields[0] + '\t' + type + '\t' + Convert.ToString(mode, 8) + '\t' + stat.st_uid + '\n');
                }
                else if (cmd == "SetAttribute" && fields.Length >= 3)
                {
                    string path = ToLocal(fields[1]);
                    bool done;
                    try
                    {
                        done = Syscall.chown(path, uint.Parse(fields[0]), unchecked((uint)-1)) == 0
                            && Syscall.chmod(path, (FilePermissions)Convert.ToUInt32(fields[2], 8)) == 0;
                    }
                    catch (FormatException)
                    {
                        done = false;
                    }
                    reply.Append(line + '\t' + (done ? "SUCCEED" : "FAILED") + '\n');
                }
                else
                {
                    return false;
                }
            }
            output = reply.ToString();
            return true;
        }

        public bool SetAttribute(string attrSpec, ref string errmsg)
        {
            string output = string.Empty;
            if (!ExecuteCmd("SetAttribute", attrSpec, ref output))
            {
                errmsg = "SetAttribute: " + attrSpec;
                return false;
            }
            foreach (string line in output.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.EndsWith("SUCCEED"))
                {
                    errmsg += line + "\n";
                }
            }
            return string.IsNullOrEmpty(errmsg);
        }

        /// <summary>
        /// The real device reboots here; a folder has nothing to reboot.
        /// </summary>
        public bool Restart()
        {
            return true;
        }
    }
}
