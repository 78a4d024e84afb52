namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Reaches into forms as a user would see them, and waits while their messages are handled.
    /// </summary>
    internal static class Ui
    {
        internal static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }

            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// Handles messages, and then the idle time, as the message loop does, until the
        /// condition holds; false after the timeout.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }

                Application.DoEvents();
                Application.RaiseIdle(EventArgs.Empty);
                Thread.Sleep(10);
            }

            return true;
        }

        /// <summary>
        /// Runs the code that opens a modal dialog of type T, at once or later, and answers the
        /// dialog; returns it, or null when none opened within five seconds.
        /// </summary>
        internal static T Answer<T>(Action open, Action<T> answer) where T : Form
        {
            T seen = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible && form.Modal);
                if (dialog != null && seen == null)
                {
                    seen = dialog;
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
            try
            {
                open();
                WaitFor(() => seen != null);
            }
            finally
            {
                timer.Dispose();
            }

            return seen;
        }

        internal static ToolStripMenuItem Menu(ServiceToolMainframe mainframe, string name)
        {
            return Field<ToolStripMenuItem>(mainframe, name);
        }

        /// <summary>
        /// Clicks the button with the text on the form.
        /// </summary>
        internal static void Click(Form form, string text)
        {
            Button button = Descendants(form).OfType<Button>().First(candidate => candidate.Text == text);
            button.PerformClick();
        }

        internal static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
