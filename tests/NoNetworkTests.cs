/*
 * Checks behaviour when no network is available: starting with online mode saved in the settings,
 * and asking for online mode from the status bar. Both tests need the environment to have no
 * network, which NetworkStatusChecker must report. Dialogs shown during start-up are answered
 * through AnswerStartDialog, and those shown while running through Ui.Answer.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System.Reflection;
    using System.Windows.Forms;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Nokia.CareSuite.WinForms.Forms;
    using Xunit;

    /// <summary>
    /// Run where no network is up (the CI runs them in a network namespace of their own).
    /// </summary>
    [Trait("Network", "None")]
    public class NoNetworkTests
    {
        [Fact]
        public void OnlineStartWithoutNetworkWarnsAndGoesOn()
        {
            // The extra setting makes the tool start with online mode saved.
            TestServiceTool.Prepare(MenuTests.NoPhone, "NetworkOperatingMode=Online");
            TestServiceTool tool = new TestServiceTool();
            // Answers each start-up dialog: it must be the network-unavailable one, and OK lets
            // start-up go on.
            tool.AnswerStartDialog = dialog =>
            {
                Assert.Equal(Resources.Dialog_Title_NetworkConnectionUnavailable, dialog.Text);
                Ui.Click(dialog, "OK");
            };
            tool.RunWith(running => Assert.False(NetworkStatusChecker.IsNetworkAvailable));
            Assert.True(tool.MainWindowShown);
            // Exactly one dialog appeared during start-up.
            Assert.Single(tool.StartDialogs);
        }

        [Fact]
        public void ServiceModeWithoutNetworkForcesTheOfflineWarning()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                NcsNetworkNotificationControl network = Ui.Field<NcsNetworkNotificationControl>(tool.Mainframe, "ncsNetworkNotificationControl");
                tool.ChangeDevices(MenuTests.Phone);
                Assert.True(Ui.WaitFor(() => network.Enabled && tool.Devices.AreAllDevicesDetected));
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(network, new object[] { System.EventArgs.Empty });

                WarningDialog warning = null;
                // The warning's Answer is nested inside the login's Answer: clicking Online opens
                // the login first, and after logging in the network warning appears, leaving the
                // mode at Service instead of Online.
                Ui.Answer<CareSuiteLoginDialog>(
                    () => warning = Ui.Answer<WarningDialog>(Ui.Field<ToolStripMenuItem>(network, "onlineToolStripMenuItem").PerformClick, shown => shown.Close()),
                    dialog =>
                    {
                        dialog.SetCredentials("technician", "secret");
                        Ui.Click(dialog, "Log in");
                    });
                Assert.Equal(Resources.Dialog_Title_NetworkConnectionUnavailable, warning.Text);
                Assert.Equal(ApplicationOperatingMode.Service, tool.Service<ApplicationOperatingModeManager>().CurrentApplicationOperatingMode);
                Assert.True(Ui.WaitFor(() => tool.Devices.AreAllDevicesDetected));
            });
        }
    }
}
