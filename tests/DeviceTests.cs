/*
 * Drives a test service tool through device description strings and checks how the navigation
 * panel, product list, refresh button, status bar, work area and detection dialogs react. Each
 * test starts the tool with TestServiceTool.Run on one description, where each line gives one
 * connection and, with device=, the phone on it. ChangeDevices then swaps the whole description to
 * plug in, unplug or change phones. Results reach the UI later than the change that causes them,
 * so checks poll with Ui.WaitFor, and dialogs are answered through Ui.Answer. Private controls are
 * reached by field name through Ui.Field, so renaming such a field in the main frame or the
 * navigation panel breaks these tests.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Nokia.CareSuite.ApplicationUI.Controls;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.PlugIns.DeviceDetection;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.WinForms.Controls;
    using Nokia.CareSuite.WinForms.Forms;
    using Nokia.CareSuite.WinForms.Views;
    using Xunit;

    public class DeviceTests
    {
        /// <summary>
        /// A USB phone with a nickname; the product list shows it as the connection name, the
        /// device, then the nickname in brackets: USB: RM-1 (Mine).
        /// </summary>
        private const string PhoneOnUsb = "connection=USB; port=1; device=RM-1; nickname=Mine\n";
        /// <summary>
        /// A phone on Cable without a nickname, so its entry is just Cable: RM-2.
        /// </summary>
        private const string PhoneOnCable = "connection=Cable; port=4; device=RM-2\n";

        [Fact]
        public void ProductListShowsTheFixedEntriesDevicesAndShownConnectionsInGroups()
        {
            // The Serial connection has hint=Hidden and is missing from the expected list, so a
            // hidden connection is never offered; the Cable port with flash=true is still listed
            // as a bare connection.
            TestServiceTool.Run(PhoneOnUsb + "connection=Bluetooth; port=2\nconnection=Serial; port=3; hint=Hidden\nconnection=Cable; port=4; flash=true\n", tool =>
            {
                GroupableComboBox products = Products(tool);
                string[] expected = { Resources.NoConnectionProductSelectionListItem, Resources.AutoConnectionSelectionProductSelectionListItem, "USB: RM-1 (Mine)", "Bluetooth", "Cable" };
                Assert.True(Ui.WaitFor(() => Texts(products).SequenceEqual(expected)));
                // itemsWithSeparator must hold exactly the items at positions 0, 1 and 2, which
                // are the two fixed entries and the USB phone, and none of the bare connections
                // after them.
                List<object> grouped = Ui.Field<List<object>>(products, "itemsWithSeparator");
                Assert.Equal(new[] { 0, 1, 2 }, grouped.Select(item => products.Items.IndexOf(item)).OrderBy(index => index));
            });
        }

        [Fact]
        public void ProductListWithoutManualSelectionHoldsOnlyTheDevices()
        {
            // The trailing argument sets IsManualConnectionSelectionEnabled to False; the list
            // then drops both fixed entries and the bare Bluetooth connection and keeps only the
            // phone.
            TestServiceTool.Run(PhoneOnUsb + "connection=Bluetooth; port=2\n", tool =>
            {
                GroupableComboBox products = Products(tool);
                Assert.True(Ui.WaitFor(() => Texts(products).SequenceEqual(new[] { "USB: RM-1 (Mine)" })));
            }, "NavigationPanelPreferences/IsManualConnectionSelectionEnabled=False");
        }

        [Fact]
        public void AutoModeSelectsArrivingDevicesHandsThemOnAndFallsBackToTheWelcomeScreen()
        {
            // Starts with two bare connections and no phone, so the first ChangeDevices plugs a
            // phone in while the automatic entry is in effect.
            TestServiceTool.Run("connection=USB; port=1\nconnection=Cable; port=4\n", tool =>
            {
                NavigationPanelController navigation = tool.Controller.NavigationController;
                tool.ChangeDevices(PhoneOnUsb + "connection=Cable; port=4\n");
                // The current device, the DetectionScreen in the work area and finished detection
                // need not appear at the same moment, so one wait requires all three together.
                Assert.True(Ui.WaitFor(() => navigation.CurrentDevice != null && WorkArea(tool) is DetectionScreen && tool.Devices.AreAllDevicesDetected));
                Assert.Equal("USB", navigation.CurrentDevice.Connection.Name);
                Assert.True(Ui.WaitFor(() => tool.Controller.ProductInfoController.ProductInformationUI.Display.Text.Contains("Connection: USB")));
                Assert.Contains(" on USB.", tool.Controller.ActionReportLogUI.Display.Text);

                // Adds a second phone on Cable and then removes the USB one; the selection must
                // move to the remaining Cable phone without any pick.
                tool.ChangeDevices(PhoneOnUsb + PhoneOnCable);
                Assert.True(Ui.WaitFor(() => tool.Devices.Devices.Count == 2 && tool.Devices.AreAllDevicesDetected));
                tool.ChangeDevices("connection=USB; port=1\n" + PhoneOnCable);
                Assert.True(Ui.WaitFor(() => navigation.CurrentDevice != null && navigation.CurrentDevice.Connection.Name == "Cable"));

                // With no phone left, the current device clears and the work area goes back to the
                // WelcomeScreen.
                tool.ChangeDevices("connection=USB; port=1\nconnection=Cable; port=4\n");
                Assert.True(Ui.WaitFor(() => navigation.CurrentDevice == null && WorkArea(tool) is WelcomeScreen));
            });
        }

        [Fact]
        public void PickingEntriesFollowsTheSelectionRules()
        {
            TestServiceTool.Run(PhoneOnUsb + "connection=Bluetooth; port=2\n", tool =>
            {
                NavigationPanelController navigation = tool.Controller.NavigationController;
                GroupableComboBox products = Products(tool);
                Assert.True(Ui.WaitFor(() => navigation.CurrentDevice != null));

                // The no-connection entry clears both the current device and the selected
                // connection.
                Pick(products, Resources.NoConnectionProductSelectionListItem);
                Assert.Null(navigation.CurrentDevice);
                Assert.Null(navigation.NavigationSelectionItem.SelectedConnection);

                // A bare connection becomes the selected connection but gives no current device.
                Pick(products, "Bluetooth");
                Assert.Null(navigation.CurrentDevice);
                Assert.Equal("Bluetooth", navigation.NavigationSelectionItem.SelectedConnection.Name);

                Pick(products, "USB: RM-1 (Mine)");
                Assert.Equal("USB", navigation.CurrentDevice.Connection.Name);

                // Going through no-connection back to the automatic entry reselects the phone, and
                // the list then shows the phone's entry instead of the automatic one.
                Pick(products, Resources.NoConnectionProductSelectionListItem);
                Pick(products, Resources.AutoConnectionSelectionProductSelectionListItem);
                Assert.NotNull(navigation.CurrentDevice);
                Assert.Equal("USB: RM-1 (Mine)", products.SelectedItem.ToString());
            });
        }

        [Fact]
        public void RefreshButtonRefreshesASelectedRefreshableConnection()
        {
            // USB starts with initialised=false, and the checks at the end show that a refresh
            // makes it fully initialised; Bluetooth has refreshable=false, which keeps the button
            // disabled while it is picked.
            TestServiceTool.Run("connection=USB; port=1; initialised=false\nconnection=Bluetooth; port=2; refreshable=false\n", tool =>
            {
                GroupableComboBox products = Products(tool);
                Button refresh = RefreshButton(tool);
                Pick(products, "Bluetooth");
                Assert.False(refresh.Enabled);

                Pick(products, "USB");
                Assert.True(refresh.Enabled);
                IConnection refreshed = null;
                // The checks right after PerformClick do not wait, so they rely on
                // ConnectionModified being raised before the click returns.
                tool.Devices.ConnectionModified += (sender, e) => refreshed = e.Connection;
                refresh.PerformClick();
                Assert.Equal("USB", refreshed.Name);
                Assert.True(refreshed.IsFullyInitialised);
            });
        }

        [Fact]
        public void RefreshButtonStaysDisabledWhileAnyListedDeviceIsStillDetecting()
        {
            // A USB phone left at state=Inactive with detection=UnableToIdentify, so detection
            // never finishes for it.
            const string Undetected = "connection=USB; port=1; device=RM-1; state=Inactive; detection=UnableToIdentify\n";
            TestServiceTool.Run(Undetected + PhoneOnCable, tool =>
            {
                GroupableComboBox products = Products(tool);
                // Four entries means the two fixed entries plus both phones, with the undetected
                // USB phone selected at first.
                Assert.True(Ui.WaitFor(() => products.Items.Count == 4 && products.SelectedItem.ToString() == "USB: RM-1"));
                Assert.False(RefreshButton(tool).Enabled);

                // The selected phone's busy spell ending does not enable it either.
                Pick(products, "Cable: RM-2");
                // state=Busy on the selected Cable phone disables the list; waiting for the list
                // to be enabled again makes sure the busy spell is over before the refresh button
                // is checked.
                tool.ChangeDevices(Undetected + "connection=Cable; port=4; device=RM-2; state=Busy\n");
                Assert.True(Ui.WaitFor(() => !products.Enabled));
                tool.ChangeDevices(Undetected + PhoneOnCable);
                Assert.True(Ui.WaitFor(() => products.Enabled));
                Assert.False(RefreshButton(tool).Enabled);
            });
        }

        [Fact]
        public void StatusBarShowsDeviceNoticesAndClearsThoseOfRemovedDevices()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                // statusLabel is the main frame's status bar text, read directly by field name.
                ToolStripStatusLabel status = Ui.Field<ToolStripStatusLabel>(tool.Mainframe, "statusLabel");
                tool.ChangeDevices(PhoneOnUsb);
                // The completion notice is formatted with the connection name and the port, here
                // USB and 1, and carries an image.
                Assert.True(Ui.WaitFor(() => status.Text == string.Format(Resources.OnDeviceDetectionCompleted_OnConnection, "USB", "1")));
                Assert.NotNull(status.Image);

                tool.ChangeDevices(MenuTests.NoPhone);
                // Unplugging the phone must clear its notice within the shorter wait of 1000.
                Assert.True(Ui.WaitFor(() => string.IsNullOrEmpty(status.Text), 1000));
            });
        }

        [Fact]
        public void TimedDeviceNoticesClearThemselves()
        {
            TestServiceTool.Run(PhoneOnUsb, tool =>
            {
                ToolStripStatusLabel status = Ui.Field<ToolStripStatusLabel>(tool.Mainframe, "statusLabel");
                // error=Port closed makes the same phone report a connection error, which shows
                // the connected-error notice formatted with USB.
                tool.ChangeDevices("connection=USB; port=1; device=RM-1; nickname=Mine; error=Port closed\n");
                Assert.True(Ui.WaitFor(() => status.Text == string.Format(Resources.OnDeviceConnectedError_OnConnection, "USB")));
                // No further device change follows, so the notice must clear by itself, within a
                // wait of 7000.
                Assert.True(Ui.WaitFor(() => string.IsNullOrEmpty(status.Text), 7000));
            });
        }

        [Fact]
        public void DetectionPromptAsksTheUserAndHandsTheAnswerBack()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                DetectionStep step = null;
                tool.Devices.DeviceDetectionPendingUserInteraction += (sender, e) => step = e.SenderStep;
                // The prompt= value holds the title, the message, one detail text and the
                // ChoiceSet name, split by bars; the dialog's title and message are checked, and
                // the question is answered No.
                UserInteractionDialog dialog = Ui.Answer<UserInteractionDialog>(
                    () => tool.ChangeDevices("connection=USB; port=1; device=RM-1; prompt=Flash mode|Is the phone in flash mode?|Hold the power key|YesNo\n"),
                    shown =>
                    {
                        Assert.Equal("Flash mode", shown.Text);
                        Assert.Equal("Is the phone in flash mode?", shown.MessageLabel.Text);
                        Ui.Click(shown, "No");
                    });
                Assert.NotNull(dialog);
                // The step arrives through DeviceDetectionPendingUserInteraction, possibly after
                // the dialog has closed, hence the wait.
                Assert.True(Ui.WaitFor(() => step != null));
                // The answer reaches the detection step as the number of ChoiceCode.No, which is
                // why the enum is cast to int.
                Assert.Equal((int)UserInteractionDialog.ChoiceCode.No, step.UserInteractionData.ChoiceIdResult);
            });
        }

        [Fact]
        public void DetectionPromptOfAnUnselectedDeviceWaitsUntilItIsSelected()
        {
            TestServiceTool.Run(PhoneOnUsb + "connection=Cable; port=4\n", tool =>
            {
                // The USB phone is made current first, so the Cable phone that brings the prompt
                // is not the selected device.
                Assert.True(Ui.WaitFor(() => tool.Controller.NavigationController.CurrentDevice != null));
                tool.ChangeDevices(PhoneOnUsb + "connection=Cable; port=4; device=RM-2; prompt=Question|Continue?||OkCancel\n");
                // The False assertion waits out the full 1000 to show that the question is held
                // back while its phone is not selected.
                Assert.False(Ui.WaitFor(() => Application.OpenForms.OfType<UserInteractionDialog>().Any(), 1000));

                // Picking the Cable phone, whose entry reads Cable: New device at this point,
                // releases the held question, which is then answered OK.
                UserInteractionDialog dialog = Ui.Answer<UserInteractionDialog>(() => Pick(Products(tool), "Cable: New device"), shown => Ui.Click(shown, "OK"));
                Assert.Equal("Continue?", dialog.MessageLabel.Text);
            });
        }

        [Fact]
        public void WaitingDetectionPromptGoesOnWhenItsPhoneOrTheSelectedOneIsUnplugged()
        {
            // A Cable phone whose detection asks an OK/Cancel question.
            const string Waiting = "connection=Cable; port=4; device=RM-2; prompt=Question|Continue?||OkCancel\n";
            TestServiceTool.Run(PhoneOnUsb + "connection=Cable; port=4\n", tool =>
            {
                NavigationPanelController navigation = tool.Controller.NavigationController;
                DetectionStep step = null;
                tool.Devices.DeviceDetectionPendingUserInteraction += (sender, e) => step = e.SenderStep;
                Assert.True(Ui.WaitFor(() => navigation.CurrentDevice != null));
                tool.ChangeDevices(PhoneOnUsb + Waiting);
                Assert.False(Ui.WaitFor(() => Application.OpenForms.OfType<UserInteractionDialog>().Any(), 1000));
                // Unplugging the waiting phone must show no dialog at all, so Answer gives null,
                // yet the step's handled event must still be set so that detection goes on.
                Assert.Null(Ui.Answer<UserInteractionDialog>(() => tool.ChangeDevices(PhoneOnUsb + "connection=Cable; port=4\n"), shown => Ui.Click(shown, "Cancel")));
                Assert.True(Ui.Field<ManualResetEvent>(step, "handled").WaitOne(0));

                // In the second round the question is held again, and unplugging the selected USB
                // phone, which leaves its bare connection, lets it show; after OK, detection
                // completes and the Cable phone becomes current.
                tool.ChangeDevices(PhoneOnUsb + Waiting);
                Assert.False(Ui.WaitFor(() => Application.OpenForms.OfType<UserInteractionDialog>().Any(), 1000));
                Assert.NotNull(Ui.Answer<UserInteractionDialog>(() => tool.ChangeDevices("connection=USB; port=1\n" + Waiting), shown => Ui.Click(shown, "OK")));
                Assert.True(Ui.WaitFor(() => tool.Devices.AreAllDevicesDetected && navigation.CurrentDevice.Connection.Name == "Cable"));
            });
        }

        [Fact]
        public void NavigationPanelStartsWithoutADeviceManager()
        {
            // The navigation controller is built on a fresh ApplicationCore without the test tool,
            // so Initialize runs with no device manager and must leave the current device null.
            using (ServiceToolNavigationControl panel = new ServiceToolNavigationControl())
            {
                NavigationPanelController navigation = new NavigationPanelController(new Nokia.CareSuite.Framework.ApplicationCore());
                navigation.Initialize(panel);
                Assert.Null(navigation.CurrentDevice);
            }
        }

        [Fact]
        public void BusySelectedDeviceDisablesTheProductListRefreshAndFeatures()
        {
            TestServiceTool.Run(PhoneOnUsb, tool =>
            {
                GroupableComboBox products = Products(tool);
                Button refresh = RefreshButton(tool);
                // The first tool item stands for the features that a busy device must disable.
                Tools tools = Ui.Field<ServiceToolNavigationControl>(tool.Mainframe, "careSuiteNavigationPanel1").Tools;
                Assert.True(Ui.WaitFor(() => tool.Controller.NavigationController.CurrentDevice != null && products.Enabled && tools.ToolItems[0].Enabled));

                // Marking the selected phone Busy disables the list, the refresh button and the
                // first tool together; restoring the description enables all three again.
                tool.ChangeDevices("connection=USB; port=1; device=RM-1; nickname=Mine; state=Busy\n");
                Assert.True(Ui.WaitFor(() => !products.Enabled && !refresh.Enabled && !tools.ToolItems[0].Enabled));

                tool.ChangeDevices(PhoneOnUsb);
                Assert.True(Ui.WaitFor(() => products.Enabled && refresh.Enabled && tools.ToolItems[0].Enabled));
            });
        }

        [Fact]
        public void WelcomeScreenNamesTheSelectedConnectionAndAsksForARefreshUntilItIsReady()
        {
            TestServiceTool.Run("connection=USB; port=1; initialised=false\n", tool =>
            {
                // With only an uninitialised USB connection and nothing picked, the work area must
                // hold the WelcomeScreen; the cast throws if another control is shown there.
                WelcomeScreen welcome = (WelcomeScreen)WorkArea(tool);
                Label prompt = Ui.Field<Label>(welcome, "lblConnectDevice");
                Label refreshNotice = Ui.Field<Label>(welcome, "lblRefreshNotification");
                Assert.Equal(Resources.WelcomeScreen_ConnectDeviceWithoutConnectionInfo, prompt.Text);
                Assert.False(refreshNotice.Visible);

                Pick(Products(tool), "USB");
                // After USB is picked, the prompt names the connection and the refresh notice
                // appears, because the connection is still not initialised.
                Assert.True(Ui.WaitFor(() => prompt.Text == string.Format(Resources.WelcomeScreen_ConnectDeviceWithConnectionInfo, "USB") && refreshNotice.Visible));
            });
        }

        [Fact]
        public void DeviceErrorsShowTheExceptionAndTraceMessages()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                // ReportException runs on a thread-pool thread, so the dialog is raised from
                // outside the UI thread; Answer closes it once it is shown.
                ExceptionDialog dialog = Ui.Answer<ExceptionDialog>(
                    () => ThreadPool.QueueUserWorkItem(state => DeviceErrorReporter.Instance().ReportException(tool.Devices, new IOException("Operation failed", new IOException("Port closed")))),
                    shown => shown.Close());
                Assert.Equal(Resources.NotificationTitle, dialog.Text);
                // The shown message is the outer and inner exception messages joined by a space.
                Assert.Equal("Operation failed Port closed", dialog.MessageLabel.Text);

                // A line with only port=9 names no connection, and the diagnostic log must record
                // that.
                tool.ChangeDevices("port=9\n");
                Assert.Contains("names no connection", File.ReadAllText(CareSuiteTraceManager.DiagnosticLogFile));
            });
        }

        /// <summary>
        /// Goes through two private fields, first the navigation panel in the main frame and then
        /// the combo box in the panel.
        /// </summary>
        internal static GroupableComboBox Products(TestServiceTool tool)
        {
            return Ui.Field<GroupableComboBox>(Ui.Field<ServiceToolNavigationControl>(tool.Mainframe, "careSuiteNavigationPanel1"), "ProductSelectionComboBox");
        }

        /// <summary>
        /// Returns the first control in the main content area, or null when that area is empty.
        /// </summary>
        internal static Control WorkArea(TestServiceTool tool)
        {
            Control.ControlCollection shown = Ui.Field<PluginWorkArea>(tool.Mainframe, "mainContentArea").Controls;
            return shown.Count == 0 ? null : shown[0];
        }

        private static Button RefreshButton(TestServiceTool tool)
        {
            return Ui.Field<Button>(Ui.Field<ServiceToolNavigationControl>(tool.Mainframe, "careSuiteNavigationPanel1"), "refreshButton");
        }

        /// <summary>
        /// The ToString texts of the entries in list order, which is what the tests compare and
        /// pick by.
        /// </summary>
        private static List<string> Texts(GroupableComboBox products)
        {
            return products.Items.Cast<object>().Select(item => item.ToString()).ToList();
        }

        /// <summary>
        /// Picks the entry in the product list as the user would.
        /// </summary>
        private static void Pick(GroupableComboBox products, string text)
        {
            // Waits for the entry to appear and fails the test if it never does, so the First call
            // below always finds a match; if two entries share the text, the first one is used.
            Assert.True(Ui.WaitFor(() => Texts(products).Contains(text)));
            products.SelectedItem = products.Items.Cast<object>().First(item => item.ToString() == text);
            // A condition that is never true turns WaitFor into a fixed pause of 300, which gives
            // the effects of the selection time to arrive before the caller checks them.
            Ui.WaitFor(() => false, 300);
        }
    }
}
