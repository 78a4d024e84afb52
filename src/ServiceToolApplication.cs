/*
 * Drives start-up of a Windows Forms service tool: single-instance checks, application core
 * creation, login, an optional hand-off of updates to an external launcher, then plug-in scanning,
 * mainframe set-up and the UI message loop. Run performs the instance checks and core
 * initialization. The login methods, once called, either pass an update request to the launcher
 * and run the exit handling, or call FinishInitialization, which builds the rest and then blocks
 * in Application.Run. Plug-in scanning runs on a background thread while the UI thread pumps
 * messages, and the two share an exception field and a completion event. Failures are wrapped in
 * InitializationException or PlugInScanException, and the catch blocks in Run and
 * FinishInitialization show a dialog for each exception type before rethrowing.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Nokia.CareSuite.ApplicationUI;
using Nokia.CareSuite.Framework;
using Nokia.CareSuite.Framework.Diagnostics;
using Nokia.CareSuite.Framework.Model;
using Nokia.CareSuite.Framework.Preferences;
using Nokia.CareSuite.Framework.SystemInformationProvider;
using Nokia.CareSuite.WinForms.Forms;
using Nokia.CareSuite.WinForms.Views;
using Nokia.CareSuite.ServiceToolFramework;
using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
using Nokia.CareSuite.WinForms.Model;
using Nokia.Enterprise;
using Nokia.Enterprise.Repository;
using Nokia.Enterprise.Repository.InstallationPackets;
using Microsoft.Win32;
using Nokia.CareSuite.PlugIns;
using Nokia.CareSuite.DeviceSupportAccess;
using Nokia.CareSuite.WinForms.Components;
using Nokia.CareSuite.ServiceToolApplicationUI.Properties;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    public abstract partial class ServiceToolApplication : CareSuiteApplication
    {
        /// <summary>
        /// Holds an exception caught on the initialization thread. InitializeCoreComponents reads
        /// it on the UI thread only after initializationThreadCompleted is signalled, and rethrows
        /// it there so that background failures reach the start-up dialogs.
        /// </summary>
        private Exception initializationThreadException;
        /// <summary>
        /// Backing delegate for ApplicationCoreStarted. FireApplicationCoreStartedEvent raises it
        /// after the core loads with Success status.
        /// </summary>
        event EventHandler<EventArgs> applicationCoreStarted;
        /// <summary>
        /// Created unsignalled. InitializationThreadRunner sets it in its finally block, so the
        /// waiting loop in InitializeCoreComponents ends whether the thread succeeded or failed.
        /// Because it is auto-reset, a successful wait returns it to the unsignalled state.
        /// </summary>
        private readonly AutoResetEvent initializationThreadCompleted = new AutoResetEvent(false);
        /// <summary>
        /// Starts empty and is only filled by UpdateAvailable when the repository returns a packet.
        /// </summary>
        private string updateVersion = string.Empty;

        /// <summary>
        /// Creates the core loader up front, so that Run, InitializeApplicationCore and the later
        /// service-starting steps all work on the same loader instance.
        /// </summary>
        protected ServiceToolApplication()
        {
            this.ApplicationCoreLoader = new ServiceToolApplicationCoreLoader();
        }

        /// <summary>
        ///  Event to indicate that the ServiceToolApplicationCore has started
        /// </summary>
        public event EventHandler<EventArgs> ApplicationCoreStarted
        {
            // Synchronized accessors lock on this instance while handlers are added or removed.
            // FireApplicationCoreStartedEvent copies the delegate into a local before invoking it,
            // so a concurrent removal cannot leave it calling a null delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.applicationCoreStarted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.applicationCoreStarted -= value;
            }
        }

        /// <summary>
        /// Gets ApplicationCoreLoader for this instance.
        /// </summary>
        public ServiceToolApplicationCoreLoader ApplicationCoreLoader { get; private set; }

        /// <summary>
        /// Gets or sets PlugInControl Object
        /// </summary>
        public PlugInControl PlugInControl { get; private set; }

        /// <summary>
        /// Path under the machine-wide application data folder, built with a trailing separator so
        /// a file name can be appended directly.
        /// </summary>
        protected static readonly string DiagnosticLogLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Nokia\\Nokia Care Suite\\Logs\\Diagnostic\\";

        /// <summary>
        /// Gets ApplicationId
        /// </summary>
        /// <returns>Application id</returns>
        public static string GetApplicationId()
        {
            // Passes the entry assembly's simple name, which has no path or extension.
            return GetApplicationId(Assembly.GetEntryAssembly().GetName().Name);
        }

        /// <summary>
        /// Returns an empty string unless the admin folder, the .info file and exactly one
        /// ApplicationId element all exist; zero or several matching elements both give an empty
        /// result. A malformed file is not caught here, so the exception from XmlDocument.Load
        /// reaches the caller.
        /// </summary>
        public static string GetApplicationId(string applicationName)
        {
            // Expands the $(...) placeholder through the framework's expander; the result is the
            // folder that holds the per-application .info files.
            var adminApplicationLocation = EnvironmentVariableExpander.Expand(@"$(AdminApplicationLocation)");
            string applicationId = string.Empty;

            // Reads the application id from the .info file
            // that has the same name with the executable.
            if (Directory.Exists(adminApplicationLocation))
            {
                var infoPath = adminApplicationLocation + "\\" + applicationName + ".info";
                if (File.Exists(infoPath))
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(infoPath);
                    XmlNodeList nodeList = xDoc.GetElementsByTagName("ApplicationId");
                    if (nodeList.Count == 1)
                    {
                        // InnerXml returns the element's content as markup, so
                        // <ApplicationId>42</ApplicationId> gives "42".
                        applicationId = nodeList.Item(0).InnerXml;
                    }
                }
            }
            return applicationId;
        }

        /// <summary>
        /// Looks the manager up through the core's service manager on every call, so
        /// InitializeApplicationCore must already have set ApplicationContext.ApplicationCore.
        /// </summary>
        public ApplicationOperatingMode GetCurrentApplicationOperatingMode()
        {
            var appOpModeMgr = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<ApplicationOperatingModeManager>();
            return appOpModeMgr.CurrentApplicationOperatingMode;
        }
        /// <summary>
        /// Gets or sets the default values assigned to the preferences of this
        /// service tool application.
        /// </summary>
        protected abstract CareSuitePreferencesAttribute[] GetApplicationPreferenceEditors();

        /// <summary>
        /// Sets the argument to a collection containing all device support accessors 
        /// available for this service tool application.
        /// </summary>
        /// <param name="deviceSupportAccessors">
        /// A ReadOnlyCollection of IDeviceSupportAccessor objects containing all device 
        /// support accessors available for this service tool application.
        /// </param>
        /// 
        protected abstract void SetDeviceSupportAccessors(out ReadOnlyCollection<IDeviceSupportAccessor> deviceSupportAccessors);

        /// <summary>
        /// Default update handling: passes the update request to the external launcher, then runs
        /// the exit handling instead of continuing to FinishInitialization.
        /// </summary>
        protected virtual void ActWhenUpdateAvailable()
        {
            // Falls back to an empty user-group name when there is no current credential or the
            // credential carries no server configuration.
            string ucServerName = (UserCredentialManager.CurrentUserCredential != null && UserCredentialManager.CurrentUserCredential.ServerConfiguration != null) ? UserCredentialManager.CurrentUserCredential.ServerConfiguration.Name : String.Empty;
            // For example, application name "Tool", id "42" and server "Main" give
            // "-update|appname:Tool|appid:42|usergroup:Main". Fields are separated by '|' and each
            // key ends with ':'.
            string messageToSend = string.Format("-update|appname:{0}|appid:{1}|usergroup:{2}", UserCredentialManager.ApplicationName, this.ApplicationId , ucServerName);
            RunApplicationLauncher(messageToSend);
            // Runs the same exit handling as a normal close, which also disposes the application
            // core.
            this.OnApplicationExit(null, EventArgs.Empty);
        }

        /// <summary>
        /// Default path when no update is to be installed: start-up continues without a proxy.
        /// </summary>
        protected virtual void ActWhenUpdateUnavailable()
        {
            FinishInitialization(UserCredentialManager.ApplicationName);
        }

        /// <summary>
        /// Same as the parameterless overload, but the given proxy is passed on to the FiReManager
        /// start in FinishInitialization.
        /// </summary>
        protected virtual void ActWhenUpdateUnavailable(IWebProxy proxy)
        {
            FinishInitialization(UserCredentialManager.ApplicationName, proxy);
        }
        /// <summary>
        /// Called after all core services are created when doing the core initialization.
        /// </summary>
        protected virtual void AddAdditionalServices()
        {
            // The base implementation starts the device manager; an override that does not call
            // the base skips that start.
            ApplicationCoreLoader.StartDeviceManager();
        }

        /// <summary>
        /// Matches by process name only, so any other running process with the same executable name
        /// counts as a previous instance, whatever path it was started from.
        /// </summary>
        protected virtual bool CheckForPreviousInstance()
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                Process currentProcess = Process.GetCurrentProcess();
                if (p.ProcessName == currentProcess.ProcessName && p.Id != currentProcess.Id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Default reports no update. The login paths call this to choose between
        /// ActWhenUpdateAvailable and ActWhenUpdateUnavailable.
        /// </summary>
        protected virtual bool CheckForUpdates()
        {
            return false;
        }

        /// <summary>
        /// Called before the mainframe is shown in finish initialization.
        /// </summary>
        protected virtual void CreateAdditionalPlugins()
        {
        }

        /// <summary>
        /// Completes start-up after login and then blocks in the UI message loop; the 0 is returned
        /// only after that loop ends. Each failure type gets its own dialog and is then rethrown
        /// with the throw statement, so the exception propagates unchanged.
        /// </summary>
        protected int FinishInitialization(string applicationName, IWebProxy proxy)
        {
            try
            {
                // Only warns: start-up carries on even when the network is unavailable.
                NotifyIfNetworkConnectionIsUnavailable();

                // Start the FiReManager
                ApplicationCoreLoader.StartFiReManager(applicationName, proxy);
                
                // Device support accessors are registered and initialized before the splash is
                // shown and before plug-ins are scanned.
                InitializeDeviceSupportAccessors();
                AddAdditionalServices();
                // Run made the splash form the main form; showing it here keeps it visible during
                // the plug-in scan that follows.
                ShowSplashForm();
                // Blocks the UI thread, while still pumping messages, until the background plug-in
                // scan finishes or times out. After a normal return, PlugInControl is set.
                this.InitializeCoreComponents();
                
                // Depends on the previous step, because the mainframe controller is initialized
                // with PlugInControl.
                this.InitializeMainframe();

                // Hook for subclasses. It runs after the mainframe exists but before
                // ShowMainframe.
                this.CreateAdditionalPlugins();
                this.ShowMainframe();

                // Does not return until the application context ends its message loop.
                StartMainThread();
                return 0;
            }
            catch (TimeoutException timeoutException)
            {
                // Raised by InitializeCoreComponents when the plug-in thread exceeds the time
                // limit.
                ShowInitializationTimeoutExceptionDialog(timeoutException);
                throw;
            }
            catch (PlugInScanException scanException)
            {
                // Caught ahead of the InitializationException and general handlers, so that
                // plug-in scan failures get their own dialog.
                ShowPlugInScanningFailedExceptionDialog(scanException);
                throw;
            }
            catch (InitializationException initException)
            {
                ShowInitializationFailedExceptionDialog(initException);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure ends here with the generic start-up dialog. This includes an
                // ArgumentException that plug-in scanning lets through unwrapped.
                ShowUnknownStartupErrorExceptionDialog(ex);
                throw;
            }
        }

        /// <summary>
        /// Convenience overload that finishes start-up without a proxy.
        /// </summary>
        protected int FinishInitialization(string applicationName)
        {
            return FinishInitialization(applicationName, null);
        }


        /// <summary>
        /// Called when the application core is to be initialized.
        /// </summary>
        /// <param name="appContext">The application context in which application core is to be initialized.</param>
        protected override void InitializeApplicationCore(CareSuiteApplicationContext appContext)
        {
            try
            {
                this.ReportStartupProgress(Resources.ProgressReportInitializingApplicationCore);

                // Default preferences are assigned before InitializeApplicationCore, so the loader
                // has them when the core is built.
                this.ApplicationCoreLoader.DefaultPreferences = this.LoadDefaultPreferences();
                this.ApplicationCoreLoader.InitializeApplicationCore();

                // The core is stored in the context, and the started event raised, only on
                // success. On failure, appContext.ApplicationCore is left untouched.
                if (this.ApplicationCoreLoader.ApplicationCoreLoadingStatus == ServiceToolApplicationCoreLoadStatus.Success)
                {
                    // Set the app. core reference in the app. context 
                    appContext.ApplicationCore = this.ApplicationCoreLoader.ApplicationCore;
                    this.FireApplicationCoreStartedEvent();
                }

                // Services are started whatever the load status was. The status is checked again
                // afterwards, so a failed load still reaches StartServices before the exception is
                // thrown.
                this.ApplicationCoreLoader.StartServices();

                if (this.ApplicationCoreLoader.ApplicationCoreLoadingStatus != ServiceToolApplicationCoreLoadStatus.Success)
                {
                    throw new InitializationException(Resources.InitializationFailureApplicationCore);
                }
            }
            catch (InitializationException)
            {
                // Lets the exception thrown above pass through unchanged, instead of being wrapped
                // again by the general handler below.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is wrapped with the same core-initialization message, and the
                // original is kept as the inner exception.
                throw new InitializationException(Resources.InitializationFailureApplicationCore, e);
            }
        }

        /// <summary>
        /// By default no login is required. Login then takes its non-interactive branch, and
        /// LoginFromCookie skips the cookie attempt.
        /// </summary>
        protected virtual bool IsLoginRequired()
        {
            return false;
        }

        /// <summary>
        /// Override of the base login hook; it never offers proxy settings in the dialog.
        /// </summary>
        protected override void Login()
        {
            this.Login(false);
        }

        /// <summary>
        /// Has two branches. When a login is required, a dialog loops until the user logs in
        /// successfully, chooses to work offline or cancels, and each outcome leads to the update
        /// handlers, FinishInitialization or the exit handling. Otherwise, in Online mode a silent
        /// credential check runs against the first configured channel, and update checking follows.
        /// </summary>
        protected void Login(bool showProxySettings)
        {
            var ucm = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<UserCredentialManager>();

            if (IsLoginRequired())
            {
                ProxySettings proxy = null;

                if (showProxySettings)
                {
                    // Proxy settings read from file are passed to the dialog only when requested;
                    // otherwise the dialog receives null.
                    proxy = ucm.GetProxySettingsFromFile();
                }

                // Channels come from the user groups config file next to this assembly. User name
                // and password start empty and are filled by the handler call below.
                var loginForm = new CareSuiteLoginDialog(ucm.GetAvaliableChannels(GetUserConfigFilePath()), String.Empty, String.Empty, UserCredentialManager.ApplicationName, Resources.applicationicon, proxy);
                loginForm.SelectedServerConfigurationChanged += this.CareSuiteLoginDialogSelectedServerConfigurationChanged;
                // Called directly once, so the dialog opens with the cookie credentials of the
                // initially selected server before any selection change raises the event.
                this.CareSuiteLoginDialogSelectedServerConfigurationChanged(loginForm, EventArgs.Empty);

                LoginInfo li;
                // The loop ends when ShowDialog returns a null LoginInfo, or when Cancel or Abort
                // sets li to null. The OK-success and Ignore branches leave by return instead.
                do
                {
                    li = loginForm.ShowDialog(this.ApplicationContext.MainForm);
                    switch (loginForm.DialogResult)
                    {
                        case DialogResult.OK:
                            try
                            {
                                if (li.Proxy != null)
                                {
                                    ucm.SetProxy(li.Proxy);
                                }

                                // Checks the credential against the server and saves it, using the
                                // dialog's remember setting and the proxy currently held by the
                                // manager. Any exception keeps the dialog loop going.
                                ucm.CheckAndSaveCredential(li.UserName, li.Password, li.ServerConfiguration, UserCredentialManager.ApplicationName, "3.0", loginForm.RememberCredentiials, ucm.GetProxy());
                                // Update checking happens only after a credential has been
                                // accepted.
                                if (this.CheckForUpdates())
                                {
                                    this.ActWhenUpdateAvailable();
                                }
                                else
                                {
                                    this.ActWhenUpdateUnavailable();
                                }
                                return;
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged and the second translated string is shown
                                // in the dialog's error field. The break then leaves only the
                                // switch, so with li still set the loop shows the dialog again.
                                CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error has occured while logging in.");
                                var description = CareSuiteLoginDialog.TranslateLoginException(ex);
                                loginForm.ErrorFieldText = description[1];
                                loginForm.ErrorFieldVisible = true;
                            }
                            break;

                        case DialogResult.Ignore:
                            // Ignore means work offline. The mode is saved first, so
                            // FinishInitialization's network warning, which is skipped in Offline
                            // mode, does not appear.
                            this.SaveMode(ApplicationOperatingMode.Offline);
                            this.FinishInitialization(UserCredentialManager.ApplicationName);
                            return;

                        case DialogResult.Cancel:
                        case DialogResult.Abort:
                            // Clearing li ends the do-while after the exit handling runs, which
                            // then reaches the handler removal below.
                            li = null;
                            OnApplicationExit(null, EventArgs.Empty);
                            break;
                    }
                } while (li != null);

                loginForm.SelectedServerConfigurationChanged -= this.CareSuiteLoginDialogSelectedServerConfigurationChanged;
            }
            else
            {
                try
                {
                    // Non-interactive branch: no dialog is shown, and failures of the four
                    // exception types caught below are only logged.
                    var appOperationMode = this.GetCurrentApplicationOperatingMode();

                    if (appOperationMode == ApplicationOperatingMode.Online)
                    {
                        // Uses an empty user name and password with the first available channel
                        // and does not remember them. An empty or null channel list throws here
                        // with a type not among those caught below, so that exception leaves
                        // Login.
                        ucm.CheckAndSaveCredential(string.Empty, string.Empty, ucm.GetAvaliableChannels(GetUserConfigFilePath())[0], UserCredentialManager.ApplicationName, "3.0", false, ucm.GetProxy());
                    }
                }
                catch (COMException ex)
                {
                    CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error has occured while logging in.");
                }
                catch (WebException ex)
                {
                    CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error has occured while logging in.");
                }
                catch (InvalidOperationException ex)
                {
                    CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error has occured while logging in.");
                }
                catch (MaintenanceBreakException ex)
                {
                    CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error has occured while logging in.");
                }

                bool updateAvailable = false;

                // The update check is skipped while the credential manager reports offline, so an
                // offline start always continues with ActWhenUpdateUnavailable.
                if (UserCredentialManager.IsOnline)
                {
                    updateAvailable = CheckForUpdates();
                }

                if (updateAvailable)
                {
                    this.ActWhenUpdateAvailable();
                }
                else
                {
                    this.ActWhenUpdateUnavailable();
                }
            }
        }

        /// <summary>
        /// Tries saved cookies before falling back to the dialog. A successful cookie login goes
        /// straight to ActWhenUpdateUnavailable without calling CheckForUpdates; every other case,
        /// including when no login is required, goes through Login.
        /// </summary>
        protected void LoginFromCookie(bool showProxySettings)
        {
            var ucm = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<UserCredentialManager>();
            bool cookieLoginStatus = false;

            if (IsLoginRequired())
            {
                // if cookie is available -> login
                var availableChannels = ucm.GetAvaliableChannels(GetUserConfigFilePath());
                // A null channel list simply means no cookie attempt is made.
                if (availableChannels != null)
                {
                    foreach (var channel in availableChannels)
                    {
                        // A null result means the channel has no usable cookie, and the next
                        // channel is tried.
                        var uc = ucm.ReadCookieAndSave(channel, 0);
                        if (uc != null)
                        {
                            // Channels are tried in list order and the first accepted credential
                            // wins. Failures are logged inside LoginWithUcm rather than thrown.
                            cookieLoginStatus = this.LoginWithUcm(ucm, uc);

                            // if login found -> leave the loop
                            if (cookieLoginStatus)
                                break;
                        }
                    }
                }
            }

            if (cookieLoginStatus)
            {
                this.ActWhenUpdateUnavailable();
            }
            else
            {
                this.Login(showProxySettings);
            }
        }

        /// <summary>
        /// The base exit handling runs first, then the application core is disposed; disposal
        /// errors are only logged, so they do not escape this method.
        /// </summary>
        protected override void OnApplicationExit(object sender, EventArgs e)
        {
            base.OnApplicationExit(sender, e);
            DisposeComponents();
        }

        /// <summary>
        /// Start-up before login. Returns -1 when an instance check ends with Abort or Recover, and
        /// 0 once the core is initialized and diagnostic logs are configured. The catch blocks show
        /// a dialog for each failure type and rethrow.
        /// </summary>
        protected override int Run(string[] args)
        {
            try
            {
                base.Run(args);

                // Checked before the same-name process check, so a reservation held by a different
                // application is reported first.
                if (ApplicationShouldExitBecauseAnotherCareSuiteApplicationIsRunning(args))
                {
                    return -1;
                }

                if (ApplicationShouldExitBecausePreviousInstanceIsRunning())
                {
                    return -1;
                }

                // The splash form must be the main form before the core loads, because
                // ShowSplashForm later shows whatever MainForm holds and the login dialog is
                // parented to it.
                this.SetSplashFormAsMainForm();
                this.SetApplicationResources(this.ApplicationContext);

                SetSystemInfoServiceLayerType();
                SetProductApiLocation();

                // The preference storage folder is set before the core is initialized, so that
                // core initialization sees it.
                PreferencesLocationPolicy.SetPreferencesLocationFolder(this.ApplicationContext.CoreServicesSettings.ApplicationPreferenceStorageFolder);

                this.InitializeApplicationCore(this.ApplicationContext);

                // Runs after the core exists, because it reads preferences through the core's
                // service manager.
                SetDiagnosticLogs();

                return 0;
            }
            catch (TimeoutException timeoutException)
            {
                ShowInitializationTimeoutExceptionDialog(timeoutException);
                throw;
            }
            catch (InitializationException initException)
            {
                ShowInitializationFailedExceptionDialog(initException);
                throw;
            }
            catch (Exception ex)
            {
                ShowUnknownStartupErrorExceptionDialog(ex);
                throw;
            }
        }

        /// <summary>
        /// Starts the launcher and sends it an empty message.
        /// </summary>
        protected void RunApplicationLauncher()
        {
            RunApplicationLauncher(String.Empty);
        }

        /// <summary>
        /// Looks up the launcher's install folder under HKLM, starts the executable, waits for a
        /// launcher process with a main window and sends it the message as a window string message.
        /// Each failing step throws ApplicationException. The started process object is not kept,
        /// so the target is found by name, and any running launcher that has a window can receive
        /// the message.
        /// </summary>
        protected void RunApplicationLauncher(String messageToSend)
        {
            string applicationLauncherInstallDir = null;

            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Nokia\Application Launcher"))
            {
                if (regKey != null)
                {
                    // Convert.ToString turns a missing value (null) into an empty string, which
                    // the check below treats as not installed.
                    applicationLauncherInstallDir = Convert.ToString(regKey.GetValue("InstPath"));
                }
            }

            if (string.IsNullOrEmpty(applicationLauncherInstallDir))
            {
                throw new ApplicationException(string.Format("Please check if Application Launcher is installed."));
            }

            // The executable sits at a fixed relative path below the registered folder.
            applicationLauncherInstallDir = Path.Combine(applicationLauncherInstallDir, @"Application Launcher\bin\ApplicationLauncher.exe");

            if (!File.Exists(applicationLauncherInstallDir))
            {
                throw new ApplicationException(string.Format("Cannot find file ApplicationLauncher.exe path: {0}", applicationLauncherInstallDir));
            }
            Process.Start(applicationLauncherInstallDir);

            {
                // Makes up to 10 attempts. A process that is found but has no window yet leads to
                // a one-second pause before the next attempt.
                Process applicationLauncherProcess = GetApplicationLauncherProcess(10);

                if (applicationLauncherProcess != null)
                {
                    int windowHandle = applicationLauncherProcess.MainWindowHandle.ToInt32();
                    // The message goes to the launcher's main window; the parameterless overload
                    // sends an empty string.
                    MessageHelper.SendWindowsStringMessage(windowHandle, messageToSend);
                }
                else
                {
                    throw new ApplicationException(string.Format("Cannot start or find Application Launcher process"));
                }

            }

        }

        /// <summary>
        /// Writing the property on the shared manager changes the mode for the whole core.
        /// FinishInitialization's network check and InitializeMainframe read it later.
        /// </summary>
        protected void SaveMode(ApplicationOperatingMode mode)
        {
            var appOpModeMgr = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<ApplicationOperatingModeManager>();
            appOpModeMgr.CurrentApplicationOperatingMode = mode;
        }

        /// <summary>
        /// The default delegates to the application context; subclasses can override it to change
        /// how the frame is shown.
        /// </summary>
        protected virtual void ShowMainframe()
        {
            this.ApplicationContext.ShowMainframe();
        }

        /// <summary>
        /// Runs the WinForms message loop on the calling thread with the application context.
        /// CommandRepository is initialized first, so it is ready when the loop starts dispatching.
        /// </summary>
        protected void StartMainThread()
        {
            // Thread.Name can be assigned only once, so an existing name is kept instead of being
            // reassigned, which would throw.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "UIThread";
            }

            CommandRepository.Initialize();
            Application.Run(this.ApplicationContext);
        }

        /// <summary>
        /// Holds the version of the last packet seen by UpdateAvailable; only this class can set
        /// it.
        /// </summary>
        protected string UpdateVersion
        {
            get
            {
                return this.updateVersion;
            }
            private set
            {
                this.updateVersion = value;
            }
        }

        /// <summary>
        /// Asks the installation packet repository for the newest packet for this id and the
        /// running file version. UpdateVersion is set whenever a packet is returned, even one that
        /// is not newer. The result is true only for a packet compared as Newer: for example,
        /// running 1.2 with 1.3 reported Newer gives true and UpdateVersion "1.3".
        /// </summary>
        protected bool UpdateAvailable(int applicationId)
        {
            string applicationVersion = string.Empty;
            // Location is empty for an assembly loaded from memory; in that case the version stays
            // empty.
            string entryAssemblyLocation = Assembly.GetEntryAssembly().Location;

            if (!string.IsNullOrEmpty(entryAssemblyLocation))
            {
                try
                {
                    // FileVersion comes from the file's version resource. A missing file leaves
                    // the version empty instead of failing.
                    applicationVersion = FileVersionInfo.GetVersionInfo(entryAssemblyLocation).FileVersion;
                }
                catch (FileNotFoundException)
                {
                    applicationVersion = string.Empty;
                }
            }

            var ucm = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<UserCredentialManager>();
            var repository = new InstallationPacketRepository();
            // The current credential object is used as the access properties and then given
            // version, name and proxy, so a credential must exist here: a null value would fail on
            // the next line.
            repository.AccessProperties = UserCredentialManager.CurrentUserCredential;
            repository.AccessProperties.ApplicationVersion = applicationVersion;
            repository.AccessProperties.ApplicationName = UserCredentialManager.ApplicationName;
            repository.AccessProperties.Proxy = ucm.GetProxy();

            VersionComparisonResult comparisonResult;
            // comparisonResult tells how the found packet relates to applicationVersion; only
            // Newer counts as an update.
            InstallationPacket latestPacket = repository.FindLatestPacket(applicationId, applicationVersion, out comparisonResult);

            if (latestPacket != null)
            {
                this.UpdateVersion = latestPacket.Version;
            }

            return latestPacket != null && comparisonResult == VersionComparisonResult.Newer;
        }

        /// <summary>
        /// Applies only when an "AssemblyTitle: " argument was given. The loop keeps trying to
        /// reserve the application name until it succeeds or the user aborts or recovers. A
        /// reservation held under the same name is left to the previous-instance check. An empty
        /// holder name means the other application is unloading; otherwise that name is shown in
        /// the message.
        /// </summary>
        private static bool ApplicationShouldExitBecauseAnotherCareSuiteApplicationIsRunning(IEnumerable<string> args)
        {
            // Empty when no "AssemblyTitle: " argument was given, which skips the whole
            // reservation logic.
            string applicationName = GetApplicationName(args);
            string processName;
            string holderName = string.Empty;

            // If AssemblyTitle was specified - 
            // start the logic for preventing starting two different Nokia care Suite apps
            if (!applicationName.Equals(string.Empty))
            {
                // When the reservation fails, ReserveApplication reports the current holder's name
                // through processName.
                while (!SingleInstanceProvider.ReserveApplication(applicationName, out processName))
                {
                    // A holder with the same name is another copy of this application. That case
                    // returns false and is left to the previous-instance check in Run.
                    if (!applicationName.Equals(processName))
                    {
                        // holderName is only overwritten by a non-empty holder, so once a name has
                        // been seen, a later empty result still shows that name in the message.
                        if (!processName.Equals(string.Empty))
                        {
                            holderName = processName;
                        }
                        bool recoveryToolIsInstalled = IsRecoveryToolInstalled();
                        UserInteractionDialog.ChoiceSet choiceSet;
                        string dialogMessage;
                        if (recoveryToolIsInstalled)
                        {
                            choiceSet = UserInteractionDialog.ChoiceSet.OtherInstanceRecover;
                            if (!holderName.Equals(string.Empty))
                            {
                                dialogMessage = string.Format(Resources.ServiceToolApplicationInitializationErrorAnotherApplicationRunningWithRecover, holderName);
                            }
                            else
                            {
                                dialogMessage = Resources.ServiceToolApplicationInitializationErrorAnotherApplicationUnloadingWithRecover;
                            }
                        }
                        else
                        {
                            choiceSet = UserInteractionDialog.ChoiceSet.OtherInstanceAbort;
                            if (!holderName.Equals(string.Empty))
                            {
                                dialogMessage = string.Format(Resources.ServiceToolApplicationInitializationErrorAnotherApplicationRunning, holderName);
                            }
                            else
                            {
                                dialogMessage = Resources.ServiceToolApplicationInitializationErrorAnotherApplicationUnloading;
                            }
                        }

                        // The dialog offers Recover only when the recovery tool executable exists.
                        UserInteractionDialog.ChoiceCode choiceCode = ShowPreviousInstanceExistsUserInteractionDialog(
                            Resources.StartUpErrorTitle,
                            dialogMessage,
                            choiceSet);

                        // Any choice other than Abort or Recover falls out of the switch, and the
                        // loop tries the reservation again, for example after the other
                        // application has closed.
                        switch (choiceCode)
                        {
                            case UserInteractionDialog.ChoiceCode.Abort:
                                return true;

                            case UserInteractionDialog.ChoiceCode.Recover:
                                RunRecoveryTool();
                                return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the message and buttons for a same-name instance. Recover is offered only when
        /// the recovery tool executable is found.
        /// </summary>
        protected static UserInteractionDialog.ChoiceCode ShowPreviousInstanceExistsUserInteractionDialog()
        {
            bool recoveryToolIsInstalled = IsRecoveryToolInstalled();
            UserInteractionDialog.ChoiceSet choiceSet;
            string dialogMessage;
            if (recoveryToolIsInstalled)
            {
                dialogMessage = Resources.ServiceToolApplicationInitializationErrorWithRecover;
                choiceSet = UserInteractionDialog.ChoiceSet.OtherInstanceRecover;
            }
            else
            {
                dialogMessage = Resources.ServiceToolApplicationInitializationError;
                choiceSet = UserInteractionDialog.ChoiceSet.OtherInstanceAbort;
            }

            return ShowPreviousInstanceExistsUserInteractionDialog(
                Resources.StartUpErrorTitle,
                dialogMessage,
                choiceSet);
        }

        /// <summary>
        /// Tests if the network connection is avalable.
        /// </summary>
        private void NotifyIfNetworkConnectionIsUnavailable()
        {
            var appOpModeMgr = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<ApplicationOperatingModeManager>();

            // The dialog appears only when the network check fails and the mode is not Offline. It
            // offers no choices, and start-up continues once it is closed.
            if (!NetworkStatusChecker.GetNetworkStatus() && appOpModeMgr.CurrentApplicationOperatingMode != ApplicationOperatingMode.Offline)
            {
                using (var errorDialog = new UserInteractionDialog(
                    UserInteractionDialog.DialogCode.Exception,
                    UserInteractionDialog.DialogType.Error,
                    Resources.Dialog_Title_NetworkConnectionUnavailable,
                    Resources.Dialog_Text_UnableToEstablishConnectionToFirmwareRepository,
                    null,
                    UserInteractionDialog.ChoiceSet.None)
                {
                    Icon = Resources.applicationicon
                })
                {
                    errorDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Keeps the dialog's credential fields in step with the selected server: saved cookie
        /// credentials are filled in, otherwise both fields are cleared. A null selection leaves
        /// the fields as they are.
        /// </summary>
        private void CareSuiteLoginDialogSelectedServerConfigurationChanged(object sender, EventArgs e)
        {
            var loginDialog = sender as CareSuiteLoginDialog;

            if (loginDialog != null)
            {
                if (loginDialog.SelectedServerConfiguration == null)
                {
                    return;
                }

                var ucm = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<UserCredentialManager>();
                var uc = ucm.ReadCookie(loginDialog.SelectedServerConfiguration);

                if (uc != null)
                {
                    loginDialog.SetCredentials(uc.Login, uc.Password);
                }
                else
                {
                    loginDialog.SetCredentials(string.Empty, string.Empty);
                }
            }
        }

        /// <summary>
        /// Runs on the initialization thread. The control is registered as a service before
        /// scanning, so it is in the service manager even if scanning then fails.
        /// </summary>
        private void CreatePlugInControlAndScanPlugIns()
        {
            try
            {
                this.ReportStartupProgress(Resources.ProgressReportScanningPlugIns);

                this.PlugInControl = new PlugInControl(this.ApplicationContext.ApplicationCore.ServiceManager.GetService<ApplicationPreferencesManager>());
                this.ApplicationContext.ApplicationCore.ServiceManager.AddService<PlugInControl>(this.PlugInControl);
                this.PlugInControl.ScanPlugIns();
            }
            catch (ArgumentException)
            {
                // ArgumentException and its subclasses pass through unwrapped. Everything else
                // becomes PlugInScanException, so that FinishInitialization shows the scan failure
                // dialog.
                throw;
            }
            catch (Exception ex)
            {
                throw new PlugInScanException(Resources.ErrorInPluginInitialization, ex);
            }
        }

        /// <summary>
        /// Disposes the core only when both the context and the core exist, so this does nothing if
        /// core initialization never stored a core. Errors are logged, not thrown.
        /// </summary>
        private void DisposeComponents()
        {
            try
            {
                if (this.ApplicationContext != null && this.ApplicationContext.ApplicationCore != null)
                {
                    this.ApplicationContext.ApplicationCore.Dispose();
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error has occured while disposing the application components.");
            }
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber cannot fail core
        /// initialization.
        /// </summary>
        private void FireApplicationCoreStartedEvent()
        {
            try
            {
                EventHandler<EventArgs> handler = applicationCoreStarted;
                if (handler != null)
                {
                    handler(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error occurred while attempting to raise the ApplicationCoreStarted event.");
            }
        }

        /// <summary> 
        /// Plug-in control initialization is starting here
        /// and must be ended before application core starts.
        /// </summary>
        /// 
        private void InitializationThreadRunner()
        {
            try
            {
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "InitializationThread";
                }

                // Any exception from here to the end of the try is stored in
                // initializationThreadException instead of propagating, because this runs on a
                // background thread, outside the UI thread's start-up catch blocks.
                this.CreatePlugInControlAndScanPlugIns();

                // Add the application level CareSuitePreferences from the PlugInControl to
                // the PreferenceEditViewInstantiator, if the PlugIn is enabled.
                foreach (var feature in this.PlugInControl.Features)
                {
                    // Only the first plug-in of each feature is inspected for the preferences
                    // attribute; a feature with no plug-ins would throw here and end the loop.
                    var plugInType = feature.PlugIns[0].PlugInType;
                    var preferenceFormAttribute = PlugInInfoProvider.GetCustomAttribute<CareSuitePreferencesAttribute>(plugInType);

                    // Preference editors are added only for enabled features that declare the
                    // attribute.
                    if (preferenceFormAttribute != null && feature.Enabled)
                    {
                        PreferenceEditViewInstantiator.AddAttributes(preferenceFormAttribute);
                    }
                }
                
                {
                    // Create system information xml
                    var sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    {
                        // The system information file is also written on this thread, so the UI
                        // thread's wait covers it and its duration counts toward the time-out.
                        var systemInfo = SystemInformationController.Instance();
                        systemInfo.ServiceLayerType = this.ServiceLayerType;
                        systemInfo.ProductSupportToolName = this.ProductSupportToolName;
                        systemInfo.ProductApiLocation = this.ProductApiLocation;
                        systemInfo.CreateSystemInfoFile();
                    }

                    sw.Stop();
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error has occured while initializing a thread runner.");
                this.initializationThreadException = ex;
            }
            finally
            {
                // Signalled in finally, so the waiting UI thread is released on success and on
                // failure alike.
                this.initializationThreadCompleted.Set();
            }
        }

        /// <summary>
        /// Starts the initialization thread and waits on the UI thread, pumping messages in
        /// between. Throws TimeoutException once more than InitializationTimeOutLimit milliseconds
        /// have passed, or rethrows the exception the thread stored.
        /// </summary>
        private void InitializeCoreComponents()
        {
            // Create initialization thread runner.
            var runner = new Thread(this.InitializationThreadRunner);
            runner.Name = "InitializationThreadRunner";
            // Marked as background, so a thread still running after a time-out does not keep the
            // process alive.
            runner.IsBackground = true;
            runner.Start();

            var sw = new Stopwatch();
            sw.Start();

            // Waits 1 ms per round and processes pending window messages in between. With a limit
            // of 60000, the loop gives up on the first round after the stopwatch passes 60000 ms.
            while (!this.initializationThreadCompleted.WaitOne(1, false))
            {
                Application.DoEvents();

                if (sw.ElapsedMilliseconds > InitializationTimeOutLimit)
                {
                    sw.Stop();
                    throw new TimeoutException(Resources.ErrorWhileStartingApplication);
                }
            }

            sw.Stop();

            if (this.initializationThreadException != null)
            {
                // The stored exception keeps its type, so a PlugInScanException, for example,
                // reaches the matching catch in FinishInitialization.
                throw this.initializationThreadException;
            }
        }

        /// <summary>
        /// Initializes device support accessors available for the service tool application.
        /// </summary>
        /// <remarks>
        /// The device support accessors are added to the device support accessor provider.
        /// </remarks>
        private void InitializeDeviceSupportAccessors()
        {
            try
            {
                this.ReportStartupProgress(Resources.ProgressReportInitializingDeviceSupportAccessors);

                ReadOnlyCollection<IDeviceSupportAccessor> deviceSupportAccessors;
                // The subclass supplies the accessors. Each one is added to the provider, and then
                // all of them are initialized together.
                this.SetDeviceSupportAccessors(out deviceSupportAccessors);
                DeviceSupportAccessorProvider deviceSupportAccessorProvider = ApplicationContext.ApplicationCore.ServiceManager.GetService<DeviceSupportAccessorProvider>();
                
                foreach (IDeviceSupportAccessor deviceSupportAccessor in deviceSupportAccessors)
                {
                    deviceSupportAccessorProvider.Add(deviceSupportAccessor);
                }

                // Subscribed before InitializeDeviceSupportAccessors, so a failure reported during
                // initialization is not missed.
                deviceSupportAccessorProvider.DeviceSupportAccessorInitialized += OnDeviceSupportAccessorInitialized;
                deviceSupportAccessorProvider.InitializeDeviceSupportAccessors();
            }
            catch (ArgumentNullException)
            {
                // These two argument exceptions pass through as they are. Any other failure is
                // wrapped as InitializationException with the accessor creation message.
                throw;
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new InitializationException(Resources.InitializationFailureDeviceSupportAccessorCreation, ex);
            }
        }

        /// <summary>
        /// Called when an error message has been received from a device support accessor that is initialized in its own thread.
        /// </summary>
        /// <param name="sender">
        /// Sender of the device support accessor initialized event argument.
        /// </param>
        /// <param name="e">
        /// The event argument that contains information about the device support accessor state.
        /// </param>
        private static void OnDeviceSupportAccessorInitialized(object sender, DeviceSupportAccessorInitializedEventArgs e)
        {
            // Only the Failed state matters; a null argument or any other state is ignored.
            if (e == null || e.State != DeviceSupportAccessorState.Failed)
            {
                return;
            }

            CareSuiteTracer<ServiceToolApplication>.WriteError(e.Exception, "An error has occured while initializing a device support accessor.");

            // Load failures of the support provider get their own message, and all other failures
            // use the generic one. In both cases the error is logged first, and the application
            // exits after the dialog closes.
            if (e.Exception.InnerException is SupportProviderLoadException)
            {
                ExceptionDialog dialog = new ExceptionDialog(Resources.DeviceSupportAccessorInitializationFailureErrorTitle, Resources.DeviceSupportAccessorLoadError, e.Exception); 
                dialog.ShowDialog();
            }
            else
            {
                ExceptionDialog dialog = new ExceptionDialog(Resources.DeviceSupportAccessorInitializationFailureErrorTitle, Resources.DeviceSupportAccessorInitializationFailureErrorMessage, e.Exception);
                dialog.ShowDialog();        
            }

            // Application.Exit asks all message loops to end, so the loop started in
            // StartMainThread returns.
            Application.Exit(); 
        }

        /// <summary>
        /// Starts the recovery tool only if its executable exists; otherwise nothing happens.
        /// </summary>
        protected static void RunRecoveryTool()
        {
            string recoveryToolPath = GetRecoveryToolPath();
            if (File.Exists(recoveryToolPath))
            {
                Process.Start(recoveryToolPath);
            }
        }

        /// <summary>
        /// These three dialog helpers differ only in their message, and each one blocks until the
        /// dialog is closed.
        /// </summary>
        private static void ShowInitializationFailedExceptionDialog(Exception exception)
        {
            var errorDialog = new ExceptionDialog(Resources.StartUpErrorTitle, Resources.StartupErrorMessageInitializationFailure, exception);
            errorDialog.ShowDialog();
        }

        private static void ShowInitializationTimeoutExceptionDialog(Exception exception)
        {
            var errorDialog = new ExceptionDialog(Resources.StartUpErrorTitle, Resources.StartupErrorMessageInitializationTimeOut, exception);
            errorDialog.ShowDialog();
        }

        private static void ShowPlugInScanningFailedExceptionDialog(Exception exception)
        {
            ExceptionDialog errorDialog = new ExceptionDialog(Resources.StartUpErrorTitle, Resources.StartupErrorMessagePlugInScanFailed, exception);
            errorDialog.ShowDialog();
        }

        /// <summary>
        /// Shows a modal error dialog with the given button set, returns the user's choice and
        /// disposes the dialog afterwards.
        /// </summary>
        private static UserInteractionDialog.ChoiceCode ShowPreviousInstanceExistsUserInteractionDialog(
            string title,
            string message,
            UserInteractionDialog.ChoiceSet buttonChoiceSet)
        {
            using (UserInteractionDialog dialog = new UserInteractionDialog(
                UserInteractionDialog.DialogCode.Exception,
                UserInteractionDialog.DialogType.Error,
                title,
                message,
                null,
                buttonChoiceSet)
                {
                    Icon = Resources.applicationicon
                })
            {
                return dialog.ShowDialog();
            }
        }

        private static void ShowUnknownStartupErrorExceptionDialog(Exception exception)
        {
            var errorDialog = new ExceptionDialog(Resources.StartUpErrorTitle, Resources.StartUpErrorMessage, exception);
            errorDialog.ShowDialog();
        }

        /// <summary>
        /// Loops while a same-name process exists. Abort or Recover ends start-up; any other choice
        /// checks again, so closing the other instance first lets start-up continue.
        /// </summary>
        private bool ApplicationShouldExitBecausePreviousInstanceIsRunning()
        {
            while (this.CheckForPreviousInstance())
            {
                UserInteractionDialog.ChoiceCode choiceCode = ShowPreviousInstanceExistsUserInteractionDialog();

                switch (choiceCode)
                {
                    case UserInteractionDialog.ChoiceCode.Abort:
                        return true;

                    case UserInteractionDialog.ChoiceCode.Recover:
                        RunRecoveryTool();
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first argument that starts with "AssemblyTitle: " wins; for example, "AssemblyTitle:
        /// MyTool" gives "MyTool". The match is case-sensitive and includes the space after the
        /// colon.
        /// </summary>
        private static string GetApplicationName(IEnumerable<string> args)
        {
            string applicationName = string.Empty;

            // Look for AssemblyTitle, it has to be there
            foreach (string arg in args)
            {
                if (arg.StartsWith("AssemblyTitle: "))
                {
                    applicationName = arg.Substring("AssemblyTitle: ".Length, arg.Length - "AssemblyTitle: ".Length);
                    break;
                }
            }

            return applicationName;
        }

        /// <summary>
        /// Looks for processes named ApplicationLauncher that already have a main window. The
        /// one-second sleep follows only rounds that found such processes without a window; rounds
        /// that find none retry at once. Returns null once all rounds fail.
        /// </summary>
        private static Process GetApplicationLauncherProcess(int noOfRetries)
        {
            for (int i = 0; i < noOfRetries; i++)
            {
                Process[] processes = Process.GetProcessesByName("ApplicationLauncher");

                if (processes.Length != 0)
                {
                    foreach (Process process in processes)
                    {
                        if (process.ProcessName.Contains("ApplicationLauncher") && (process.MainWindowHandle != IntPtr.Zero))
                        {
                            return process;
                        }
                    }
                    Thread.Sleep(1000);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when the registry key or its InstPath value is missing or empty;
        /// IsRecoveryToolInstalled then reports false because the file check fails.
        /// </summary>
        private static string GetRecoveryToolPath()
        {
            using (RegistryKey recoveryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Nokia\NokiaCareSuite\RecoveryTool"))
            {
                string recoveryPath = string.Empty;

                if (recoveryKey != null)
                {
                    string installationPath = recoveryKey.GetValue("InstPath") as string;

                    if (!string.IsNullOrEmpty(installationPath))
                    {
                        recoveryPath = Path.Combine(installationPath, "RecoveryTool.exe");
                    }
                }
                return recoveryPath;
            }
        }
        /// <summary>
        /// Replaces this assembly's file name in its full path with the config file name, giving
        /// the config file in the same folder. If the assembly file has a different name, nothing
        /// is replaced and the config name is appended after the full DLL path.
        /// </summary>
        private static string GetUserConfigFilePath()
        {
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly.Location != null)
            {
                return assembly.Location.Replace(Path.DirectorySeparatorChar + "Nokia.CareSuite.ServiceToolApplicationUI.dll", string.Empty) + Path.DirectorySeparatorChar + "usergroupsconfiguration.cfg";
            }
            return String.Empty;
        }
        private static bool IsRecoveryToolInstalled()
        {
            string recoveryToolPath = GetRecoveryToolPath();

            return File.Exists(recoveryToolPath);
        }

        /// <summary>
        /// Builds the mainframe and its controller. Any exception becomes InitializationException
        /// with the mainframe message.
        /// </summary>
        private void InitializeMainframe()
        {
            try
            {
                // Create the mainframe controller
                var mainframeController = new ServiceToolMainframeController();

                // Create the mainframe to be shown by this Application Context
                this.ApplicationContext.Mainframe = new ServiceToolMainframe();
                this.SetMainframeResources(this.ApplicationContext.Mainframe);
                this.SetAboutDialog(this.ApplicationContext.Mainframe);
                this.ApplicationContext.ShowMainframe();

                // Initialize the controller
                this.ReportStartupProgress(Resources.ProgressReportInitializingMainframeController);
                // The controller needs the core and the PlugInControl created on the
                // initialization thread, so InitializeCoreComponents must have completed first.
                mainframeController.Initialize(this.ApplicationContext.ApplicationCore, this.PlugInControl);

                // Initialize the view
                this.ReportStartupProgress(Resources.ProgressReportInitializingMainframe);
                this.ApplicationContext.Mainframe.Initialize(mainframeController);

                // Initialize the preference editor view model.
                PreferenceEditViewInstantiator.ServiceManager = this.ApplicationContext.ApplicationCore.ServiceManager;

                // Add the application level CareSuitePreferences to the PreferenceEditViewInstantiator.
                CareSuitePreferencesAttribute[] applicationPreferences = this.GetApplicationPreferenceEditors();
                // A null array from GetApplicationPreferenceEditors would throw here and be
                // wrapped like any other mainframe failure.
                foreach (var item in applicationPreferences)
                {
                    PreferenceEditViewInstantiator.AddApplicationPreferenceEditorAttributes(item);
                }

                // Passes the current online or offline mode to the device support accessors
                // through the controller.
                mainframeController.SetNetworkModeChangeToDeviceSupportAccessors(GetCurrentApplicationOperatingMode());

                this.ReportStartupProgress(Resources.ProgressReportMainframeInitialized);
            }
            catch (Exception mainframeException)
            {
                throw new InitializationException(Resources.InitializationFailureMainframe, mainframeException);
            }
        }

        /// <summary>
        /// Tries a saved credential with remembering turned on. On any failure it logs the
        /// translated reason and returns false instead of throwing.
        /// </summary>
        private bool LoginWithUcm(UserCredentialManager ucm, UserCredential uc)
        {
            bool loginSuccess = false;
            try
            {
                ucm.CheckAndSaveCredential(uc.Login, uc.Password, uc.ServerConfiguration, UserCredentialManager.ApplicationName, "3.0", true, ucm.GetProxy());
                loginSuccess = true;
            }
            catch (Exception ex)
            {
                var description = CareSuiteLoginDialog.TranslateLoginException(ex);
                CareSuiteTracer<ServiceToolApplication>.WriteError(ex, "An error occured while logging in: {0}.", description[1]);
            }

            return loginSuccess;
        }

        /// <summary>
        /// Parses the enabled flag with bool.Parse, so a value that is not "True" or "False"
        /// throws. When the configured common-log folder plus the diagnostic subfolder does not
        /// exist, only Administrators or Power Users switch to the default folder and persist that
        /// choice. Other users keep the configured path, and the log file is moved there
        /// regardless. Environment variables are expanded before the existence check.
        /// </summary>
        private void SetDiagnosticLogs()
        {
            var preferencesManager = this.ApplicationContext.ApplicationCore.ServiceManager.GetService<ApplicationPreferencesManager>();
            bool isDiagnosticLogEnbaled = bool.Parse(preferencesManager.GetPreference("DiagnosticLogPreferences/IsDiagnosticLogEnabled").Value.ToString());

            if (!isDiagnosticLogEnbaled)
            {
                CareSuiteTraceManager.DisableDiagnosticLogs(true);
                return;
            }

            Preference<string> preference = preferencesManager.GetPreference<string>("CommonLogs/CommonLogsLocation");
            // For example, a common log location "C:\Logs" and folder "Diagnostic" give
            // "C:\Logs\Diagnostic"; environment variables are still unexpanded at this point.
            string GUILogPath = Path.Combine(preference.Value, preferencesManager.GetPreference<string>("DiagnosticLogPreferences/Folder").Value);

            if (!Directory.Exists(EnvironmentVariableExpander.Expand(GUILogPath)))
            {
                if (IsUserPowerOrAdmin())
                {
                    GUILogPath = Path.Combine(preference.DefaultValue, preferencesManager.GetPreference<string>("DiagnosticLogPreferences/Folder").Value); 
                    // The UseDefaultFolder flag is set to true and the location preference is
                    // written back as its default, so later starts find the default path already
                    // stored.
                    SetUseDefaultCommonLogPreference(preferencesManager, true);
                    
                    SetPreference(preferencesManager, preference, preference.DefaultValue);
                }            
            }            

            GUILogPath = EnvironmentVariableExpander.Expand(GUILogPath);
            CareSuiteTraceManager.MoveDiagnosticLogFile(GUILogPath);
        }

        /// <summary>
        /// Generic only to fit SetPreference. It reads "CommonLogs/UseDefaultFolder" as TValue, so
        /// TValue must match that preference's stored type; the caller passes a bool.
        /// </summary>
        private static void SetUseDefaultCommonLogPreference<TValue>(ComponentPreferencesManager componentPreferencesManager, TValue value)
        {
            Preference<TValue> preference = componentPreferencesManager.GetPreference<TValue>("CommonLogs/UseDefaultFolder");

            SetPreference(componentPreferencesManager, preference, value);
        }

        /// <summary>
        /// Changes the value through the manager's edit object and commits it. When no edit object
        /// is granted, the value is left unchanged without any error.
        /// </summary>
        private static void SetPreference<TValue>(ComponentPreferencesManager componentPreferencesManager, Preference<TValue> preference, TValue value)
        {
            PreferenceEditObject<TValue> preferenceEditObj = componentPreferencesManager.RequestPreferenceForEditing(preference);
            if (preferenceEditObj != null)
            {
                preferenceEditObj.Preference.Value = value;
                preferenceEditObj.Commit();
            }
        }

        /// <summary>
        /// Returns true for members of the built-in Administrators or Power Users groups and false
        /// for all other accounts.
        /// </summary>
        private static bool IsUserPowerOrAdmin()
        {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            var p = new WindowsPrincipal(windowsIdentity);
            
            if (p.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }
            
            if (p.IsInRole(WindowsBuiltInRole.PowerUser))
            {
                return true;
            }            

            return false;
        }

        /// <summary>
        /// The splash form becomes the context's main form; it is only shown later, by
        /// ShowSplashForm.
        /// </summary>
        private void SetSplashFormAsMainForm()
        {
            this.ApplicationContext.MainForm = new SplashForm();
        }

        /// <summary>
        /// Shows whatever form is currently the main form, which Run set to the splash form.
        /// </summary>
        private void ShowSplashForm()
        {
            this.ApplicationContext.MainForm.Show();
        }
    }
}
