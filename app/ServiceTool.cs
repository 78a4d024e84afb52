namespace ServiceTool
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using Nokia.CareSuite.ApplicationUI;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.ServiceToolApplicationUI;

    /// <summary>
    /// The service tool: the CareSuite service tool front end on the stand-in phones.
    /// </summary>
    public class ServiceTool : ServiceToolApplication
    {
        private ReadOnlyCollection<IDeviceSupportAccessor> accessors;

        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            try
            {
                return new ServiceTool().Start(args);
            }
            catch (Exception)
            {
                // The start-up failure has been shown in its dialog.
                return 1;
            }
        }

        /// <summary>
        /// Another process of this runtime that runs this executable is a previous instance. Under
        /// Mono every other process is named after the runtime, so each is told by its command line;
        /// one that ends while it is looked at is skipped.
        /// </summary>
        protected override bool CheckForPreviousInstance()
        {
            int current = Process.GetCurrentProcess().Id;
            string runtime = Path.GetFileName(CommandLine(current)[0]);
            string executable = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    string[] commandLine = CommandLine(process.Id);
                    if (process.Id != current && Path.GetFileName(commandLine[0]) == runtime && Array.Exists(commandLine, argument => Path.GetFileName(argument) == executable))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    // The process has ended.
                }
            }

            return false;
        }

        protected override CareSuitePreferencesAttribute[] GetApplicationPreferenceEditors()
        {
            return new[]
            {
                new CareSuitePreferencesAttribute("General", "NetworkOperatingMode", "NavigationPanelPreferences", "FeatureSettings"),
                new CareSuitePreferencesAttribute("Self Test", "SelfTestPreferences"),
                new CareSuitePreferencesAttribute("Data Packages", "DataPackages"),
                new CareSuitePreferencesAttribute("Logs", "DiagnosticLogPreferences", "CommonLogs")
            };
        }

        protected override void SetDeviceSupportAccessors(out ReadOnlyCollection<IDeviceSupportAccessor> deviceSupportAccessors)
        {
            string products = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "supportedproducts.txt");
            DeviceSupportAccessor accessor = new DeviceSupportAccessor("Stand-in phones", products);

            // The data package folders kept in the preferences, as the mainframe controller hands on their changes.
            ApplicationPreferencesManager preferences = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<ApplicationPreferencesManager>();
            accessor.Configuration.DataPackageStorageDirectory = preferences.GetPreference<string>("DataPackages/StoragePath").Value;
            try
            {
                foreach (string path in ServiceToolMainframeController.ExtractDataPackageSearchPaths(preferences.GetPreference<string>("DataPackages/SearchPaths").Value))
                {
                    accessor.Configuration.AddDataPackageSearchDirectory(path);
                }
            }
            catch (XmlException)
            {
                // Malformed search paths were reported when they were set; the start goes on without them.
            }

            this.accessors = new ReadOnlyCollection<IDeviceSupportAccessor>(new IDeviceSupportAccessor[] { accessor });
            deviceSupportAccessors = this.accessors;
        }

        protected override void SetMainframeResources(Mainframe mainframe)
        {
            base.SetMainframeResources(mainframe);
            ServiceToolMainframe serviceToolMainframe = (ServiceToolMainframe)mainframe;
            serviceToolMainframe.WelcomeScreenTitle = "Welcome to " + Application.ProductName;
            serviceToolMainframe.ShowSupportedDevicesDialogDelegate = this.ShowSupportedProducts;
            serviceToolMainframe.ManualPhoneRecoveryAvailable = true;
            serviceToolMainframe.ManualPhoneRecoveryGuideMenuItemVisible = true;
            serviceToolMainframe.TroubleShootingMenuItemVisible = true;
        }

        /// <summary>
        /// The arguments of a process, the program first.
        /// </summary>
        private static string[] CommandLine(int processId)
        {
            return File.ReadAllText("/proc/" + processId + "/cmdline").Split('\0');
        }

        /// <summary>
        /// Lists the products that each device support accessor covers.
        /// </summary>
        private void ShowSupportedProducts()
        {
            using (Form dialog = new Form { Text = "Supported Products", StartPosition = FormStartPosition.CenterParent })
            {
                ListBox products = new ListBox { Dock = DockStyle.Fill };
                foreach (IDeviceSupportAccessor accessor in this.accessors)
                {
                    foreach (string product in accessor.SupportedProducts)
                    {
                        products.Items.Add(accessor.Name + ": " + product);
                    }
                }

                dialog.Controls.Add(products);
                dialog.ShowDialog(Form.ActiveForm);
            }
        }
    }
}
