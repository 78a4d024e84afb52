namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Nokia.CareSuite.WinForms.Views;
    using Nokia.RD.PlugIn.Attributes;

    /// <summary>
    /// Represents a welcome screen which can be used to show information when no plugin is loaded.
    /// </summary>
    [PlugIn(
        CanAutoStart = false,
        CreationMode = PlugInCreationMode.Singleton,
        Description = "Welcome screen that is shown when no PlugIn is selected and no device is connected.",
        Name = "Welcome",
        MenuText = "Welcome",
        VisualStyle = PlugInVisualStyle.Full,
        Visibility = PlugInVisibility.Hidden)]
    public partial class WelcomeScreen : UserControlView
    {
        private IConnection currentConnection;

        /// <summary>
        /// Initializes a new instance of the WelcomeScreen class.
        /// </summary>
        public WelcomeScreen()
        {
            InitializeComponent();

            // The application title comes from the entry assembly's AssemblyTitle attribute. The
            // code assumes that attribute is present, because it is cast and dereferenced without
            // a null check.
            Assembly appAssembly = Assembly.GetEntryAssembly();
            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(appAssembly, typeof(AssemblyTitleAttribute));
            lblApplicationName.Text = titleAttribute.Title;
            // ParentForm is normally null while the control is still being constructed, so the
            // title set from the assembly usually stands.
            if (ParentForm != null)
            {
                lblApplicationName.Text = ParentForm.Text;
            }
        }

        internal LinkLabel OpenConnectionManagementLinkLabel
        {
            get
            {
                return openFuseLinkLabel;
            }
        }

        /// <summary>
        /// A null connection or one with an empty name shows the generic prompt and hides the
        /// refresh notice. Otherwise the prompt names the connection, and the notice stays visible
        /// until the connection is fully initialised.
        /// </summary>
        internal void SetConnectionInformation(IConnection connection)
        {
            currentConnection = connection;
            if (connection == null || string.IsNullOrEmpty(connection.Name))
            {
                lblConnectDevice.Text = Resources.WelcomeScreen_ConnectDeviceWithoutConnectionInfo;
                lblRefreshNotification.Visible = false;
                return;
            }

            lblConnectDevice.Text = string.Format(Resources.WelcomeScreen_ConnectDeviceWithConnectionInfo, connection.Name);
            lblRefreshNotification.Visible = !currentConnection.IsFullyInitialised;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // I am not sure what is going on here - When open a view which needs larger area than client rectangle
            // the lblRefreshNotification is not calculated. Maybe a bug in flow panel ?
            // Lets do calculation one more time when parent resizes.
            scrollTableLayoutPanel.PerformLayout();
            scrollPanel.PerformLayout();
        }
    }
}
