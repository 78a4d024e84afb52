/*
 * Drives a running service tool through its preferences and checks that each change reaches the
 * part that uses it: the preferences dialog, the self-test status labels, the operating mode
 * manager, the device support accessor configuration and the diagnostic log. Every test starts a
 * fresh tool through TestServiceTool.Run, with the device list MenuTests.NoPhone and optional
 * stored values given as "name=value". The checks run inside the callback, which runs once the
 * main window is visible. A change is made either through the dialog or through MenuTests.Edit,
 * and the test then reads back the preference manager or the consumer's state.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Windows.Forms;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Xunit;

    public class PreferenceTests
    {
        /// <summary>
        /// Full name of the boolean preference, group and name joined by a slash. The dialog's
        /// checkbox carries this same string as its control name, which is how the test finds it.
        /// </summary>
        private const string SelfTest = "SelfTestPreferences/IsAutomaticSelfTestEnabled";

        [Fact]
        public void PreferencesDialogShowsEveryPageAndKeepsAConfirmedChange()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                ApplicationPreferencesManager preferences = tool.Service<ApplicationPreferencesManager>();
                // Holds the last preference the manager reports as changed. This proves that
                // confirming the dialog raised the change event, not only that the value was
                // stored.
                Preference changed = null;
                preferences.PreferenceChanged += (sender, e) => changed = e.Preference;
                // Ui.Answer clicks the menu item and hands the modal dialog to the callback while
                // it is shown, then returns that dialog.
                PreferencesDialog dialog = Ui.Answer<PreferencesDialog>(Ui.Menu(tool.Mainframe, "preferencesToolStripMenuItem").PerformClick, shown =>
                {
                    Assert.Equal(new[] { "General", "Self Test", "Data Packages", "Logs", "Notes" }, shown.Pages.TabPages.Cast<TabPage>().Select(page => page.Text));
                    CheckBox selfTest = (CheckBox)Ui.Descendants(shown).Single(control => control.Name == SelfTest);
                    // No value was stored for it, so it starts at its default of true; unchecking
                    // it and pressing OK must commit false.
                    Assert.True(selfTest.Checked);
                    selfTest.Checked = false;
                    Ui.Click(shown, "OK");
                });
                Assert.NotNull(dialog);
                Assert.Equal(SelfTest, changed.FullName);
                Assert.False(preferences.GetPreference<bool>(SelfTest).Value);
            });

            // This second tool is started without Prepare, so the preferences file written by the
            // first run is kept. Reading false here shows that the confirmed change was saved, not
            // just held in memory.
            new TestServiceTool().RunWith(tool => Assert.False(tool.Service<ApplicationPreferencesManager>().GetPreference<bool>(SelfTest).Value));
        }

        [Fact]
        public void SelfTestStatusFollowsItsPreferences()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                // Both labels are private fields of the main window, reached by name through
                // Ui.Field.
                ToolStripStatusLabel status = Ui.Field<ToolStripStatusLabel>(tool.Mainframe, "toolStripStatusAutomaticSelfTestMode");
                ToolStripStatusLabel separator = Ui.Field<ToolStripStatusLabel>(tool.Mainframe, "statusBarSeparator");
                // The stored ShowDisabledSteps=False leaves the label empty and its separator
                // hidden at start.
                Assert.Equal(string.Empty, status.Text);
                Assert.False(separator.Available);

                ApplicationPreferencesManager preferences = tool.Service<ApplicationPreferencesManager>();
                // ShowDisabledSteps is switched on first and the self test then off. The label is
                // polled with Ui.WaitFor rather than read at once.
                MenuTests.Edit(preferences, preferences.GetPreference<bool>("SelfTestPreferences/ShowDisabledSteps"), true);
                MenuTests.Edit(preferences, preferences.GetPreference<bool>(SelfTest), false);
                Assert.True(Ui.WaitFor(() => status.Text == Resources.StatusArea_AutomaticSelfTestDisabled));
                Assert.True(separator.Available);

                MenuTests.Edit(preferences, preferences.GetPreference<bool>(SelfTest), true);
                Assert.True(Ui.WaitFor(() => status.Text == Resources.StatusArea_AutomaticSelfTestEnabled));
            }, "SelfTestPreferences/ShowDisabledSteps=False");
        }

        [Fact]
        public void NetworkOperatingModeChangeSetsThePreferredMode()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                ApplicationPreferencesManager preferences = tool.Service<ApplicationPreferencesManager>();
                ApplicationOperatingModeManager modes = tool.Service<ApplicationOperatingModeManager>();
                // Setting the preference to Online changes only the preferred mode; the current
                // mode stays Offline, so the edit alone does not switch the running tool.
                MenuTests.Edit(preferences, preferences.GetPreference<string>("NetworkOperatingMode"), "Online");
                Assert.Equal(ApplicationOperatingMode.Online, modes.PreferedApplicationOperatingMode);
                Assert.Equal(ApplicationOperatingMode.Offline, modes.CurrentApplicationOperatingMode);
            });
        }

        [Fact]
        public void DataPackageFoldersReachTheDeviceSupportAccessorsAtStartAndOnChange()
        {
            // Two product lists are written before the start: one in a folder named as a search
            // path, one in StoredPackages, which the stored StoragePath reaches through
            // $(ExecutablePath). Finding both products shows that both folder preferences were
            // applied at start.
            string search = Path.Combine(TestServiceTool.Folder, "SearchPackages");
            Directory.CreateDirectory(search);
            File.WriteAllText(Path.Combine(search, "search.products"), "RM-30\n");
            Directory.CreateDirectory(Path.Combine(TestServiceTool.Folder, "StoredPackages"));
            File.WriteAllText(Path.Combine(TestServiceTool.Folder, "StoredPackages", "stored.products"), "RM-31\n");
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                ApplicationPreferencesManager preferences = tool.Service<ApplicationPreferencesManager>();
                // The first accessor's configuration object is taken once and read again after
                // each edit, so the edits must update this same object.
                IDeviceSupportAccessor supportAccessor = tool.Service<DeviceSupportAccessorProvider>().DeviceSupportAccessors[0];
                DeviceSupportAccessorConfiguration accessor = supportAccessor.Configuration;
                Assert.Contains("RM-30", supportAccessor.SupportedProducts);
                Assert.Contains("RM-31", supportAccessor.SupportedProducts);

                MenuTests.Edit(preferences, preferences.GetPreference<string>("DataPackages/StoragePath"), "/data/packages");
                Assert.Equal("/data/packages", accessor.DataPackageStorageDirectory);

                Preference<string> searchPaths = preferences.GetPreference<string>("DataPackages/SearchPaths");
                // Search paths are stored as a bracketed list. $(HOME) is expanded from the
                // environment and the empty Path element is dropped, so three entries give two
                // directories.
                MenuTests.Edit(preferences, searchPaths, "[SearchPaths][Path]$(HOME)/first[/Path][Path][/Path][Path]second[/Path][/SearchPaths]");
                string[] expected = { Environment.GetEnvironmentVariable("HOME") + "/first", "second" };
                Assert.Equal(expected, accessor.DataPackageSearchDirectories);

                // The unclosed list cannot be parsed. The failure appears in an exception dialog
                // holding an XmlException, which the test closes, and the directories keep their
                // previous two entries.
                WinForms.Forms.ExceptionDialog reported = Ui.Answer<WinForms.Forms.ExceptionDialog>(() => MenuTests.Edit(preferences, searchPaths, "[SearchPaths][Path]unclosed"), shown => shown.Close());
                Assert.IsType<System.Xml.XmlException>(reported.Exception);
                Assert.Equal(expected, accessor.DataPackageSearchDirectories);
            }, "DataPackages/SearchPaths=[SearchPaths][Path]" + search + "[/Path][/SearchPaths]", "DataPackages/StoragePath=$(ExecutablePath)/StoredPackages");
        }

        [Fact]
        public void DiagnosticLogAtStartIsTurnedOffOrMovedToItsFolder()
        {
            // The configured folder exists with its Diagnostic subfolder, so the diagnostic log
            // moves there at start.
            string configured = Path.Combine(TestServiceTool.Folder, "ConfiguredLogs");
            Directory.CreateDirectory(Path.Combine(configured, "Diagnostic"));
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                // The stored value keeps its $(ExecutablePath) placeholder, while the folder
                // actually in use is the expanded path under TestServiceTool.Folder.
                Assert.Equal("$(ExecutablePath)/ConfiguredLogs", tool.Service<ApplicationPreferencesManager>().GetPreference<string>("CommonLogs/CommonLogsLocation").Value);
                Assert.Equal(Path.Combine(configured, "Diagnostic"), CareSuiteTraceManager.DiagnosticLogFolder);
            }, "CommonLogs/CommonLogsLocation=$(ExecutablePath)/ConfiguredLogs");

            // This run names a folder that does not exist. As administrator the tool falls back to
            // the default location and resets the value; otherwise the log folder is still the
            // Diagnostic subfolder of the missing one.
            string missing = Path.Combine(TestServiceTool.Folder, "MissingLogs");
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                Preference<string> location = tool.Service<ApplicationPreferencesManager>().GetPreference<string>("CommonLogs/CommonLogsLocation");
                if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    Assert.Equal(location.DefaultValue, location.Value);
                    Assert.Equal(EnvironmentVariableExpander.Expand(Path.Combine(location.DefaultValue, "Diagnostic")), CareSuiteTraceManager.DiagnosticLogFolder);
                }
                else
                {
                    Assert.Equal(Path.Combine(missing, "Diagnostic"), CareSuiteTraceManager.DiagnosticLogFolder);
                }
            }, "CommonLogs/CommonLogsLocation=" + missing);

            // With the log disabled in the stored preferences, no diagnostic log file exists after
            // the start.
            TestServiceTool.Run(MenuTests.NoPhone, tool => Assert.False(File.Exists(CareSuiteTraceManager.DiagnosticLogFile)), "DiagnosticLogPreferences/IsDiagnosticLogEnabled=False");
        }

        [Fact]
        public void DiagnosticLogFollowsItsPreferences()
        {
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                ApplicationPreferencesManager preferences = tool.Service<ApplicationPreferencesManager>();
                Preference<bool> enabled = preferences.GetPreference<bool>("DiagnosticLogPreferences/IsDiagnosticLogEnabled");
                // While the log is off, neither a menu action nor a direct trace write may change
                // the file length.
                MenuTests.Edit(preferences, enabled, false);
                long length = new FileInfo(CareSuiteTraceManager.DiagnosticLogFile).Length;
                Ui.Menu(tool.Mainframe, "phoneRecoveryToolStripMenuItem").PerformClick();
                CareSuiteTracer<PreferenceTests>.WriteInformation("Written while the log is off.");
                Assert.Equal(length, new FileInfo(CareSuiteTraceManager.DiagnosticLogFile).Length);

                MenuTests.Edit(preferences, enabled, true);
                // Moving the common logs folder after turning the log back on makes the file
                // Diagnostic/Diagnostic.log under the new folder. That file is at least as long as
                // the one measured before.
                string moved = Path.Combine(TestServiceTool.Folder, "MovedLogs");
                MenuTests.Edit(preferences, preferences.GetPreference<string>("CommonLogs/CommonLogsLocation"), moved);
                Assert.Equal(Path.Combine(moved, "Diagnostic", "Diagnostic.log"), CareSuiteTraceManager.DiagnosticLogFile);
                Assert.True(new FileInfo(CareSuiteTraceManager.DiagnosticLogFile).Length >= length);
            });
        }
    }
}
