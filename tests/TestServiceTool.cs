namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework;

    /// <summary>
    /// The service tool of the start, with the hooks a concrete tool overrides open to the test. Run starts it on the test's thread, runs the test's
    /// code once the main window is up, then closes the window and ends the application.
    /// </summary>
    internal class TestServiceTool : global::ServiceTool.ServiceTool
    {
        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        internal Func<bool> LoginRequired { get; set; }

        internal Func<bool> UpdatesAvailable { get; set; }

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
        /// given as "name=value".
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
            File.WriteAllText(Path.Combine(preferences, "ApplicationPreferences.xml"), "<Preferences>" + string.Concat(Array.ConvertAll(storedPreferences, stored =>
            {
                string[] pair = stored.Split(new[] { '=' }, 2);
                return "<Preference name=\"" + pair[0] + "\" value=\"" + pair[1] + "\" />";
            })) + "</Preferences>");
        }

        internal static void Run(string devices, Action<TestServiceTool> whileRunning, params string[] storedPreferences)
        {
            Prepare(devices, storedPreferences);
            new TestServiceTool().RunWith(whileRunning, new string[0]);
        }

        /// <summary>
        /// Changes the device list while the tool runs, as a user editing the file would.
        /// </summary>
        internal void ChangeDevices(string devices)
        {
            File.WriteAllText(Path.Combine(Folder, "devices.txt"), devices);
            this.Devices.Rescan(true);
        }

        internal T Service<T>() where T : class
        {
            return this.Core.ServiceManager.GetService<T>();
        }

        internal int RunWith(Action<TestServiceTool> whileRunning, string[] args)
        {
            Exception failure = null;
            bool done = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                if (done || this.ApplicationContext == null || this.ApplicationContext.Mainframe == null || !this.ApplicationContext.Mainframe.Visible)
                {
                    return;
                }

                done = true;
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
                    Application.Exit();
                }
            };
            timer.Start();
            try
            {
                return this.Start(args);
            }
            finally
            {
                timer.Dispose();
                this.OnApplicationExit(this, EventArgs.Empty);
                if (failure != null)
                {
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
    }
}
