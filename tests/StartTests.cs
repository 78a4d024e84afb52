/*
 * Starts the tool with a two-entry device list and checks what the start builds: the main menu and
 * its File items, the product list in the navigation panel, the welcome screen in the work area,
 * the network notification control in the status bar, and the initialization message in the
 * diagnostic log. All controls are private fields of the main window or the panel, reached by name
 * with Ui.Field.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.WinForms.Controls;
    using Nokia.CareSuite.WinForms.Views;
    using Xunit;

    public class StartTests
    {
        [Fact]
        public void StartBuildsMenusNavigationPanelAndWelcomeScreen()
        {
            // Each line of the device list describes one connection; the two lines become the
            // "USB" and "Bluetooth" entries of the product list.
            TestServiceTool.Run("connection=USB; port=1\nconnection=Bluetooth; port=2\n", tool =>
            {
                ServiceToolMainframe mainframe = tool.Mainframe;
                MenuStrip menu = Ui.Field<MenuStrip>(mainframe, "CareSuiteMainMenuStrip");
                Assert.Equal(new[] { "File", "View", "Tools", "Help" }, menu.Items.Cast<ToolStripItem>().Select(item => item.Text));
                ToolStripMenuItem file = (ToolStripMenuItem)menu.Items[0];
                // The separator item has no text, so a null Text is read as empty.
                Assert.Equal(new[] { "Preferences", "Open Connection Management", string.Empty, "Exit" }, file.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text ?? string.Empty));

                ServiceToolNavigationControl navigation = Ui.Field<ServiceToolNavigationControl>(mainframe, "careSuiteNavigationPanel1");
                GroupableComboBox products = Ui.Field<GroupableComboBox>(navigation, "ProductSelectionComboBox");
                // The product list fills after the main window is up, so the test waits for four
                // entries. The no-connection and automatic entries come first, then one per device
                // in file order.
                Assert.True(Ui.WaitFor(() => products.Items.Count == 4));
                Assert.Equal(
                    new[] { Resources.NoConnectionProductSelectionListItem, Resources.AutoConnectionSelectionProductSelectionListItem, "USB", "Bluetooth" },
                    products.Items.Cast<object>().Select(item => item.ToString()));

                PluginWorkArea workArea = Ui.Field<PluginWorkArea>(mainframe, "mainContentArea");
                Assert.IsType<WelcomeScreen>(workArea.Controls[0]);
                StatusStrip statusBar = Ui.Field<StatusStrip>(mainframe, "statusBar");
                Assert.Contains(statusBar.Items.OfType<ToolStripControlHost>(), host => host.Control is NcsNetworkNotificationControl);
                Assert.Contains(Resources.ProgressReportMainframeInitialized, File.ReadAllText(CareSuiteTraceManager.DiagnosticLogFile));
            });
        }
    }
}
