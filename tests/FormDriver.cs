using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PriviZo.Functions.WebBackup.Tests
{
    /// <summary>
    /// Plays the user in front of a modal dialog: a timer on the UI thread waits for a form of
    /// the given type to show, then acts on it once.
    /// </summary>
    internal static class FormDriver
    {
        public static void WhenShown(string formType, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formType && f.Visible);
                if (form != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    act(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Runs a private handler of the form, as a click on its control would.
        /// </summary>
        public static void Click(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>
        /// Answers with OK the message boxes that come up until it is disposed, and keeps the
        /// texts they showed.
        /// </summary>
        public sealed class MessageAnswerer : IDisposable
        {
            public readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();
            private readonly Timer timer = new Timer { Interval = 50 };

            public MessageAnswerer()
            {
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                    {
                        Texts.Add(GetMessage(box));
                        box.DialogResult = DialogResult.OK;
                        box.Close();
                    }
                };
                timer.Start();
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }

        private static string GetMessage(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }
    }
}
