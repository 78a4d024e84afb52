/*
 * Checks switching between offline, online and service operating modes from the network control in
 * the status bar. NetworkControl attaches a phone and waits until the control is enabled, then
 * opens its context menu by raising OnClick through reflection and exposes the menu items and
 * status label through their private fields. Going online opens the login dialog; after it is
 * answered, the tests read the mode manager, the first accessor's configuration and
 * UserCredentialManager to see that all of them follow the same mode. Open has to run before each
 * item click, since the menu is shown anew every time.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
    using Nokia.CareSuite.WinForms.Forms;
    using Xunit;

    public class ModeTests
    {
        [Fact]
        public void WorkOnlineSignsInWorkOfflineSignsOutAndTheStatusFollows()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                NetworkControl network = new NetworkControl(tool);
                ApplicationOperatingModeManager modes = tool.Service<ApplicationOperatingModeManager>();
                DeviceSupportAccessorConfiguration accessor = tool.Service<DeviceSupportAccessorProvider>().DeviceSupportAccessors[0].Configuration;

                network.Open();
                // The label's position is recorded so that going offline later can be checked to
                // leave the status in the same row.
                int firstRow = network.Status.Top;
                Assert.True(network.Online.Enabled && !network.Offline.Enabled);
                // Ui.Answer gets two handlers, one for each time the dialog appears: the first
                // enters wrong credentials, the second sees the error and retries with the right
                // ones.
                CareSuiteLoginDialog login = Ui.Answer<CareSuiteLoginDialog>(
                    network.Online.PerformClick,
                    dialog =>
                    {
                        dialog.SetCredentials("technician", "wrong");
                        Ui.Click(dialog, "Log in");
                    },
                    dialog =>
                    {
                        Assert.True(dialog.ErrorFieldVisible);
                        // The error field shows the message of a fresh
                        // IncorrectCredentialsException.
                        Assert.Equal(new IncorrectCredentialsException().Message, dialog.ErrorFieldText);
                        dialog.SetCredentials("technician", "secret");
                        Ui.Click(dialog, "Log in");
                    });
                Assert.NotNull(login);
                Assert.Equal(ApplicationOperatingMode.Online, modes.CurrentApplicationOperatingMode);
                Assert.True(Ui.WaitFor(() => network.Status.Text == "Online"));
                Assert.True(network.Offline.Enabled && !network.Online.Enabled);
                // The mode is passed on to the first device support accessor's configuration as
                // OnlineMode.
                Assert.Equal(ApplicationOperatingMode.Online, accessor.OnlineMode);
                Assert.True(UserCredentialManager.IsOnline);

                network.Open();
                // Going offline needs no dialog and signs the user out.
                network.Offline.PerformClick();
                Assert.Equal(ApplicationOperatingMode.Offline, modes.CurrentApplicationOperatingMode);
                Assert.True(Ui.WaitFor(() => network.Status.Text == "Offline"));
                Assert.Equal(firstRow, network.Status.Top);
                Assert.Equal(ApplicationOperatingMode.Offline, accessor.OnlineMode);
                Assert.False(UserCredentialManager.IsOnline);

                network.Open();
                // No dialog is answered on this second trip online; the earlier login name is
                // still the current user, and device detection has to finish again.
                network.Online.PerformClick();
                Assert.Equal(ApplicationOperatingMode.Online, modes.CurrentApplicationOperatingMode);
                Assert.Equal("technician", UserCredentialManager.CurrentUserCredential.Login);
                Assert.True(Ui.WaitFor(() => tool.Devices.AreAllDevicesDetected));
            });
        }

        [Fact]
        public void CancelledLoginKeepsTheMode()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                NetworkControl network = new NetworkControl(tool);
                network.Open();
                // Cancelling the login leaves both the mode and the status label at Offline.
                Ui.Answer<CareSuiteLoginDialog>(network.Online.PerformClick, dialog => Ui.Click(dialog, "Cancel"));
                Assert.Equal(ApplicationOperatingMode.Offline, tool.Service<ApplicationOperatingModeManager>().CurrentApplicationOperatingMode);
                Assert.Equal("Offline", network.Status.Text);
            });
        }

        [Fact]
        public void ModeChangeWhileADeviceIsBusyIsCancelledWithAWarning()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                // A second device on a cable port in state ConnectionBusy is attached beside the
                // ready phone.
                NetworkControl network = new NetworkControl(tool, MenuTests.Phone + "connection=Cable; port=4; device=RM-2; state=ConnectionBusy\n");
                network.Open();
                // While that connection is busy, the mode change is refused with a warning about
                // detection.
                WarningDialog warning = Ui.Answer<WarningDialog>(network.Online.PerformClick, dialog => dialog.Close());
                Assert.Equal(Resources.ApplicationOperatingModeChangeDuringDetectionMessage, warning.MessageLabel.Text);
                Assert.Equal(ApplicationOperatingMode.Offline, tool.Service<ApplicationOperatingModeManager>().CurrentApplicationOperatingMode);
            });
        }

        /// <summary>
        /// The Online/Offline control of the status bar, used as the user would once a phone is ready.
        /// </summary>
        private sealed class NetworkControl
        {
            private readonly NcsNetworkNotificationControl control;

            /// <summary>
            /// Uses the ready phone by default; the control stays disabled until detection is done,
            /// so the constructor waits for both.
            /// </summary>
            internal NetworkControl(TestServiceTool tool, string devices = MenuTests.Phone)
            {
                this.control = Ui.Field<NcsNetworkNotificationControl>(tool.Mainframe, "ncsNetworkNotificationControl");
                tool.ChangeDevices(devices);
                Assert.True(Ui.WaitFor(() => this.control.Enabled && tool.Devices.AreAllDevicesDetected));
            }

            internal ToolStripMenuItem Online
            {
                get { return Ui.Field<ToolStripMenuItem>(this.control, "onlineToolStripMenuItem"); }
            }

            internal ToolStripMenuItem Offline
            {
                get { return Ui.Field<ToolStripMenuItem>(this.control, "offlineToolStripMenuItem"); }
            }

            internal Label Status
            {
                get { return Ui.Field<Label>(this.control, "labelNetworkStatus"); }
            }

            internal void Open()
            {
                // OnClick is protected on Control, so it is invoked by reflection to open the
                // context menu as a click would.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.control, new object[] { System.EventArgs.Empty });
                Assert.True(this.control.ContextMenuStrip.Visible);
            }
        }
    }
}
