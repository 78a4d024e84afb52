/*
 * Drives the entries of the main window's menus and checks the dialog, window change or device
 * action each one leads to. Tests start the application through TestServiceTool with a device list
 * line, find menu items by their private field names with Ui.Menu, and handle the modal dialog a
 * click opens through Ui.Answer, which returns that dialog so its text can still be checked after
 * it was closed. NoPhone and Phone are the device lines shared with the other test classes, and
 * Edit commits a preference change the way the preferences dialog would. SlowAccessor keeps device
 * support initialising so that exit can be tried during start-up.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.ServiceToolApplicationUI.Forms;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
    using Nokia.CareSuite.WinForms.Controls;
    using Nokia.CareSuite.WinForms.Forms;
    using Nokia.CareSuite.WinForms.Views;
    using Xunit;

    public class MenuTests
    {
        /// <summary>
        /// One USB connection on port 1 with nothing attached; a device line is key=value pairs
        /// separated by semicolons and ended by a newline.
        /// </summary>
        internal const string NoPhone = "connection=USB; port=1\n";
        /// <summary>
        /// A ready phone of product RM-1 on the same port, with nickname and model; the feature
        /// tests rely on this product enabling Flashing.
        /// </summary>
        internal const string Phone = "connection=USB; port=1; device=RM-1; nickname=Mine; model=Nokia 1\n";

        [Fact]
        public void OpenConnectionManagementReportsTheMissingShortcut()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                // The test folder holds no connection management shortcut, so the command fails
                // with FileNotFoundException, which the exception dialog shows.
                ExceptionDialog fromMenu = Ui.Answer<ExceptionDialog>(() => Ui.Menu(tool.Mainframe, "openConnectionManagementToolStripItem").PerformClick(), dialog => dialog.Close());
                Assert.IsType<FileNotFoundException>(fromMenu.Exception);
                Assert.Equal(Resources.OpenConnectionManagementCommand_ShortcutNotFound, fromMenu.Exception.Message);

                // With no feature selected, the welcome screen is the first control of the work
                // area, and its link runs the same command.
                WelcomeScreen welcome = (WelcomeScreen)Ui.Field<PluginWorkArea>(tool.Mainframe, "mainContentArea").Controls[0];
                LinkLabel link = welcome.OpenConnectionManagementLinkLabel;
                // OnLinkClicked is protected, so it is invoked by reflection with an argument
                // holding no link, which raises LinkClicked as a click would.
                ExceptionDialog fromLink = Ui.Answer<ExceptionDialog>(() => typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(null) }), dialog => dialog.Close());
                Assert.IsType<FileNotFoundException>(fromLink.Exception);

                // Without an exception service, the failed start is not reported, and nothing throws.
                typeof(Nokia.CareSuite.ApplicationUI.MainframeController).GetProperty("ExceptionService").SetValue(tool.Controller, null);
                // Clicked directly, so any exception escaping the command fails the test.
                Ui.Menu(tool.Mainframe, "openConnectionManagementToolStripItem").PerformClick();
            });
        }

        [Fact]
        public void ExitAsksFirstWhileADeviceIsBusyAndOnlyYesCloses()
        {
            // state=Busy marks the attached device as busy, which makes exit ask for confirmation
            // first.
            TestServiceTool.Run("connection=USB; port=1; device=RM-1; state=Busy\n", tool =>
            {
                ToolStripMenuItem exit = Ui.Menu(tool.Mainframe, "exitToolStripMenuItem");
                // Answering No must leave the window visible; the dialog's message is checked
                // after it was answered.
                WarningDialog first = Ui.Answer<WarningDialog>(exit.PerformClick, dialog => Ui.Click(dialog, "No"));
                Assert.Equal(Resources.ConfirmCloseDialogMessage_DeviceBusy, first.MessageLabel.Text);
                Assert.True(tool.Mainframe.Visible);

                Ui.Answer<WarningDialog>(exit.PerformClick, dialog => Ui.Click(dialog, "Yes"));
                // After Yes the window is either disposed or hidden, and both count as closed.
                Assert.True(tool.Mainframe.IsDisposed || !tool.Mainframe.Visible);
            });
        }

        [Fact]
        public void ExitWhileDeviceSupportInitializesAsksWithItsOwnWarning()
        {
            // Prepare runs on its own here because the tool is built by hand so that ExtraAccessor
            // is set before RunWith starts it.
            TestServiceTool.Prepare(NoPhone);
            // Leaving the using block disposes SlowAccessor, which releases its blocked Initialize
            // once the test is done.
            using (SlowAccessor slow = new SlowAccessor())
            {
                new TestServiceTool { ExtraAccessor = slow }.RunWith(tool =>
                {
                    // While SlowAccessor is still initialising, exit shows a warning with its own
                    // title and message, and Yes still closes the window.
                    WarningDialog warning = Ui.Answer<WarningDialog>(Ui.Menu(tool.Mainframe, "exitToolStripMenuItem").PerformClick, dialog => Ui.Click(dialog, "Yes"));
                    Assert.Equal(Resources.ConfirmCloseDialogTitle_DeviceSupportAcccessorInitializing, warning.Text);
                    Assert.Equal(Resources.ConfirmCloseDialogMessage_DeviceSupportAcccessorInitiing, warning.MessageLabel.Text);
                    Assert.True(tool.Mainframe.IsDisposed || !tool.Mainframe.Visible);
                });
            }
        }

        [Fact]
        public void ViewItemsHideAndShowTheirPanesWithTheirCheckMarks()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                ServiceToolMainframe mainframe = tool.Mainframe;
                ToolStripMenuItem navigation = Ui.Menu(mainframe, "navigationToolStripMenuItem");
                // One click from the shown state hides the navigation panel and clears the check
                // mark.
                navigation.PerformClick();
                Assert.False(Ui.Field<Control>(mainframe, "careSuiteNavigationPanel1").Visible);
                Assert.False(navigation.Checked);

                CollapsibleSplitContainer split = Ui.Field<CollapsibleSplitContainer>(mainframe, "splitContainer1");
                ToolStripMenuItem productInformation = Ui.Menu(mainframe, "productInformationToolStripMenuItem");
                ToolStripMenuItem actionReportLog = Ui.Menu(mainframe, "actionReportLogToolStripMenuItem");
                productInformation.PerformClick();
                actionReportLog.PerformClick();
                // Hiding both product information and the action report log collapses the split
                // container's second panel, so it collapses only when neither pane is shown.
                Assert.True(split.Panel2Collapsed);
                Assert.False(productInformation.Checked || actionReportLog.Checked);

                // Showing one pane again reopens the panel and checks its item.
                actionReportLog.PerformClick();
                Assert.False(split.Panel2Collapsed);
                Assert.True(tool.Controller.ActionReportLogUI.Visible);
                Assert.True(actionReportLog.Checked);
            });
        }

        [Fact]
        public void FullScreenSwitchesTheWindowAndBack()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                ToolStripMenuItem fullScreen = Ui.Menu(tool.Mainframe, "fullScreenToolStripMenuItem");
                // The border style is saved first so the second click can be checked to restore
                // that exact value.
                FormBorderStyle normal = tool.Mainframe.FormBorderStyle;
                fullScreen.PerformClick();
                Assert.Equal(FormBorderStyle.None, tool.Mainframe.FormBorderStyle);
                Assert.True(fullScreen.Checked);

                fullScreen.PerformClick();
                Assert.Equal(normal, tool.Mainframe.FormBorderStyle);
                Assert.False(fullScreen.Checked);
            });
        }

        [Fact]
        public void RefreshIsEnabledForASelectedReadyDeviceAndDetectsItAgain()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                ToolStripMenuItem refresh = Ui.Menu(tool.Mainframe, "refreshToolStripMenuItem");
                // Refresh stays disabled while no device is attached.
                Assert.True(Ui.WaitFor(() => !refresh.Enabled));

                DeviceListDeviceManager devices = (DeviceListDeviceManager)tool.Service<IDeviceManager>();
                // The device manager reads devices.txt in the test folder; rewriting it and
                // calling Rescan attaches the phone as plugging it in would.
                File.WriteAllText(Path.Combine(TestServiceTool.Folder, "devices.txt"), Phone);
                devices.Rescan(true);
                Assert.True(Ui.WaitFor(() => refresh.Enabled));

                // The handler is added after the first detection, so exactly one DevicePredetected
                // shows that Refresh ran detection once more.
                int detections = 0;
                devices.DevicePredetected += (sender, e) => detections++;
                refresh.PerformClick();
                Assert.True(Ui.WaitFor(() => detections == 1 && devices.AreAllDevicesDetected));
            });
        }

        [Fact]
        public void PhoneRecoveryWithoutItsPlugInDoesNothing()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                ToolStripMenuItem phoneRecovery = Ui.Menu(tool.Mainframe, "phoneRecoveryToolStripMenuItem");
                // The count of open forms must be the same before and after the click: without its
                // plug-in the enabled item opens nothing.
                int forms = Application.OpenForms.Count;
                Assert.True(phoneRecovery.Enabled);
                phoneRecovery.PerformClick();
                Assert.Equal(forms, Application.OpenForms.Count);
            });
        }

        [Fact]
        public void RecoveryGuideWithoutItsFileWarns()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                // No recovery guide file exists, so the item shows a warning instead of opening a
                // file.
                WarningDialog warning = Ui.Answer<WarningDialog>(Ui.Menu(tool.Mainframe, "manualPhoneRecoveryGuideToolStripMenuItem").PerformClick, dialog => dialog.Close());
                Assert.Equal(Resources.NoManualPhoneRecoveryGuideWarningMessage, warning.MessageLabel.Text);
            });
        }

        [Fact]
        public void RecoveryGuideBesideTheProgramFolderOpensWithoutWarning()
        {
            // The guide is looked for in the parent of the program folder; the file only needs a
            // PDF header line as content.
            string guide = Path.Combine(TestServiceTool.Folder, "..", "ManualPhoneRecoveryInstructions.pdf");
            File.WriteAllText(guide, "%PDF-1.4");
            try
            {
                TestServiceTool.Run(NoPhone, tool =>
                {
                    // Ui.Answer returns null when no warning dialog appears.
                    Assert.Null(Ui.Answer<WarningDialog>(Ui.Menu(tool.Mainframe, "manualPhoneRecoveryGuideToolStripMenuItem").PerformClick, dialog => dialog.Close()));
                });
            }
            finally
            {
                // Deleted in finally so a failed run leaves no guide behind, since
                // RecoveryGuideWithoutItsFileWarns needs it absent.
                File.Delete(guide);
            }
        }

        [Fact]
        public void SupportedProductsListsTheProductsOfTheAccessors()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                ListBox products = null;
                Ui.Answer<Form>(Ui.Menu(tool.Mainframe, "supportedProductsToolStripMenuItem").PerformClick, dialog =>
                {
                    // The dialog is known only as a Form, so its single ListBox is found among its
                    // descendants; Single throws if there is none or more than one.
                    products = Ui.Descendants(dialog).OfType<ListBox>().Single();
                    dialog.Close();
                });
                // Each entry is an accessor's name, a colon and its product codes.
                Assert.Contains("Stand-in phones: RM-1", products.Items.Cast<string>());
            });
        }

        [Fact]
        public void SystemInformationShowsWhatTheStartCollected()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                SystemInfo info = Ui.Answer<SystemInfo>(Ui.Menu(tool.Mainframe, "systemInformationToolStripMenuItem").PerformClick, dialog => dialog.Close());
                // Finds the row whose first column matches the name and returns its second column;
                // Single throws when the name is missing or repeated.
                Func<string, string> value = name => info.Information.Items.Cast<ListViewItem>().Single(item => item.Text == name).SubItems[1].Text;
                Assert.Equal(UserCredentialManager.ApplicationName, value("ProductSupportToolName"));
                Assert.StartsWith("Nokia.CareSuite.Stubs ", value("ServiceLayerType"));
                // ProductApiLocation equals the test folder without its trailing slash.
                Assert.Equal(TestServiceTool.Folder.TrimEnd('/'), value("ProductApiLocation"));
                Assert.Equal(Environment.MachineName, value("MachineName"));
            });
        }

        [Fact]
        public void TroubleshootingListsTheLogsOfTheFolderInUse()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                ToolStripMenuItem troubleshooting = Ui.Menu(tool.Mainframe, "troubleshootingToolStripMenuItem");
                TroubleShootingDialog standard = Ui.Answer<TroubleShootingDialog>(troubleshooting.PerformClick, dialog => dialog.Close());
                // By default the dialog lists the logs in the trace manager's diagnostic log
                // folder.
                Assert.Equal(CareSuiteTraceManager.DiagnosticLogFolder, standard.LogFolder);
                Assert.Contains(CareSuiteTraceManager.DiagnosticLogFile, standard.LogFiles.Items.Cast<string>());

                string custom = Path.Combine(TestServiceTool.Folder, "CustomLogs");
                ApplicationPreferencesManager preferences = tool.Service<ApplicationPreferencesManager>();
                // The default-folder switch is turned off and then the custom location is set;
                // both edits are committed before the dialog is opened again.
                Edit(preferences, preferences.GetPreference<bool>("CommonLogs/UseDefaultFolder"), false);
                Edit(preferences, preferences.GetPreference<string>("CommonLogs/CommonLogsLocation"), custom);
                TroubleShootingDialog chosen = Ui.Answer<TroubleShootingDialog>(troubleshooting.PerformClick, dialog => dialog.Close());
                Assert.Equal(custom, chosen.LogFolder);
                // With a custom folder, the diagnostic log is listed at Diagnostic/Diagnostic.log
                // under it.
                Assert.Contains(Path.Combine(custom, "Diagnostic", "Diagnostic.log"), chosen.LogFiles.Items.Cast<string>());
            });
        }

        [Fact]
        public void AboutShowsTheApplicationsNameAndVersion()
        {
            TestServiceTool.Run(NoPhone, tool =>
            {
                ToolStripMenuItem about = Ui.Menu(tool.Mainframe, "aboutApplicationToolStripMenuItem");
                Assert.Equal(tool.Mainframe.AboutMenuItemText, about.Text);
                AboutDialog dialog = Ui.Answer<AboutDialog>(about.PerformClick, shown => shown.Close());
                Assert.Contains(Application.ProductName, dialog.MessageLabel.Text);
                Assert.Contains(Application.ProductVersion, dialog.MessageLabel.Text);
            });
        }

        /// <summary>
        /// Edits a preference the way the preferences dialog does: request an edit object, set its
        /// value, then commit it; callers check how the UI reacted right after this returns.
        /// </summary>
        internal static void Edit<T>(ComponentPreferencesManager preferences, Preference<T> preference, T value)
        {
            PreferenceEditObject<T> edit = preferences.RequestPreferenceForEditing(preference);
            edit.Preference.Value = value;
            edit.Commit();
        }

        /// <summary>
        /// Device support whose initialisation goes on until it is disposed.
        /// </summary>
        private sealed class SlowAccessor : IDeviceSupportAccessor, IDisposable
        {
            /// <summary>
            /// Starts unsignalled; Initialize blocks on it until Dispose sets it, and since it is
            /// never reset, any later Initialize returns at once.
            /// </summary>
            private readonly System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);

            public string Name
            {
                get { return "Slow"; }
            }

            public DeviceSupportAccessorState State { get; private set; }

            public DeviceSupportAccessorConfiguration Configuration { get; } = new DeviceSupportAccessorConfiguration();

            public System.Collections.ObjectModel.ReadOnlyCollection<string> SupportedProducts { get; } = new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[0]);

            /// <summary>
            /// Blocks the calling thread with State left at Initializing, which exit detects; State
            /// becomes Initialized only after Dispose.
            /// </summary>
            public void Initialize()
            {
                this.State = DeviceSupportAccessorState.Initializing;
                this.done.WaitOne();
                this.State = DeviceSupportAccessorState.Initialized;
            }

            public void Dispose()
            {
                this.done.Set();
            }
        }
    }
}
