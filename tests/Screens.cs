using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace tests
{
    /// <summary>Works the program's screens as a user does: clicks their handlers, answers their message boxes.</summary>
    public static class Screens
    {
        /// <summary>Runs the click handler of a screen (its event arguments are not read).</summary>
        public static void Click(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
        }

        /// <summary>A screen's (or any object's) own field, such as one of its controls.</summary>
        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Answers each message box as it opens, from any thread: Cancel where its text holds one of cancel, else OK.</summary>
        public sealed class Answerer : IDisposable
        {
            public readonly List<string> Shown = new List<string>();
            volatile bool stop;

            public Answerer(params string[] cancel)
            {
                FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                HashSet<Form> done = new HashSet<Form>();
                new Thread(() =>
                {
                    while (!stop)
                    {
                        try
                        {
                            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                                if (f.GetType() == text.DeclaringType && f.IsHandleCreated && done.Add(f))
                                {
                                    string s = (string)text.GetValue(f);
                                    lock (Shown) Shown.Add(s);
                                    f.Invoke(new MethodInvoker(() => f.DialogResult = cancel.Any(c => s.Contains(c)) ? DialogResult.Cancel : DialogResult.OK));
                                }
                        }
                        catch (Exception) { }
                        Thread.Sleep(100);
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { stop = true; }
        }
    }
}
