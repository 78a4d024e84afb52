/*
 * Subclasses the application's ServiceTool so that a whole start can be driven on the test's
 * thread. Prepare resets the files and static state a start reads. RunWith uses a WinForms timer
 * to answer dialogs and then call the test's code, and any failure in those callbacks is rethrown
 * wrapped after Start returns and the forms are disposed. The hook properties feed the overridden
 * protected methods, each of which falls back to false or to the base behavior when its hook is
 * unset.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;

    /// <summary>
    /// The service tool of the start, with the hooks a concrete tool overrides open to the test.
    /// Run starts it on the test's thread, runs the test's code once the main window is up, then
    /// ends the application.
    /// </summary>
    internal class TestServiceTool : global::ServiceTool.ServiceTool
    {
        /// <summary>
        /// The folder the tool treats as its executable path: devices.txt, the Preferences folder
        /// and the package and log folders of the tests live here.
        /// </summary>
        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Each Func hook, when unset, makes its override return false.
        /// </summary>
        internal Func<bool> LoginRequired { get; set; }

        internal Func<bool> UpdatesAvailable { get; set; }

        internal Func<bool> PreviousInstance { get; set; }

        internal bool LogInFromCookie { get; set; }

        internal bool WithoutDeviceSupport { get; set; }

        internal IDeviceSupportAccessor ExtraAccessor { get; set; }

        internal XmlDocument BrokenDefaults { get; set; }

        /// <summary>
        /// Answers each modal dialog shown before the main window.
        /// </summary>
        internal Action<Form> AnswerStartDialog { get; set; }

        /// <summary>
        /// Every dialog handed to AnswerStartDialog, in the order shown.
        /// </summary>
        internal List<Form> StartDialogs { get; private set; } = new List<Form>();

        internal bool MainWindowShown { get; private set; }

        /// <summary>
        /// new hides the base member so that tests can read the version the update check found.
        /// </summary>
        internal new string UpdateVersion
        {
            get { return base.UpdateVersion; }
        }

        internal ServiceToolMainframe Mainframe
        {
            get { return (ServiceToolMainframe)this.ApplicationContext.Mainframe; }
        }

        internal ServiceToolMainframeController Controller
        {
            get { return this.Mainframe.MainframeController; }
        }

        internal ApplicationCore Core
        {
            get { return this.ApplicationContext.ApplicationCore; }
        }

        internal DeviceListDeviceManager Devices
        {
            get { return (DeviceListDeviceManager)this.Service<IDeviceManager>(); }
        }

        /// <summary>
        /// Writes the device list and starts from the default preferences, with the stored values
        /// given as "name=value", with the diagnostic log on and no one signed in, as in a new process.
        /// </summary>
        internal static void Prepare(string devices, params string[] storedPreferences)
        {
            File.WriteAllText(Path.Combine(Folder, "devices.txt"), devices);
            string preferences = Path.Combine(Folder, "Preferences");
            if (Directory.Exists(preferences))
            {
                Directory.Delete(preferences, true);
            }

            Directory.CreateDirectory(preferences);
            // Each entry is split at its first '=' only, so a value may itself contain '='. Every
            // entry needs one '=', and name and value go into the attribute text as they stand.
            File.WriteAllText(Path.Combine(preferences, "ApplicationPreferences.xml"), "<Preferences>" + string.Concat(Array.ConvertAll(storedPreferences, stored =>
            {
                string[] pair = stored.Split(new[] { '=' }, 2);
                return "<Preference name=\"" + pair[0] + "\" value=\"" + pair[1] + "\" />";
            })) + "</Preferences>");
            CareSuiteTraceManager.EnableDiagnosticLogs();
            // Credentials are static and would survive from an earlier tool in this process, so
            // they are reset by reflection to match a fresh process.
            typeof(UserCredentialManager).GetProperty("CurrentUserCredential").SetValue(null, null);
            typeof(UserCredentialManager).GetProperty("IsOnline").SetValue(null, false);
        }

        internal static void Run(string devices, Action<TestServiceTool> whileRunning, params string[] storedPreferences)
        {
            Prepare(devices, storedPreferences);
            new TestServiceTool().RunWith(whileRunning);
        }

        /// <summary>
        /// Changes the device list while the tool runs, as a user editing the file would.
        /// </summary>
        internal void ChangeDevices(string devices)
        {
            File.WriteAllText(Path.Combine(Folder, "devices.txt"), devices);
            // Rescan(true) makes the device manager pick up the rewritten file while the tool
            // runs.
            this.Devices.Rescan(true);
        }

        internal T Service<T>() where T : class
        {
            return this.Core.ServiceManager.GetService<T>();
        }

        internal int RunWith(Action<TestServiceTool> whileRunning, params string[] args)
        {
            Exception failure = null;
            // A WinForms timer ticks on the UI thread inside Start's message loop, so it can
            // inspect and drive forms every 50 ms.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Showing a dialog clears its result, so a dialog without one waits for an answer.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Visible && form.Modal && form.DialogResult == DialogResult.None);
                // Only dialogs shown before the main window are answered here; later ones are left
                // to the test's own code.
                if (dialog != null && !this.MainWindowShown && this.AnswerStartDialog != null)
                {
                    this.StartDialogs.Add(dialog);
                    try
                    {
                        this.AnswerStartDialog(dialog);
                    }
                    catch (Exception ex)
                    {
                        // After a failing answer, later dialogs are simply closed and this one
                        // too, so the start moves on instead of waiting forever.
                        failure = ex;
                        this.AnswerStartDialog = shown => shown.Close();
                        dialog.Close();
                    }

                    // One dialog per tick; the main window is checked on a later tick.
                    return;
                }

                // The context and its main window exist only once the start has built them, and
                // MainWindowShown keeps the callback to a single run.
                if (this.MainWindowShown || this.ApplicationContext == null || this.ApplicationContext.Mainframe == null || !this.ApplicationContext.Mainframe.Visible)
                {
                    return;
                }

                this.MainWindowShown = true;
                try
                {
                    whileRunning(this);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    // Exit is requested even when the callback fails, so that Start returns.
                    Application.Exit();
                }
            };
            timer.Start();
            try
            {
                // Start runs the whole application, message loop included, and returns the exit
                // code, -1 after Abort.
                return this.Start(args);
            }
            finally
            {
                timer.Dispose();
                // Runs the application's exit handling, skipped when the start ended before
                // creating a context.
                if (this.ApplicationContext != null)
                {
                    this.OnApplicationExit(this, EventArgs.Empty);
                }

                // A copy is iterated because disposing a form removes it from OpenForms.
                foreach (Form left in Application.OpenForms.Cast<Form>().ToList())
                {
                    left.Dispose();
                }

                if (failure != null)
                {
                    // Callback failures are rethrown only after cleanup, wrapped, while exceptions
                    // from Start pass through unwrapped when no callback failed.
                    throw new TargetInvocationException(failure);
                }
            }
        }

        protected override bool IsLoginRequired()
        {
            return this.LoginRequired != null && this.LoginRequired();
        }

        protected override bool CheckForUpdates()
        {
            return this.UpdatesAvailable != null && this.UpdatesAvailable();
        }

        protected override bool CheckForPreviousInstance()
        {
            return this.PreviousInstance != null && this.PreviousInstance();
        }

        /// <summary>
        /// The start's own check for a previous instance.
        /// </summary>
        internal bool PreviousInstanceRunning()
        {
            // Calls the base check directly, bypassing the PreviousInstance hook used by the
            // override.
            return base.CheckForPreviousInstance();
        }

        protected override void Login()
        {
            if (this.LogInFromCookie)
            {
                // Logs in from the saved cookie instead of running the base login.
                this.LoginFromCookie(false);
            }
            else
            {
                base.Login();
            }
        }

        protected override XmlDocument LoadDefaultPreferences()
        {
            return this.BrokenDefaults ?? base.LoadDefaultPreferences();
        }

        protected override void SetDeviceSupportAccessors(out ReadOnlyCollection<IDeviceSupportAccessor> deviceSupportAccessors)
        {
            base.SetDeviceSupportAccessors(out deviceSupportAccessors);
            if (this.ExtraAccessor != null)
            {
                // The extra accessor is appended after the base ones, keeping their order.
                deviceSupportAccessors = new ReadOnlyCollection<IDeviceSupportAccessor>(deviceSupportAccessors.Concat(new[] { this.ExtraAccessor }).ToList());
            }

            if (this.WithoutDeviceSupport)
            {
                // WithoutDeviceSupport wins over ExtraAccessor and leaves the start without
                // accessors, which ends it with InitializationException.
                deviceSupportAccessors = null;
            }
        }

        /// <summary>
        /// Checks for an update of the application whose id its .info file gives.
        /// </summary>
        internal bool UpdateOfThisApplicationAvailable()
        {
            // The id comes back as text and is parsed, so an id that is not a number throws
            // FormatException.
            return this.UpdateAvailable(int.Parse(GetApplicationId()));
        }
    }
}
