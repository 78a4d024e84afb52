namespace ServiceTool
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows.Forms;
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
            this.accessors = new ReadOnlyCollection<IDeviceSupportAccessor>(new IDeviceSupportAccessor[] { new DeviceSupportAccessor("Stand-in phones", products) });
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
