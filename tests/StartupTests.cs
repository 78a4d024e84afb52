/*
 * Covers the start sequence before the main window: login with and without saved credentials, the
 * update check, the previous-instance and reserved-name checks, and startup failures that end the
 * start. Each test sets a TestServiceTool's hook properties and answers the modal dialogs shown
 * before the main window through AnswerStartDialog. It then reads what the start left behind, such
 * as MainWindowShown, StartDialogs, the exit code or the diagnostic log. LoginTool and FailedStart
 * hold the setup and checks that several tests share.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.PlugIns;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
    using Nokia.CareSuite.WinForms.Forms;
    using Xunit;

    public class StartupTests
    {
        [Fact]
        public void OnlineStartWithoutLoginChecksTheFirstUserGroupAndLogsTheFailure()
        {
            // No LoginRequired hook is set, yet in Online mode the start still tries to log in. No
            // credentials are saved, so it fails with IncorrectCredentialsException, which is
            // logged. The user stays signed out while the mode stays Online.
            TestServiceTool.Run(MenuTests.NoPhone, tool =>
            {
                Assert.Equal(ApplicationOperatingMode.Online, tool.Service<ApplicationOperatingModeManager>().CurrentApplicationOperatingMode);
                Assert.False(UserCredentialManager.IsOnline);
                Assert.Contains("An error has occured while logging in. " + typeof(IncorrectCredentialsException).FullName, File.ReadAllText(CareSuiteTraceManager.DiagnosticLogFile));
            }, "NetworkOperatingMode=Online");
        }

        [Fact]
        public void LoginDialogFillsTheSavedCredentialsAndLetsTheUserRetry()
        {
            // The saved password is wrong, so the first Log in fails and the dialog comes back
            // with its error field visible.
            TestServiceTool tool = LoginTool("technician", "wrong");
            tool.AnswerStartDialog = dialog =>
            {
                CareSuiteLoginDialog login = (CareSuiteLoginDialog)dialog;
                // One handler answers both showings of the dialog; the visible error field tells
                // the second apart from the first.
                if (!login.ErrorFieldVisible)
                {
                    Assert.Equal("technician", Ui.Field<TextBox>(login, "userName").Text);
                    Assert.Equal("wrong", Ui.Field<TextBox>(login, "password").Text);
                    Ui.Click(login, "Log in");
                    return;
                }

                // The expected text is the element at index 1 of what TranslateLoginException
                // gives for that exception.
                Assert.Equal(CareSuiteLoginDialog.TranslateLoginException(new IncorrectCredentialsException())[1], login.ErrorFieldText);
                login.SetCredentials("technician", "secret");
                Ui.Click(login, "Log in");
            };
            tool.RunWith(running => Assert.Equal("technician", UserCredentialManager.CurrentUserCredential.Login));
            Assert.True(tool.MainWindowShown);
            // Exactly the two showings of the login dialog were recorded.
            Assert.Equal(2, tool.StartDialogs.Count);
        }

        [Fact]
        public void LoginDialogIgnoreWorksOfflineAndCancelExits()
        {
            // A null user writes no cookie. Choosing Work offline still reaches the main window,
            // in Offline mode.
            TestServiceTool offline = LoginTool(null, null);
            offline.AnswerStartDialog = dialog => Ui.Click(dialog, "Work offline");
            offline.RunWith(running => Assert.Equal(ApplicationOperatingMode.Offline, running.Service<ApplicationOperatingModeManager>().CurrentApplicationOperatingMode));
            Assert.True(offline.MainWindowShown);

            // Cancel ends the start before any main window.
            TestServiceTool cancelled = LoginTool(null, null);
            cancelled.AnswerStartDialog = dialog => Ui.Click(dialog, "Cancel");
            cancelled.RunWith(running => { });
            Assert.False(cancelled.MainWindowShown);
        }

        [Fact]
        public void LoginFromCookieLogsInWithoutTheDialog()
        {
            TestServiceTool tool = LoginTool("technician", "secret");
            // The handler would close any dialog, but the empty StartDialogs shows that the cookie
            // login needed none.
            tool.LogInFromCookie = true;
            tool.AnswerStartDialog = dialog => dialog.Close();
            tool.RunWith(running => Assert.Equal("technician", UserCredentialManager.CurrentUserCredential.Login));
            Assert.True(tool.MainWindowShown);
            Assert.Empty(tool.StartDialogs);
        }

        [Fact]
        public void NewerPacketIsReportedAndHandedToTheMissingLauncher()
        {
            // The .info file in the folder named by AdminApplicationLocation gives this
            // application the id 42. Of the packets listed, the newest for 42 is 99.0.0; the
            // higher 100.0.0 belongs to id 7 and must not be chosen.
            string admin = Path.Combine(TestServiceTool.Folder, "Admin");
            Directory.CreateDirectory(admin);
            File.WriteAllText(Path.Combine(admin, Assembly.GetEntryAssembly().GetName().Name + ".info"), "<Info><ApplicationId>42</ApplicationId></Info>");
            File.WriteAllText(Path.Combine(TestServiceTool.Folder, "installationpackets.txt"), "42|1.0.0|old\n42|99.0.0|new\n7|100.0.0|other\n");
            Environment.SetEnvironmentVariable("AdminApplicationLocation", admin);
            try
            {
                TestServiceTool tool = LoginTool("technician", "secret");
                // The update check reads the id from that .info file.
                tool.UpdatesAvailable = tool.UpdateOfThisApplicationAvailable;
                string launcherError = null;
                tool.AnswerStartDialog = dialog =>
                {
                    CareSuiteLoginDialog login = (CareSuiteLoginDialog)dialog;
                    // The launcher cannot be found, so handing the update over fails and the login
                    // dialog shows the error. The test records the error and cancels.
                    if (login.ErrorFieldVisible)
                    {
                        launcherError = login.ErrorFieldText;
                        Ui.Click(login, "Cancel");
                    }
                    else
                    {
                        Ui.Click(login, "Log in");
                    }
                };
                tool.RunWith(running => { });
                Assert.Equal("99.0.0", tool.UpdateVersion);
                Assert.Equal("Please check if Application Launcher is installed.", launcherError);
            }
            finally
            {
                // The variable belongs to the whole process, so it is cleared even when an
                // assertion fails.
                Environment.SetEnvironmentVariable("AdminApplicationLocation", null);
            }
        }

        [Fact]
        public void PreviousInstanceAsksAndRetryChecksAgainWhileAbortEnds()
        {
            TestServiceTool.Prepare(MenuTests.NoPhone);
            int checks = 0;
            // checks++ == 0 is true only on the first call, so the first check finds a previous
            // instance and the check after Retry passes.
            TestServiceTool retried = new TestServiceTool { PreviousInstance = () => checks++ == 0 };
            retried.AnswerStartDialog = dialog =>
            {
                Assert.Equal(Resources.ServiceToolApplicationInitializationError, ((UserInteractionDialog)dialog).MessageLabel.Text);
                Ui.Click(dialog, "Retry");
            };
            retried.RunWith(running => { });
            Assert.True(retried.MainWindowShown);

            // Abort ends the start with exit code -1 and no main window.
            TestServiceTool aborted = new TestServiceTool { PreviousInstance = () => true, AnswerStartDialog = dialog => Ui.Click(dialog, "Abort") };
            Assert.Equal(-1, aborted.RunWith(running => { }));
            Assert.False(aborted.MainWindowShown);
        }

        [Fact]
        public void PreviousInstanceIsAnotherMonoProcessOfThisExecutableNotItselfNorAShellNamingIt()
        {
            TestServiceTool tool = new TestServiceTool();
            string executable = Assembly.GetEntryAssembly().Location;
            // sh -c runs the sleep, and the quoted path becomes the shell's $0, so the shell only
            // names this executable on its command line.
            using (Process shell = Process.Start("sh", "-c \"sleep 30; true\" \"" + executable + "\""))
            {
                // Until it has started, the new process still has this one's command line.
                Assert.True(Ui.WaitFor(() => !tool.PreviousInstanceRunning()));
                shell.Kill();
            }

            // This executable is the test runner; with -wait another one stays until its input ends.
            ProcessStartInfo other = new ProcessStartInfo("mono", "\"" + executable + "\" Nokia.CareSuite.SamplePlugIns.dll -wait") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            // A second mono process running the same executable must count as a previous instance
            // once it has started.
            using (Process running = Process.Start(other))
            {
                Assert.True(Ui.WaitFor(tool.PreviousInstanceRunning));
                running.Kill();
            }
        }

        [Fact]
        public void ReservedApplicationNameReportsTheOtherToolByName()
        {
            TestServiceTool.Prepare(MenuTests.NoPhone);
            // The reservation file holds a process id and a tool name joined by '|'; the sleep
            // process supplies an id that stays alive.
            string reservation = Path.Combine(Path.GetTempPath(), "CareSuiteApplication.reservation");
            using (Process other = Process.Start("sleep", "30"))
            {
                File.WriteAllText(reservation, other.Id + "|Other Tool");
                try
                {
                    TestServiceTool tool = new TestServiceTool();
                    tool.AnswerStartDialog = dialog =>
                    {
                        Assert.Equal(string.Format(Resources.ServiceToolApplicationInitializationErrorAnotherApplicationRunning, "Other Tool"), ((UserInteractionDialog)dialog).MessageLabel.Text);
                        Ui.Click(dialog, "Abort");
                    };
                    // The AssemblyTitle argument names this tool Test Tool, unlike the reserved
                    // Other Tool. The start shows the another-application message with the other
                    // name and returns -1 on Abort.
                    Assert.Equal(-1, tool.RunWith(running => { }, "AssemblyTitle: Test Tool"));

                    // Held under this tool's own name, it is left to the previous-instance check.
                    File.WriteAllText(reservation, other.Id + "|Test Tool");
                    string asked = null;
                    TestServiceTool same = new TestServiceTool { PreviousInstance = () => true };
                    same.AnswerStartDialog = dialog =>
                    {
                        // If the sleep had ended before the dialog, the recorded text could not
                        // match, so the assertion also catches a reservation that lapsed.
                        asked = other.HasExited ? "after the other tool ended" : ((UserInteractionDialog)dialog).MessageLabel.Text;
                        Ui.Click(dialog, "Abort");
                    };
                    Assert.Equal(-1, same.RunWith(running => { }, "AssemblyTitle: Test Tool"));
                    Assert.Equal(Resources.ServiceToolApplicationInitializationError, asked);
                }
                finally
                {
                    // The sleep and the reservation file in the shared temp folder are removed
                    // whatever the outcome.
                    if (!other.HasExited)
                    {
                        other.Kill();
                    }

                    File.Delete(reservation);
                }
            }
        }

        [Fact]
        public void StartupFailuresShowTheirDialogAndEndTheStart()
        {
            TestServiceTool.Prepare(MenuTests.NoPhone);
            XmlDocument broken = new XmlDocument();
            // A default preference of an unknown type makes the start fail with
            // InitializationException.
            broken.LoadXml("<Preferences><Preference name=\"Broken\" type=\"NoSuchType\" value=\"1\" /></Preferences>");
            Assert.Equal(Resources.StartupErrorMessageInitializationFailure, FailedStart<InitializationException>(new TestServiceTool { BrokenDefaults = broken }));

            // A start with no device support accessors fails the same way and shows the same
            // message.
            Assert.Equal(Resources.StartupErrorMessageInitializationFailure, FailedStart<InitializationException>(new TestServiceTool { WithoutDeviceSupport = true }));

            string brokenPlugIn = Path.Combine(TestServiceTool.Folder, "Zz.Broken.dll");
            // A file in the tool's folder that is not an assembly makes the plug-in scan fail with
            // PlugInScanException.
            File.WriteAllText(brokenPlugIn, "not an assembly");
            try
            {
                Assert.Equal(Resources.StartupErrorMessagePlugInScanFailed, FailedStart<PlugInScanException>(new TestServiceTool()));
            }
            finally
            {
                // The file is removed even on failure, since later starts would scan it too.
                File.Delete(brokenPlugIn);
            }
        }

        /// <summary>
        /// Starts the tool, which is to fail with T; returns the message its error dialog showed.
        /// </summary>
        private static string FailedStart<T>(TestServiceTool tool) where T : Exception
        {
            string shown = null;
            tool.AnswerStartDialog = dialog =>
            {
                // Every startup failure dialog carries the same title.
                Assert.Equal(Resources.StartUpErrorTitle, dialog.Text);
                shown = ((ExceptionDialog)dialog).MessageLabel.Text;
                dialog.Close();
            };
            // The exception leaves Start itself, not a test callback, so RunWith lets it through
            // unwrapped and Assert.Throws sees its exact type.
            Assert.Throws<T>(() => tool.RunWith(running => { }));
            Assert.False(tool.MainWindowShown);
            return shown;
        }

        /// <summary>
        /// A tool that requires login, with the credentials remembered for the first user group.
        /// </summary>
        private static TestServiceTool LoginTool(string user, string password)
        {
            TestServiceTool.Prepare(MenuTests.NoPhone);
            if (user != null)
            {
                // The cookie holds the user and then the password on two lines, in the Preferences
                // folder that Prepare has just recreated.
                File.WriteAllLines(Path.Combine(TestServiceTool.Folder, "Preferences", "Service Partners.cookie"), new[] { user, password });
            }

            return new TestServiceTool { LoginRequired = () => true };
        }
    }
}
