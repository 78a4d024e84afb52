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
        /// Runs the code that opens a modal dialog of type T, at once or later, and answers each
        /// time it is shown with the next answer; returns the dialog, or null when none opened
        /// within five seconds.
        /// </summary>
        internal static T Answer<T>(Action open, params Action<T>[] answers) where T : Form
        {
            T seen = null;
            Exception failure = null;
            int answered = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Showing a dialog clears its result, so a dialog without one waits for an answer.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible && form.Modal && form.DialogResult == DialogResult.None);
                if (dialog != null && answered < answers.Length)
                {
                    seen = dialog;
                    try
                    {
                        answers[answered++](dialog);
                    }
                    catch (Exception ex)
                    {
                        // The dialog is closed so the code that showed it goes on to the failure.
                        failure = ex;
                        answered = answers.Length;
                        dialog.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                open();
                WaitFor(() => answered == answers.Length);
            }
            finally
            {
                timer.Dispose();
            }

            if (failure != null)
            {
                throw new TargetInvocationException(failure);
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
