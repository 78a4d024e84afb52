/*
 * Checks how feature plug-ins found beside the executable show up as tool items in the navigation
 * panel and as entries in the Tools menu, and how those items react to preferences, device state
 * and clicks. Each test starts the application through TestServiceTool.Run with a device list line
 * (no device, a ready phone or a custom line) and inspects the running main window from the
 * callback. Settings are changed by committing preference edits through MenuTests.Edit, and the
 * next assertion reads the items without waiting, so the commit must update the UI at once.
 * Private UI members are reached by field name through Ui.Field, or by reflection in
 * ToolItemButton.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System.Linq;
    using System.Windows.Forms;
    using Nokia.CareSuite.ApplicationUI;
    using Nokia.CareSuite.ApplicationUI.Controls;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.SamplePlugIns;
    using Xunit;

    public class FeatureTests
    {
        [Fact]
        public void PlugInScanGroupsTheFeaturePlugInsBesideTheExecutable()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                PlugInControl plugIns = tool.Controller.PlugInControl;
                // The welcome screen must be among the loaded plug-ins even though it is not
                // listed as a feature, so the scan keeps plug-ins that belong to no feature.
                Assert.Contains(plugIns.PlugInManager.PlugIns, item => item.PlugInType == typeof(WelcomeScreen));
                // Features come in the order "Notes", "Flashing"; the tests below index features
                // and tool items by position, so index 1 means Flashing throughout this class.
                Assert.Equal(new[] { "Notes", "Flashing" }, plugIns.Features.Select(feature => feature.Name));
                Feature flashing = plugIns.Features[1];
                // Single throws unless the Flashing feature groups exactly one plug-in.
                Assert.Equal(typeof(FlashingView), flashing.PlugIns.Single().PlugInType);
                Assert.True(flashing.Enabled);
            });
        }

        [Fact]
        public void FeatureItemsFollowTheFeatureSettings()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                Tools tools = ToolsOf(tool);
                ToolStripMenuItem menu = Ui.Menu(tool.Mainframe, "toolsToolStripMenuItem");
                Assert.Equal(new[] { "Notes", "Flashing" }, tools.ToolItems.Select(item => item.Text));
                // The menu holds the feature items, then a separator whose null Text is mapped to
                // an empty string so it can be compared, then the fixed Phone Recovery item.
                Assert.Equal(new[] { "Notes", "Flashing", string.Empty, "Phone Recovery" }, menu.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text ?? string.Empty));

                ApplicationPreferencesManager preferences = tool.Service<ApplicationPreferencesManager>();
                // Naming "Notes" in the disabled list hides its tool item and makes its menu item
                // unavailable, checked right after the commit.
                MenuTests.Edit(preferences, preferences.GetPreference<string>("FeatureSettings/DisabledFeatures"), "Notes");
                Assert.False(tools.ToolItems[0].Visible);
                Assert.False(menu.DropDownItems[0].Available);

                // Order is a comma-separated list of feature names; "Flashing,Notes" swaps the
                // tool items and the first two menu items, while the separator and Phone Recovery
                // stay after them.
                MenuTests.Edit(preferences, preferences.GetPreference<string>("FeatureSettings/Order"), "Flashing,Notes");
                Assert.Equal(new[] { "Flashing", "Notes" }, tools.ToolItems.Select(item => item.Text));
                Assert.Equal(new[] { "Flashing", "Notes" }, menu.DropDownItems.Cast<ToolStripItem>().Take(2).Select(item => item.Text));
            });
        }

        [Fact]
        public void ClickingAFeatureShowsItsViewWithTheSelectedDevice()
        {
            TestServiceTool.Run(MenuTests.Phone, tool =>
            {
                Tools tools = ToolsOf(tool);
                ToolItem flashing = tools.ToolItems[1];
                // With a phone attached, Flashing becomes enabled only once the device is ready,
                // so the test waits before clicking.
                Assert.True(Ui.WaitFor(() => flashing.Enabled));
                // The view instance is taken from the plug-in before the click, so the test can
                // check that the click shows this same instance.
                FlashingView view = (FlashingView)tool.Controller.PlugInControl.Features[1].PlugIns[0].Instance;

                // The button is not public on ToolItem, so it is fetched by reflection and clicked
                // as a user would.
                ToolItemButton(flashing).PerformClick();
                Assert.True(Ui.WaitFor(() => DeviceTests.WorkArea(tool) == view));
                // The view's controller must hold the very device object selected in navigation,
                // not an equal one.
                Assert.Same(tool.Controller.NavigationController.CurrentDevice, view.Controller.Device);
                Assert.True(flashing.Checked);
                Assert.Same(flashing, tools.SelectedItem);
                // Selecting the feature also checks the menu item at index 1, which is Flashing in
                // the default order.
                Assert.True(((ToolStripMenuItem)Ui.Menu(tool.Mainframe, "toolsToolStripMenuItem").DropDownItems[1]).Checked);
            });
        }

        [Fact]
        public void DeviceFeaturesAreEnabledOnlyForAReadyDeviceThePolicyAllows()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                Tools tools = ToolsOf(tool);
                // Without a phone, Notes is enabled and Flashing is not, so only Flashing depends
                // on a device.
                Assert.True(Ui.WaitFor(() => tools.ToolItems[0].Enabled && !tools.ToolItems[1].Enabled));

                // RM-9 gets detected and selected, yet Flashing must stay disabled for half a
                // second, so the policy does not allow this product.
                tool.ChangeDevices("connection=USB; port=1; device=RM-9\n");
                Assert.True(Ui.WaitFor(() => tool.Devices.AreAllDevicesDetected && tool.Controller.NavigationController.CurrentDevice != null));
                // WaitFor with a 500 millisecond limit returns false when the condition never held
                // in that time.
                Assert.False(Ui.WaitFor(() => tools.ToolItems[1].Enabled, 500));

                // Going through the device-less line first removes the previous device before the
                // next one is added.
                tool.ChangeDevices(MenuTests.NoPhone);
                // RM-1 allows Flashing when no features list is given, but this line names only
                // Notes, so Flashing has to stay disabled.
                tool.ChangeDevices("connection=USB; port=1; device=RM-1; features=Notes\n");
                Assert.True(Ui.WaitFor(() => tool.Devices.AreAllDevicesDetected && tool.Controller.NavigationController.CurrentDevice != null));
                Assert.False(Ui.WaitFor(() => tools.ToolItems[1].Enabled, 500));

                tool.ChangeDevices(MenuTests.NoPhone);
                tool.ChangeDevices(MenuTests.Phone);
                // The plain Phone line, RM-1 with no features list, enables both items.
                Assert.True(Ui.WaitFor(() => tools.ToolItems[1].Enabled && tools.ToolItems[0].Enabled));
            });
        }

        [Fact]
        public void NewDeviceFeaturesAreEvaluatedAgainOnceItIsDetected()
        {
            // The device starts with a name that does not enable Flashing; replacing it with the
            // known phone must make the feature check run again.
            TestServiceTool.Run("connection=USB; port=1; device=New device\n", tool =>
            {
                Tools tools = ToolsOf(tool);
                Assert.True(Ui.WaitFor(() => tool.Controller.NavigationController.CurrentDevice != null && tools.ToolItems[0].Enabled));
                Assert.False(tools.ToolItems[1].Enabled);

                tool.ChangeDevices(MenuTests.Phone);
                Assert.True(Ui.WaitFor(() => tools.ToolItems[1].Enabled));
            });
        }

        [Fact]
        public void PlugInPreferencesAddTheirPage()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                string[] pages = null;
                Ui.Answer<PreferencesDialog>(Ui.Menu(tool.Mainframe, "preferencesToolStripMenuItem").PerformClick, shown =>
                {
                    // The page titles are copied inside the handler, while the dialog is still
                    // open.
                    pages = shown.Pages.TabPages.Cast<TabPage>().Select(page => page.Text).ToArray();
                    shown.Close();
                });
                Assert.Contains("Notes", pages);
            });
        }

        /// <summary>
        /// Reads the Tools control from the navigation panel held in the main window's private
        /// field "careSuiteNavigationPanel1".
        /// </summary>
        private static Tools ToolsOf(TestServiceTool tool)
        {
            return Ui.Field<ServiceToolNavigationControl>(tool.Mainframe, "careSuiteNavigationPanel1").Tools;
        }

        private static Button ToolItemButton(ToolItem item)
        {
            // Reads ToolItem's non-public instance property "Button"; if the property were
            // renamed, GetProperty would return null and this line would throw
            // NullReferenceException.
            return (Button)typeof(ToolItem).GetProperty("Button", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(item);
        }
    }
}
