// Stand-in for the host program, which can't be had here: it loads WebBackup.dll, creates its
// function on a phone folder (the FolderPhone stand-in) with the language stand-in, and opens it.
// Usage: Host.exe PHONE_FOLDER [VERSION] [DEVICE_TYPE]
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PriviZo.Mobile.iPhone;
using PriviZo.Windows.Forms;

namespace PriviZo.Host
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Host.exe PHONE_FOLDER [VERSION] [DEVICE_TYPE]");
                return 2;
            }
            Application.EnableVisualStyles();
            iPhoneInterface phone = new FolderPhone(args[0], args.Length > 1 ? int.Parse(args[1]) : 400, args.Length > 2 ? args[2] : "iPhone3,1");
            ResourceInterface resource = new FileResource();

            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebBackup.dll"));
            ndFunInterface function = null;
            foreach (Type type in plugin.GetTypes())
            {
                if (typeof(ndFunInterface).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    function = (ndFunInterface)Activator.CreateInstance(type, phone, resource);
                    break;
                }
            }
            if (function == null)
            {
                Console.Error.WriteLine("WebBackup.dll holds no function.");
                return 1;
            }

            if (function.CheckiPhoneConnected && !phone.IsConnected)
            {
                MessageBox.Show(resource.Language.GetString("iPhoneSyncGuide.Message.PleaseConnectiPhone"),
                    resource.Language.GetString(function.FunctionText));
                return 1;
            }

            Form form = function.Open(null);
            if (!function.Model)
            {
                Application.Run(form);
            }
            return 0;
        }
    }
}
