                /*
                 * Runs the service tool's main window. It builds the side panes and binds menu
                 * items to commands, and it keeps menus, feature access and the status bar in step
                 * with the controller's device, busy-state and network events. The constructor
                 * only wires what needs no controller: basic commands, renderers, the network
                 * status control and the device error reporter. Initialize accepts only a
                 * ServiceToolMainframeController and then adds the panes, feature navigation, the
                 * remaining commands and the event subscriptions. Handlers raised off the UI
                 * thread are moved onto it with Invoke or BeginInvoke before they touch controls.
                 * Showing the form puts up the welcome screen, and closing it removes the
                 * controller, status-notification and device-error-reporter subscriptions.
                 */
                #region Using Directives

                using System;
                using System.ComponentModel;
                using System.Diagnostics;
                using System.Drawing;
                using System.Windows.Forms;
                using Nokia.CareSuite.ApplicationUI;
                using Nokia.CareSuite.Framework;
                using Nokia.CareSuite.Framework.Model;
                using Nokia.CareSuite.Framework.StatusNotificationManagement;
                using Nokia.CareSuite.ServiceToolApplicationUI.Forms;
                using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
                using Nokia.RD.PlugIn;
                using Nokia.CareSuite.Framework.Diagnostics;
                using Nokia.CareSuite.Framework.Preferences;
                using Nokia.CareSuite.PlugIns.ActionReportLog;
                using Nokia.CareSuite.PlugIns.ProductInformation;
                using Nokia.CareSuite.ServiceToolFramework;
                using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
                using Nokia.CareSuite.WinForms.Controls;
                using Nokia.CareSuite.WinForms.Forms;
                using Nokia.CareSuite.WinForms.Views;
                using Nokia.CareSuite.Connectivity;
                using System.IO;
	
                #endregion

                namespace Nokia.CareSuite.ServiceToolApplicationUI
                {
                    public sealed partial class ServiceToolMainframe : Mainframe
                    {
                        #region Constants

                        /// <summary>
                        /// File name of the recovery guide document.
                        /// ShowManualPhoneRecoveryGuideDialog looks for it in the parent of the
                        /// directory that $(ExecutablePath) expands to, not next to the executable.
                        /// </summary>
                        private const string PhoneRecGuideFilename = "ManualPhoneRecoveryInstructions.pdf";

                        #endregion

                        #region Fields

                        /// <summary>
                        /// Wraps ncsNetworkNotificationControl in a ToolStripItem, because a
                        /// StatusStrip can only hold ToolStripItems. Created in
                        /// AddNetworkNotificationControlToStatusBar during construction.
                        /// </summary>
                        private ToolStripControlHost toolStripNetworkStatus;

                        /// <summary>
                        /// Network status control whose offline and online clicks ask the
                        /// controller to switch operating mode. Its Enabled state also follows
                        /// EnableMenus, so it is greyed out together with preferences and recovery
                        /// while devices are being detected or the controller is busy.
                        /// </summary>
                        private NcsNetworkNotificationControl ncsNetworkNotificationControl;

                        /// <summary>
                        /// Action report log pane created in SetActionReportLogUi. It must exist
                        /// before CreateShowHideViewInServiceToolFrameCommandForActionReportLog
                        /// runs, and the call order inside Initialize guarantees that.
                        /// </summary>
                        private ActionReportLogUI actionReportLogUi;

                        /// <summary>
                        /// Maps command names such as "Help.SystemInformation" to handlers on this
                        /// form. It is created first in InitializeBasicCommands because every later
                        /// RegisterHandler call goes through it.
                        /// </summary>
                        private CommandBinder commandBinder;

                        /// <summary>
                        /// The single device being watched for its DetectionStatusChanged to reach
                        /// Detected, because it was selected while its type designator read "New
                        /// device". It is null when no such device is watched. The watch ends
                        /// either in OnSelectedDeviceDetectionStatusChanged or in
                        /// UnsubscribeFromPreviousDeviceDetectionStatusChangedEventOfUnknownDevice.
                        /// </summary>
                        private IDevice odmDeviceWithFakedTypeDesignator;

                        /// <summary>
                        /// Makes CreatePlugInPreferenceEditors a one-time scan for each form
                        /// instance.
                        /// </summary>
                        private bool plugInPreferenceEditorsCreated;

                        /// <summary>
                        /// Kept so that UnsubscribeFromStatusNotificationManagerEvents detaches
                        /// from the same instance that was subscribed. It stays null when the
                        /// service was not found.
                        /// </summary>
                        private StatusNotificationManager statusNotificationManager;

                        /// <summary>
                        /// Created lazily on the first ShowWelcomeScreen call and reused on every
                        /// later call.
                        /// </summary>
                        private WelcomeScreen welcomeScreen;

                        /// <summary>
                        /// Plug-in wrapper for welcomeScreen. It is added to the plug-in manager
                        /// only once, so later ShowWelcomeScreen calls only make it the active
                        /// plug-in again.
                        /// </summary>
                        private PlugInItem welcomeScreenPlugInItem;

                        #endregion

                        #region Constructors

                        /// <summary>
                        /// Only wiring that needs no controller happens here; controller-dependent
                        /// setup waits for Initialize. InitializeComponent must run first, because
                        /// the commands, renderers and network control below attach to menu items
                        /// and the status bar that it creates.
                        /// </summary>
                        public ServiceToolMainframe()
                        {
                            this.InitializeComponent();

                            // Creates commands for menu items that exist regardless of
                            // configuration. A failure here surfaces from the constructor as an
                            // InitializationException.
                            this.InitializeBasicCommands();
                            this.InitializeRenderers();

                            // Appends a divider and the network control after the three status
                            // items from InitializeComponent. statusLabel has Spring set, so it
                            // takes up the remaining width and these items sit after it.
                            this.AddNetworkNotificationControlToStatusBar();

                            // The base class gets the plug-in work area from the first split panel
                            // as its content area; AddPluginToWorkArea later places active
                            // plug-ins into it.
                            this.ContentArea = this.mainContentArea;

                            // Deinitialize removes these handlers on FormClosed by calling
                            // Instance() again, so it relies on Instance() returning the same
                            // reporter each time.
                            DeviceErrorReporter.Instance().ExceptionMessage += this.OnDeviceErrorReporterExceptionMessage;
                            DeviceErrorReporter.Instance().ErrorMessage += this.OnDeviceErrorReporterErrorMessage;
                        }

                        #endregion

                        #region Properties

                        /// <summary>
                        /// Read during Initialize. When false, the phone recovery item is removed
                        /// from the Tools menu and no recovery command or handler is created, so
                        /// set it before calling Initialize.
                        /// </summary>
                        public bool ManualPhoneRecoveryAvailable { get; set; }

                        /// <summary>
                        /// Read once in Initialize. When false, the guide item is removed from the
                        /// Help menu, but the command and handler created in the constructor still
                        /// exist.
                        /// </summary>
                        public bool ManualPhoneRecoveryGuideMenuItemVisible { get; set; }

                        /// <summary>
                        /// Passed as the only argument to the recovery view's Initialize method
                        /// when ShowManualPhoneRecoveryDialog opens it.
                        /// </summary>
                        public bool ManualPhoneRecoveryWithOptionalFiles { get; set; }

                        /// <summary>
                        /// Must be assigned before Initialize, because
                        /// CreateShowSupportedProductsCommand builds the "Help.SupportedProducts"
                        /// handler from this delegate's Invoke method. A null value makes that step
                        /// throw, and Initialize reports that as an InitializationException.
                        /// </summary>
                        public ShowSupportedDevicesDialogDelegate ShowSupportedDevicesDialogDelegate { get; set; }

                        /// <summary>
                        /// Read once in Initialize. When false, the troubleshooting item is removed
                        /// from the Help menu for the life of the form.
                        /// </summary>
                        public bool TroubleShootingMenuItemVisible { get; set; }

                        /// <summary>
                        /// Passed to the content area's welcome screen during Initialize.
                        /// OnFormClosing also uses it as the dialog title when a device is busy.
                        /// </summary>
                        public string WelcomeScreenTitle { get; set; }

                        #endregion

                        /// <summary>
                        /// Hides the base property behind the service-tool controller type. The as
                        /// cast gives null until a controller is set, which is why OnFormClosing
                        /// checks for null; Initialize refuses any other controller type.
                        /// </summary>
                        internal new ServiceToolMainframeController MainframeController
                        {
                            get { return base.MainframeController as ServiceToolMainframeController; }
                        }

                        /// <summary>
                        /// Checks the controller and then runs the controller-dependent setup in a
                        /// fixed order. Configuration properties must already be set, because
                        /// several steps read them only once here.
                        /// </summary>
                        public override void Initialize(MainframeController mainframeController)
                        {
                            if (mainframeController == null)
                            {
                                // Both argument checks sit outside the try, so callers get these
                                // exceptions directly instead of wrapped in an
                                // InitializationException.
                                throw new ArgumentNullException("mainframeController", Resources.CannotInitializeMainframeWithoutController);
                            }

                            if (!(mainframeController is ServiceToolMainframeController))
                            {
                                throw new ArgumentException(Resources.MainframeMustBeServiceToolMainframeControoller, "mainframeController");
                            }

                            // A failure in any step below is wrapped in one
                            // InitializationException, with the original exception as the inner
                            // exception.
                            try
                            {
                                // Runs first because every step after it reaches the controller
                                // through the MainframeController property.
                                base.Initialize(mainframeController);
                                // These five steps only read configuration properties and remove,
                                // relabel or title menu items and the welcome screen; none of them
                                // subscribes to anything.
                                this.ShowHideManualPhoneRecoveryToolStripMenuItem();
                                this.SetWelcomeScreenTitle();
                                this.SetAboutMenuItemText();
                                this.SetTroubleShootingMenuItemVisibility();
                                this.SetManualPhoneRecoveryGuideMenuItemVisibility();
                                // Starts with preferences, recovery and the network control
                                // disabled if the device manager still reports undetected devices.
                                // OnDeviceReady or an idle OnBusyStateChanged enables them again.
                                this.EnableMenusWhenDevicesDuringDetection();

                                // The handlers attached here are removed in Deinitialize when the
                                // form closes.
                                this.SubscribeToMainframeControllerEvents();
                                this.SubscribeToStatusNotificationManagerEvent();

                                // Makes paneWorkArea1 available to extensions under the name
                                // "RightExtraContentArea".
                                this.RegisterExtensionPointRightExtraContentArea();

                                // Both pane views must be added before the visibility update and
                                // before InitializeServiceToolMainFrameCommands, because its
                                // show/hide commands take those views as arguments.
                                this.SetProductInformationUi();
                                this.SetActionReportLogUi();
                                this.UpdateRightExtraContentAreaPanelsVisibility();
                                // Sets the controller's FeatureNavigationHandler, which OnShown,
                                // OnBusyStateChanged and the device handlers rely on. The handler
                                // receives the navigation panel's Tools, the Tools menu and its
                                // separator.
                                this.CreateFeatureNavigationHandlerAndNavigationItems();
                                this.InitializeServiceToolMainFrameCommands();
                                // Runs last, after the feature navigation handler and all commands
                                // exist; it hands the navigation panel to the navigation
                                // controller.
                                this.InitializeNavigationPanel();
                            }
                            catch (Exception exception)
                            {
                                throw new InitializationException(Resources.ErrorWhileInitilizingMainframe, exception);
                            }
                        }

                        /// <summary>
                        /// Creates the about dialog on first use and reuses it on later calls. It
                        /// is shown modally with this form as the owner.
                        /// </summary>
                        public override void ShowAbout()
                        {
                            if (this.AboutDialog == null)
                            {
                                this.AboutDialog = new AboutDialog();
                            }

                            this.AboutDialog.ShowDialog(this);
                        }

                        public void ShowHideActionReportLog()
                        {
                            // Toggles the visibility of the action report log view that
                            // SetActionReportLogUi registered on the controller.
                            ShowHidePane(this.MainframeController.ActionReportLogUI);
                        }

                        public void ShowHideNavigationPanel()
                        {
                            // Toggles the panel directly, with no thread check as in ShowHidePane,
                            // so it must be called on the UI thread.
                            this.careSuiteNavigationPanel1.Visible = !this.careSuiteNavigationPanel1.Visible;
                        }

                        public void ShowHideProductInformation()
                        {
                            ShowHidePane(this.MainframeController.ProductInfoController.ProductInformationUI);
                        }

                        /// <summary>
                        /// Updates the status label when the StatusNotificationManager raises a
                        /// change. A call from another thread is rerun synchronously on the UI
                        /// thread, and the original call then returns.
                        /// </summary>
                        internal void OnStatusNotificationChanged(object sender, StatusNotificationChangedEventArgs e)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() => this.OnStatusNotificationChanged(sender, e)));
                                return;
                            }

                            try
                            {
                                // The label text is the string value of the current status. The
                                // image is its Image value, or its Bitmap value when no Image is
                                // returned.
                                this.statusLabel.Text = e.CurrentStatus.GetValue<string>();
                                this.statusLabel.Image = e.CurrentStatus.GetValue<Image>() ?? e.CurrentStatus.GetValue<Bitmap>();
                            }
                            catch (Exception ex)
                            {
                                // Failures are traced and passed to the exception service when one
                                // exists; they are not sent back to the event source.
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(ex, "An error occurred while attempting to handle the StatusBarUpdated event.");
                                if (this.MainframeController.ExceptionService != null)
                                {
                                    this.MainframeController.ExceptionService.ReportException(this.GetType().FullName, ex);
                                }
                            }
                        }

                        /// <summary>
                        /// Loads the recovery assembly from the executable's directory by
                        /// reflection and shows its view modally. If the assembly file is absent,
                        /// the method does nothing and the user sees nothing.
                        /// </summary>
                        internal void ShowManualPhoneRecoveryDialog()
                        {
                            string strPluginPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Nokia.CareSuite.ManualPhoneRecovery.dll");

                            if (File.Exists(strPluginPath))
                            {
                                try
                                {
                                    System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(strPluginPath);

                                    // The controller type is built with ApplicationCore, and the
                                    // view type with that controller. A type that cannot be found
                                    // comes back null here and fails at CreateInstance, where the
                                    // catch below traces it.
                                    Type typeController = asm.GetType("Nokia.CareSuite.PlugIns.ManualPhoneRecovery.ManualPhoneRecoveryController");
                                    Type typeView = asm.GetType("Nokia.CareSuite.PlugIns.ManualPhoneRecovery.ManualPhoneRecoveryUI");

                                    object controller = Activator.CreateInstance(typeController, MainframeController.ApplicationCore);
                                    object view = Activator.CreateInstance(typeView, controller);

                                    var methodInitialize = typeView.GetMethod("Initialize");
                                    // The view's Initialize takes one argument, the optional-files
                                    // setting.
                                    methodInitialize.Invoke(view, new object[] { this.ManualPhoneRecoveryWithOptionalFiles });

                                    var iconProperty = typeView.GetProperty("Icon");
                                    iconProperty.SetValue(view, this.Icon, null);

                                    // The empty Type array selects the parameterless ShowDialog
                                    // overload, so a lookup by name alone cannot match several
                                    // overloads.
                                    var methodShowDialog = typeView.GetMethod("ShowDialog", new Type[] { });
                                    methodShowDialog.Invoke(view, null);
                                }
                                catch (Exception ex)
                                {
                                    // Every failure, including missing types or members, is only
                                    // traced as a warning, and no message is shown to the user.
                                    CareSuiteTracer<ServiceToolMainframe>.WriteWarning(ex, "Error occurred during opening phone recovery");
                                }
                            }
                        }

                        /// <summary>
                        /// Opens the recovery guide with the program associated with its file type.
                        /// If the path cannot be built or the file is missing, a warning dialog is
                        /// shown instead.
                        /// </summary>
                        internal void ShowManualPhoneRecoveryGuideDialog()
                        {
                            // Get path to ServiceTool.exe
                            string pathToExecutable = EnvironmentVariableExpander.Expand("$(ExecutablePath)");

                            // should set environment variable correctly
                            if (pathToExecutable != null && Directory.Exists(pathToExecutable))
                            {
                                // One go up is the NSA folder
                                pathToExecutable = Directory.GetParent(pathToExecutable).FullName;

                                // Example: if $(ExecutablePath) expands to X\Bin, the guide is
                                // looked up as X\ManualPhoneRecoveryInstructions.pdf.
                                pathToExecutable = Path.Combine(pathToExecutable, PhoneRecGuideFilename);

                                if (File.Exists(pathToExecutable))
                                {
                                    try
                                    {
                                        Process.Start(pathToExecutable);
                                    }
                                    catch (Win32Exception)
                                    {
                                        // Process.Start throws Win32Exception when the shell
                                        // cannot open the file, for example when no program is
                                        // associated with the extension. The fallback asks Windows
                                        // to show its Open With dialog for the same file.
                                        Process.Start("rundll32.exe", string.Format("shell32.dll,OpenAs_RunDLL \"{0}\"", pathToExecutable));
                                    }

                                    // Returning here skips the warning below, whichever way the
                                    // file was opened.
                                    return;
                                }
                            }

                            // Reached when the expanded path is null, is not an existing
                            // directory, or its parent does not contain the guide file.
                            using (WarningDialog dlg = new WarningDialog(Resources.NoManualPhoneRecoveryGuideWarningTitle, Resources.NoManualPhoneRecoveryGuideWarningMessage))
                            {
                                dlg.ShowDialog();
                            }
                        }

                        /// <summary>
                        /// Shows the preferences dialog for the application preferences service,
                        /// after registering the plug-in preference editors once.
                        /// </summary>
                        internal void ShowPreferencesDialog()
                        {
                            ApplicationPreferencesManager preferencesManager = this.MainframeController.ApplicationCore.ServiceManager.GetService<ApplicationPreferencesManager>();

                            // Runs before the dialog is constructed, so plug-in preference
                            // attributes are already registered with
                            // PreferenceEditViewInstantiator when the dialog is created.
                            this.CreatePlugInPreferenceEditors();

                            using (PreferencesDialog dialog = new PreferencesDialog(preferencesManager))
                            {
                                // The form's icon is copied only when one is set; otherwise the
                                // dialog keeps its own icon.
                                if (this.Icon != null)
                                {
                                    dialog.Icon = this.Icon;
                                }

                                dialog.ShowDialog(this);
                            }
                        }

                        internal void ShowSystemInfoDialog()
                        {
                            SystemInfo dlg = new SystemInfo();
                            dlg.ShowDialog(this);
                        }

                        /// <summary>
                        /// Picks the troubleshooting dialog's log folder from two preferences and
                        /// shows the dialog modally with this form as owner.
                        /// </summary>
                        internal void ShowTroubleshootingDialog()
                        {
                            TroubleShootingDialog dlg;
                            ApplicationPreferencesManager preferencesManager = this.MainframeController.ApplicationCore.ServiceManager.GetService<ApplicationPreferencesManager>();

                            bool isDefaultLogLocation = preferencesManager.GetPreference<bool>("CommonLogs/UseDefaultFolder").Value;
                            string customLogFolderPath = preferencesManager.GetPreference<string>("CommonLogs/CommonLogsLocation").Value;

                            // The custom folder is used only when the default-folder flag is false
                            // and the path is non-empty. For example, UseDefaultFolder false with
                            // an empty CommonLogsLocation still uses the constructor without a
                            // folder.
                            if (!isDefaultLogLocation && !String.IsNullOrEmpty(customLogFolderPath))
                            {
                                dlg = new TroubleShootingDialog(this.EnvironmentInfoAppName, customLogFolderPath);
                            }
                            else
                            {
                                dlg = new TroubleShootingDialog(this.EnvironmentInfoAppName);
                            }
                            dlg.ShowDialog(this);
                        }

                        /// <summary>
                        /// Called from the constructor, before any controller exists, so only
                        /// commands that need no controller are created here.
                        /// </summary>
                        protected override void InitializeBasicCommands()
                        {
                            try
                            {
                                // The binder must exist before the guide, system information and
                                // troubleshooting commands register their handlers on it.
                                this.CreateCommandBinder();
                                this.CreateOpenPreferencesCommand();
                                this.CreateShowManualPhoneRecoveryGuideCommand();
                                this.CreateShowSystemInformationCommand();
                                this.CreateApplicationExitCommand();
                                this.CreateApplicationAboutCommand();
                                this.CreateTroubleshootingCommand();
                                // The full-screen, about and exit commands act on this form. The
                                // refresh command gets its handler later, in
                                // RegisterRefreshDeviceCommandHandler, once the product
                                // information controller is available.
                                this.CreateViewFullScreenCommand();
                                this.CreateRefreshDeviceCommand();
                            }
                            catch (Exception exception)
                            {
                                throw new InitializationException(Resources.ErrorWhileInitializingCommands, exception);
                            }
                        }

                        protected override void OnFormClosed(FormClosedEventArgs e)
                        {
                            // Subscriptions are dropped only after the form has really closed, not
                            // in OnFormClosing, where the close can still be cancelled.
                            this.Deinitialize();
                            base.OnFormClosed(e);
                        }

                        /// <summary>
                        /// Asks for confirmation before the window closes while a device is busy or
                        /// a device support accessor is still initializing.
                        /// </summary>
                        protected override void OnFormClosing(FormClosingEventArgs e)
                        {
                            // A close that earlier logic has already cancelled returns at once,
                            // without the prompt and without base.OnFormClosing, so FormClosing
                            // handlers are not raised for it.
                            if (e.Cancel)
                            {
                                return;
                            }

                            // Application.Exit and Windows shutdown close without asking. Every
                            // other close reason, such as the user closing the window, goes
                            // through the checks below.
                            if (e.CloseReason != CloseReason.ApplicationExitCall && e.CloseReason != CloseReason.WindowsShutDown)
                            {
                                bool isAnyDeviceBusy = false, isAnyDeviceSupportAccessorInitializing = false;

                                // The controller is null before Initialize has run. In that case
                                // both flags stay false and no prompt appears.
                                if (this.MainframeController != null)
                                {
                                    isAnyDeviceSupportAccessorInitializing = this.MainframeController.IsAnyDeviceSupportAccessorInitializing();

                                    isAnyDeviceBusy = this.MainframeController.IsAnyDeviceBusy(true);                                    
                                }

                                if (isAnyDeviceSupportAccessorInitializing || isAnyDeviceBusy)
                                {
                                    string title, message;
                                    WarningDialog.WarningDialogButtons buttons = WarningDialog.WarningDialogButtons.Yes;

                                    // Initialization takes precedence: when both conditions hold,
                                    // the initializing title and message are shown.
                                    if (isAnyDeviceSupportAccessorInitializing)
                                    {
                                        title = Resources.ConfirmCloseDialogTitle_DeviceSupportAcccessorInitializing;
                                        message = Resources.ConfirmCloseDialogMessage_DeviceSupportAcccessorInitiing;
                                    }
                                    else
                                    {
                                        // For the busy case, the configured WelcomeScreenTitle
                                        // serves as the dialog title.
                                        title = WelcomeScreenTitle;
                                        message = Resources.ConfirmCloseDialogMessage_DeviceBusy;
                                    }

                                    using (WarningDialog cw = new WarningDialog(title, message, buttons))
                                    {
                                        DialogResult result = cw.ShowDialog(this);

                                        // Only an explicit Yes lets the close go on. Any other
                                        // result, including dismissing the dialog, cancels it.
                                        if (result != DialogResult.Yes)
                                        {
                                            e.Cancel = true;
                                        }
                                    }
                                }
                            }

                            base.OnFormClosing(e);
                        }

                        /// <summary>
                        /// After the base handling, shows the welcome screen and the network and
                        /// self-test indicators, then calls DisableFeatureAccess(false) on the
                        /// feature navigation handler.
                        /// </summary>
                        protected override void OnShown(EventArgs e)
                        {
                            try
                            {
                                base.OnShown(e);

                                this.ShowWelcomeScreen();
                                this.ShowNetworkOperatingMode();
                                this.ShowSelfTestMode();

                                this.MainframeController.FeatureNavigationHandler.DisableFeatureAccess(false);
                            }
                            catch (Exception exception)
                            {
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(exception,
                                   "Exception occured when trying to show welcome screen in plug-in area.");
                            }
                        }

                        protected override void WndProc(ref Message m)
                        {
                            base.WndProc(ref m);

                            // If this is a WM_DISPLAYCHANGE message and the form is maximized,
                            // perform a layout operation on the form to ensure it is sized correctly.
                            // This is necessary to correctly handle changes in display resolution.
                            const int WM_DISPLAYCHANGE = 0x007E;
                            if (m.Msg == WM_DISPLAYCHANGE && this.WindowState == FormWindowState.Maximized)
                            {
                                this.PerformLayout();
                            }
                        }

                        /// <summary>
                        /// The control is created in code rather than in the designer and is hosted
                        /// so that it can sit in the StatusStrip. The new divider label reuses the
                        /// same divider image as statusBarSeparator.
                        /// </summary>
                        private void AddNetworkNotificationControlToStatusBar()
                        {
                            this.ncsNetworkNotificationControl = new NcsNetworkNotificationControl();
                            this.ncsNetworkNotificationControl.WorkOfflineClick += this.OnNetworkNotificationControlWorkOfflineClick;
                            this.ncsNetworkNotificationControl.WorkOnlineClick += this.OnNetworkNotificationControlWorkOnlineClick;
                            toolStripNetworkStatus = new ToolStripControlHost(this.ncsNetworkNotificationControl);

                            this.statusBar.Items.Add(new ToolStripStatusLabel(Resources.statusbar_divider));
                            this.statusBar.Items.Add(this.toolStripNetworkStatus);
                        }

                        /// <summary>
                        /// Shows the given plug-in in the main content area when its instance is a
                        /// Control. Null items, items without an instance and non-control instances
                        /// are ignored.
                        /// </summary>
                        private void AddPluginToWorkArea(PlugInItem plugInItem)
                        {
                            try
                            {
                                // Layout is suspended around the add and resumed in finally, so a
                                // failing add does not leave the form with its layout suspended.
                                this.SuspendLayout();

                                if (plugInItem != null && plugInItem.HasInstance && plugInItem.Instance is Control)
                                {
                                    // An existing Tag is kept; only an empty Tag is set to the
                                    // plug-in item.
                                    if ((plugInItem.Instance as Control).Tag == null)
                                    {
                                        (plugInItem.Instance as Control).Tag = plugInItem;
                                    }

                                    // The as cast passes null to the work area if the control does
                                    // not implement IView.
                                    this.mainContentArea.AddPluginToWorkArea(plugInItem.Instance as IView);
                                }
                            }
                            finally
                            {
                                this.ResumeLayout();
                            }
                        }

                        private void CreateApplicationAboutCommand()
                        {
                            // Like the other Create... command methods, this adds the command to
                            // the shared repository and triggers it from its menu item.
                            Command aboutCommand = new ApplicationAboutCommand(this);
                            CommandRepository.AddCommand(aboutCommand);
                            aboutCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.aboutApplicationToolStripMenuItem));
                        }

                        private void CreateApplicationExitCommand()
                        {
                            Command exitCommand = new ApplicationExitCommand(this);
                            CommandRepository.AddCommand(exitCommand);
                            exitCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.exitToolStripMenuItem));
                        }

                        /// <summary>
                        /// The name only labels this binder. Handlers are registered on it by the
                        /// Create... methods and by RegisterRefreshDeviceCommandHandler.
                        /// </summary>
                        private void CreateCommandBinder()
                        {
                            this.commandBinder = new CommandBinder(this);
                            this.commandBinder.Name = "Service Tool Main Frame Command Binder";
                        }

                        /// <summary>
                        /// Assigns the handler on the controller itself, so every later use of
                        /// FeatureNavigationHandler depends on this step having run in Initialize.
                        /// </summary>
                        private void CreateFeatureNavigationHandlerAndNavigationItems()
                        {
                            this.MainframeController.FeatureNavigationHandler = new FeatureNavigationHandler(this.MainframeController, this.careSuiteNavigationPanel1.Tools, this.toolsToolStripMenuItem, this.toolsMenuToolStripSeparator);
                            this.MainframeController.FeatureNavigationHandler.CreateFeatureNavigationItems();
                        }

                        /// <summary>
                        /// Returns without creating anything when recovery is unavailable. This
                        /// matches ShowHideManualPhoneRecoveryToolStripMenuItem, which has already
                        /// removed the menu item by then.
                        /// </summary>
                        private void CreateManualPhoneRecoveryCommand()
                        {
                            if (!this.ManualPhoneRecoveryAvailable)
                            {
                                return;
                            }

                            Command phoneRecoveryCommand = new StartManualRecoveryCommand();
                            CommandRepository.AddCommand(phoneRecoveryCommand);
                            phoneRecoveryCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.phoneRecoveryToolStripMenuItem));

                            // The "Tools.PhoneRecovery" handler opens the recovery dialog and can
                            // always execute.
                            this.commandBinder.RegisterHandler("Tools.PhoneRecovery", new CommandHandler(this.ShowManualPhoneRecoveryDialog, () => true));
                        }

                        /// <summary>
                        /// Adds a File menu trigger for connection management. ShowWelcomeScreen
                        /// separately looks up "File.OpenConnectionManagement" in the repository to
                        /// add its link label trigger.
                        /// </summary>
                        private void CreateOpenConnectionManagementCommand()
                        {
                            Command command = new OpenConnectionManagementCommand(this);
                            CommandRepository.AddCommand(command);
                            CommandTrigger menuItemCommandTrigger = new ToolStripMenuItemCommandTrigger(this.openConnectionManagementToolStripItem);
                            command.CommandTriggers.Add(menuItemCommandTrigger);
                        }

                        private void CreateOpenPreferencesCommand()
                        {
                            // Preferences uses a plain Click handler instead of a repository
                            // command, so it has no binder entry, and EnableMenus sets its Enabled
                            // state directly.
                            this.preferencesToolStripMenuItem.Click += this.PreferencesToolStripMenuItemClick;
                        }

                        /// <summary>
                        /// Registers the preference attributes of loaded plug-ins with
                        /// PreferenceEditViewInstantiator, once for each form instance.
                        /// </summary>
                        private void CreatePlugInPreferenceEditors()
                        {
                            if (this.plugInPreferenceEditorsCreated)
                            {
                                return;
                            }

                            // Only plug-ins whose type carries CareSuitePreferencesAttribute
                            // contribute. Plug-ins added to PlugIns after the first call are not
                            // scanned, because the flag returns early on every later call.
                            foreach (var plugInItem in this.MainframeController.PlugInControl.PlugInManager.PlugIns)
                            {
                                Type type = plugInItem.PlugInType;
                                var attr = PlugIns.PlugInInfoProvider.GetCustomAttribute<CareSuitePreferencesAttribute>(type);
                                if (attr != null)
                                {
                                    Nokia.CareSuite.Framework.Preferences.PreferenceEditViewInstantiator.AddAttributes(attr);
                                }
                            }

                            this.plugInPreferenceEditorsCreated = true;
                        }

                        /// <summary>
                        /// Registers the command and binds "Application.RefreshConnection" to its
                        /// RefreshConnection method. No menu trigger is attached here, and the
                        /// handler can always execute.
                        /// </summary>
                        private void CreateRefreshConnectionCommand()
                        {
                            RefreshConnectionCommand refreshConnCmd = new RefreshConnectionCommand(this.MainframeController);
                            CommandRepository.AddCommand(refreshConnCmd);

                            this.commandBinder.RegisterHandler(
                                "Application.RefreshConnection",
                                new CommandHandler(
                                    refreshConnCmd.RefreshConnection,
                                    () => { return true; }));
                        }

                        /// <summary>
                        /// The handler for this command is registered later, in
                        /// RegisterRefreshDeviceCommandHandler, once the product information
                        /// controller exists.
                        /// </summary>
                        private void CreateRefreshDeviceCommand()
                        {
                            RefreshDeviceCommand refreshCommand = new RefreshDeviceCommand();
                            CommandRepository.AddCommand(refreshCommand);
                            refreshCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.refreshToolStripMenuItem));
                        }

                        /// <summary>
                        /// Reads the actionReportLogUi field, so SetActionReportLogUi must have run
                        /// first.
                        /// </summary>
                        private void CreateShowHideViewInServiceToolFrameCommandForActionReportLog()
                        {
                            Command showHideViewInServiceToolFrameCommand =
                                new ShowHideViewInServiceToolFrameCommand(
                                    "View.ActionReportLog",
                                    this.actionReportLogUi,
                                    this.MainframeController);
                            CommandRepository.AddCommand(showHideViewInServiceToolFrameCommand);
                            // All three show/hide triggers, for the log, product information and
                            // navigation, start checked.
                            var trigger = new ToolStripMenuItemCommandTrigger(this.actionReportLogToolStripMenuItem) { Checked = true };
                            showHideViewInServiceToolFrameCommand.CommandTriggers.Add(trigger);
                        }

                        private void CreateShowHideViewInServiceToolFrameCommandForNavigationPanel()
                        {
                            Command showHideViewInServiceToolFrameCommand =
                                new ShowHideViewInServiceToolFrameCommand(
                                    "View.Navigation",
                                    this.careSuiteNavigationPanel1,
                                    this.MainframeController);
                            CommandRepository.AddCommand(showHideViewInServiceToolFrameCommand);
                            var trigger = new ToolStripMenuItemCommandTrigger(this.navigationToolStripMenuItem) { Checked = true };
                            showHideViewInServiceToolFrameCommand.CommandTriggers.Add(trigger);
                        }

                        /// <summary>
                        /// Takes ProductInformationUI from the controller, the same view that
                        /// SetProductInformationUi placed at pane position 0.
                        /// </summary>
                        private void CreateShowHideViewInServiceToolFrameCommandForProductInformation()
                        {
                            Command showHideViewInServiceToolFrameCommand =
                                new ShowHideViewInServiceToolFrameCommand(
                                    "View.ProductInformation",
                                    this.MainframeController.ProductInfoController.ProductInformationUI,
                                    this.MainframeController);
                            CommandRepository.AddCommand(showHideViewInServiceToolFrameCommand);
                            var trigger = new ToolStripMenuItemCommandTrigger(this.productInformationToolStripMenuItem) { Checked = true };
                            showHideViewInServiceToolFrameCommand.CommandTriggers.Add(trigger);
                        }

                        /// <summary>
                        /// Created in the constructor, so this command and its
                        /// "Help.ManualPhoneRecoveryGuide" handler exist even when
                        /// SetManualPhoneRecoveryGuideMenuItemVisibility later removes the menu
                        /// item.
                        /// </summary>
                        private void CreateShowManualPhoneRecoveryGuideCommand()
                        {
                            Command showMPhoneRecoveryGuideCommand = new ShowMPhoneRecoveryGuideCommand();
                            CommandRepository.AddCommand(showMPhoneRecoveryGuideCommand);
                            showMPhoneRecoveryGuideCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.manualPhoneRecoveryGuideToolStripMenuItem));

                            this.commandBinder.RegisterHandler("Help.ManualPhoneRecoveryGuide", new CommandHandler(this.ShowManualPhoneRecoveryGuideDialog, () => true));
                        }

                        private void CreateShowSupportedProductsCommand()
                        {
                            Command showSupportedProductsCommand = new ShowSupportedProductsCommand();
                            CommandRepository.AddCommand(showSupportedProductsCommand);
                            showSupportedProductsCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.supportedProductsToolStripMenuItem));

                            // The handler is bound to the delegate assigned at this moment.
                            // Assigning ShowSupportedDevicesDialogDelegate again later does not
                            // change what the menu item calls.
                            this.commandBinder.RegisterHandler("Help.SupportedProducts", new CommandHandler(this.ShowSupportedDevicesDialogDelegate.Invoke, () => true));
                        }

                        private void CreateShowSystemInformationCommand()
                        {
                            Command showSystemInformationCommand = new ShowSystemInformationCommand();
                            CommandRepository.AddCommand(showSystemInformationCommand);
                            showSystemInformationCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.systemInformationToolStripMenuItem));

                            this.commandBinder.RegisterHandler("Help.SystemInformation", new CommandHandler(this.ShowSystemInfoDialog, () => true));
                        }

                        private void CreateTroubleshootingCommand()
                        {
                            Command showTroubleshootingCommand = new TroubleshootingCommand();
                            CommandRepository.AddCommand(showTroubleshootingCommand);
                            showTroubleshootingCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.troubleshootingToolStripMenuItem));

                            this.commandBinder.RegisterHandler("Help.Troubleshooting", new CommandHandler(this.ShowTroubleshootingDialog, () => true));
                        }

                        private void CreateViewFullScreenCommand()
                        {
                            Command viewFullScreenCommand = new ViewFullScreenCommand(this);
                            CommandRepository.AddCommand(viewFullScreenCommand);
                            viewFullScreenCommand.CommandTriggers.Add(new ToolStripMenuItemCommandTrigger(this.fullScreenToolStripMenuItem));
                        }

                        /// <summary>
                        /// Undoes the subscriptions made in the constructor, in
                        /// SubscribeToMainframeControllerEvents and in
                        /// SubscribeToStatusNotificationManagerEvent, and calls the navigation
                        /// panel's own Deinitialize.
                        /// </summary>
                        private void Deinitialize()
                        {
                            this.careSuiteNavigationPanel1.Deinitialize();
                            this.UnsubscribeFromDeviceErrorReporterEvents();
                            this.UnsubscribeFromMainframeControllerEvents();
                            this.UnsubscribeFromStatusNotificationManagerEvents();
                        }

                        /// <summary>
                        /// The preferences and phone recovery items and the network control follow
                        /// the value passed.
                        /// </summary>
                        private void EnableMenus(bool enable)
                        {
                            this.preferencesToolStripMenuItem.Enabled = enable;
                            this.phoneRecoveryToolStripMenuItem.Enabled = enable;

                            this.ncsNetworkNotificationControl.Enabled = enable;
                        }

                        /// <summary>
                        /// Can only disable. It leaves the menus as they are when detection is
                        /// complete or when the device manager service is absent.
                        /// </summary>
                        private void EnableMenusWhenDevicesDuringDetection()
                        {
                            var deviceManager = this.MainframeController.ApplicationCore.ServiceManager.GetService<IDeviceManager>();
                            if (deviceManager != null && !deviceManager.AreAllDevicesDetected)
                            {
                                this.EnableMenus(false);
                            }
                        }

                        private void InitializeNavigationPanel()
                        {
                            this.MainframeController.NavigationController.Initialize(this.careSuiteNavigationPanel1);
                        }

                        /// <summary>
                        /// Assigning a Renderer switches both strips to custom rendering and
                        /// overrides the designer's ManagerRenderMode on the status bar.
                        /// </summary>
                        private void InitializeRenderers()
                        {
                            this.CareSuiteMainMenuStrip.Renderer = new CareSuiteMenuStripRenderer();
                            this.statusBar.Renderer = new CareSuiteStatusStripRenderer();
                        }

                        /// <summary>
                        /// Creates the commands that depend on the controller, the configuration
                        /// properties or the pane views. A failure is wrapped in an
                        /// InitializationException, which Initialize wraps once more.
                        /// </summary>
                        private void InitializeServiceToolMainFrameCommands()
                        {
                            try
                            {
                                this.CreateShowSupportedProductsCommand();
                                this.CreateManualPhoneRecoveryCommand();
                                this.CreateShowHideViewInServiceToolFrameCommandForActionReportLog();
                                this.CreateShowHideViewInServiceToolFrameCommandForProductInformation();
                                this.CreateShowHideViewInServiceToolFrameCommandForNavigationPanel();
                                this.CreateOpenConnectionManagementCommand();
                                this.CreateRefreshConnectionCommand();

                                // Binds "View.Refresh" to the product information controller's
                                // RefreshDevice, with CanRefreshDevice deciding whether it can
                                // run.
                                this.RegisterRefreshDeviceCommandHandler();
                            }
                            catch (Exception exception)
                            {
                                throw new InitializationException(Resources.ErrorWhileInitializingCommands, exception);
                            }
                        }

                        /// <summary>
                        /// Shows the controller's current active plug-in. Invoke runs the add on
                        /// the UI thread and blocks the raising thread until the add finishes.
                        /// </summary>
                        private void OnActivePlugInChanged(object sender, EventArgs e)
                        {
                            try
                            {
                                this.Invoke(
                                    new MethodInvoker(
                                        () => this.AddPluginToWorkArea(this.MainframeController.ActivePlugIn)));
                            }
                            catch (Exception exception)
                            {
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(exception, "An error occurred while attempting to handle the ActivePlugInChanged event.");
                                if (this.MainframeController.ExceptionService != null)
                                {
                                    this.MainframeController.ExceptionService.ReportException(this.GetType().FullName, exception);
                                }
                            }
                        }

                        private void OnAutomaticSelfTestModeChanged(object sender, EventArgs e)
                        {
                            // Reads the self-test settings again on the UI thread whenever the
                            // controller reports a change.
                            this.Invoke(new MethodInvoker(() => this.ShowSelfTestMode()));
                        }

                        /// <summary>
                        /// Follows the controller's busy state. Busy disables feature access; idle
                        /// first enables the features that need no device, then sets the device
                        /// features for the current device.
                        /// </summary>
                        private void OnBusyStateChanged(object sender, EventArgs e)
                        {
                            try
                            {
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(() => this.OnBusyStateChanged(sender, e)));
                                    return;
                                }
                                
                                if (this.MainframeController.IsBusy)
                                {
                                    this.MainframeController.FeatureNavigationHandler.DisableFeatureAccess(true);
                                }
                                else
                                {
                                    this.MainframeController.FeatureNavigationHandler.EnableNonDeviceConsumerFeatures();
									this.MainframeController.FeatureNavigationHandler.SetFeaturesEnabledStatusBasedOnDevice(this.MainframeController.NavigationController.CurrentDevice);
                                }

                                // Reads IsBusy again after the branch above. For example, when
                                // IsBusy is true, preferences, recovery and the network control
                                // are disabled.
                                this.EnableMenus(!this.MainframeController.IsBusy);
                            }
                            catch (Exception ex)
                            {
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(ex, "Caught an exception while handling the BusyStateChanged event.");
                                if (this.MainframeController.ExceptionService != null)
                                {
                                    this.MainframeController.ExceptionService.ReportException(this.GetType().FullName, ex);
                                }
                            }
                        }

                        /// <summary>
                        /// Device error messages are only traced, never shown. BeginInvoke queues
                        /// the trace on the UI thread without blocking the thread that reported the
                        /// error.
                        /// </summary>
                        private void OnDeviceErrorReporterErrorMessage(object sender, DeviceErrorMessageEventArgs e)
                        {
                            try
                            {
                                if (this.InvokeRequired)
                                {
                                    this.BeginInvoke(new MethodInvoker(() => this.OnDeviceErrorReporterErrorMessage(sender, e)));
                                }
                                else
                                {
                                    CareSuiteTracer<ServiceToolMainframe>.WriteInformation(e.Message);
                                }
                            }
                            catch (Exception ex)
                            {
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(ex, "An error occurred while attempting to show an error from Device Manager.");
                            }
                        }

                        /// <summary>
                        /// Shows device exceptions in a modal dialog. BeginInvoke keeps the
                        /// reporting thread from waiting while that dialog is open.
                        /// </summary>
                        private void OnDeviceErrorReporterExceptionMessage(object sender, DeviceExceptionMessageEventArgs e)
                        {
                            try
                            {
                                if (InvokeRequired)
                                {
                                    BeginInvoke(new MethodInvoker(() => OnDeviceErrorReporterExceptionMessage(sender, e)));
                                }
                                else
                                {
                                    string errorMessage = e.Exception.Message;
                                    // Example: an exception with message "A" and inner message "B"
                                    // is shown as "A B". Only one inner level is included.
                                    if (e.Exception.InnerException != null)
                                    {
                                        errorMessage += " " + e.Exception.InnerException.Message;
                                    }

                                    ExceptionDialog msgBox = new ExceptionDialog(
                                        Resources.NotificationTitle,
                                        errorMessage,
                                        e.Exception);
                                    // The dialog is owned by whichever form is active when it
                                    // opens.
                                    msgBox.ShowDialog(ActiveForm);
                                }
                            }
                            catch (Exception ex)
                            {
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(
                                    ex, "An error occurred while attempting to show an exception from DeviceManager.");
                            }
                        }

                        private void OnDevicePredetected(object sender, DeviceEventArgs e)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() => this.OnDevicePredetected(sender, e)));
                                return;
                            }
                            // Menus are disabled as soon as a device begins detection;
                            // OnDeviceReady enables them again.
                            this.EnableMenus(false);
                        }

                        private void OnDeviceReady(object sender, DeviceEventArgs e)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() => this.OnDeviceReady(sender, e)));
                                return;
                            }

                            this.EnableMenus(true);
                        }

                        /// <summary>
                        /// Updates feature access for a newly selected device. The update always
                        /// runs on the UI thread through a synchronous Invoke.
                        /// </summary>
                        private void OnDeviceSelectionChanged(object sender, DeviceEventArgs e)
                        {
                            try
                            {
                                MethodInvoker updateFeatureAccess = () =>
                                {
                                    // While any device is busy, the selection change is ignored
                                    // entirely, including the command refresh at the end.
                                    if (this.MainframeController.IsAnyDeviceBusy(false))
                                    {
                                        return;
                                    }

                                    // A selected device that is not ready blocks features until
                                    // the navigation controller reports it activated. Removing the
                                    // handler before adding it keeps a single DeviceActivated
                                    // subscription however often this branch runs.
                                    if (this.MainframeController.NavigationController.CurrentDevice != null && !this.MainframeController.IsDeviceReadyForFeatureUsage(this.MainframeController.NavigationController.CurrentDevice))
                                    {
                                        this.MainframeController.FeatureNavigationHandler.DisableFeatureAccess(true);
                                        this.MainframeController.NavigationController.DeviceActivated -= this.OnNavigationControllerDeviceActivated;
                                        this.MainframeController.NavigationController.DeviceActivated += this.OnNavigationControllerDeviceActivated;
                                    }
                                    else
                                    {
                                        // Reached for a ready device or when no device is
                                        // selected. It stops watching an earlier "New device"
                                        // unless sender is that device, starts watching the new
                                        // one if it is such a device, and then sets features from
                                        // e.Device.
                                        this.UnsubscribeFromPreviousDeviceDetectionStatusChangedEventOfUnknownDevice(sender);
                                        this.SubscribeToDeviceDetectionStatusChangedIfUnknownDevice(e);
                                        this.MainframeController.FeatureNavigationHandler.SetFeaturesEnabledStatusBasedOnDevice(e.Device);
                                    }

                                    // Lets every command re-evaluate its enabled state after
                                    // feature access has changed.
                                    CommandRepository.UpdateCommands();
                                };

                                this.Invoke(updateFeatureAccess);
                            }
                            catch (Exception ex)
                            {
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(ex, "Device selection change event handling in ServiceToolMainFrame caused an exception.");
                            }
                        }

                        private void OnNavigationControllerDeviceActivated(object sender, DeviceEventArgs e)
                        {
                            // Ignores null arguments, activations of devices other than the
                            // current one, and any busy period. The subscription itself stays in
                            // place for later activations.
                            if (e == null || e.Device != this.MainframeController.NavigationController.CurrentDevice || this.MainframeController.IsBusy)
                            {
                                return;
                            }

                            this.Invoke(new MethodInvoker(() => this.MainframeController.FeatureNavigationHandler.SetFeaturesEnabledStatusBasedOnDevice(this.MainframeController.NavigationController.CurrentDevice)));
                        }

                        private void OnNetworkNotificationControlWorkOfflineClick(object sender, EventArgs e)
                        {
                            // The network control's buttons only request a mode switch on the
                            // controller; the icons are redrawn by ShowNetworkOperatingMode when
                            // NetworkOperatingModeChanged is handled.
                            this.MainframeController.SwithApplicationMode(ApplicationOperatingMode.Offline);
                        }

                        private void OnNetworkNotificationControlWorkOnlineClick(object sender, EventArgs e)
                        {
                            this.MainframeController.SwithApplicationMode(ApplicationOperatingMode.Online);
                        }

                        private void OnNetworkOperatingModeChanged(object sender, EventArgs e)
                        {
                            this.Invoke(new MethodInvoker(() => this.ShowNetworkOperatingMode()));
                        }

                        /// <summary>
                        /// The user must dismiss the modal warning before the network control shows
                        /// its popup message.
                        /// </summary>
                        private void OnOfflineModeForced(object sender, EventArgs args)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() => this.OnOfflineModeForced(sender, args)));
                                return;
                            }

                            WarningDialog dlg = new WarningDialog(Resources.Dialog_Title_NetworkConnectionUnavailable, Resources.Dialog_Text_UnableToEstablishConnectionToFirmwareRepository);
                            dlg.ShowDialog();

                            this.ncsNetworkNotificationControl.ShowPopupMsg(Resources.Dialog_Title_NetworkConnectionUnavailable);
                        }

                        private void OnPaneWorkAreaHideMe(object sender, EventArgs e)
                        {
                            // The pane area asks to be hidden or shown through its HideMe and
                            // ShowMe events. These handlers collapse or restore the second split
                            // panel that holds it.
                            this.splitContainer1.Panel2Collapsed = true;

                        }

                        private void OnPaneWorkAreaShowMe(object sender, EventArgs e)
                        {
                            this.splitContainer1.Panel2Collapsed = false;
                        }

                        /// <summary>
                        /// Waits for the tracked "New device" to be fully detected, then sets
                        /// features for it once and stops watching. Any other detection state is
                        /// ignored.
                        /// </summary>
                        private void OnSelectedDeviceDetectionStatusChanged(object sender, DeviceDetectionStatusChangedEventArgs e)
                        {
                            try
                            {
                                if (e.NewState == DeviceDetectionStatus.Detected)
                                {
                                    this.odmDeviceWithFakedTypeDesignator.DetectionStatusChanged -= this.OnSelectedDeviceDetectionStatusChanged;
                                    // Invoke is synchronous, so the lambda reads the field before
                                    // the next line sets it to null; an asynchronous call here
                                    // would read null instead.
                                    this.Invoke(new MethodInvoker(() => this.MainframeController.FeatureNavigationHandler.SetFeaturesEnabledStatusBasedOnDevice(this.odmDeviceWithFakedTypeDesignator)));
                                    this.odmDeviceWithFakedTypeDesignator = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                CareSuiteTracer<ServiceToolMainframe>.WriteError(ex, "An error has occured while handling the DetectionStatusChanged event.");
                            }
                        }

                        private void OnShowWelcomeScreen(object sender, EventArgs e)
                        {
                            this.Invoke(new MethodInvoker(() => this.ShowWelcomeScreen()));
                        }

                        private void PreferencesToolStripMenuItemClick(object sender, EventArgs e)
                        {
                            this.ShowPreferencesDialog();
                        }

                        private void RegisterExtensionPointRightExtraContentArea()
                        {
                            ApplicationExtensionPointService extension =
                                    this.MainframeController.ApplicationCore.ServiceManager.GetService<ApplicationExtensionPointService>();

                            // Skipped when the extension point service is not registered, leaving
                            // the pane area unexposed.
                            if (extension != null)
                            {
                                extension.RegisterExtensionPoint("RightExtraContentArea", this.paneWorkArea1);
                            }
                        }

                        private void RegisterRefreshDeviceCommandHandler()
                        {
                            this.commandBinder.RegisterHandler("View.Refresh", new CommandHandler(this.MainframeController.ProductInfoController.RefreshDevice, this.MainframeController.ProductInfoController.CanRefreshDevice));
                        }

                        private void SetAboutMenuItemText()
                        {
                            this.aboutApplicationToolStripMenuItem.Text = this.AboutMenuItemText;
                        }

                        /// <summary>
                        /// Creates the action report log, registers it on the controller and as an
                        /// active plug-in, and places it second in the pane area.
                        /// </summary>
                        private void SetActionReportLogUi()
                        {
                            this.actionReportLogUi = new ActionReportLogUI(this.MainframeController.ApplicationCore);
                            this.actionReportLogUi.Dock = DockStyle.Fill;

                            // Register UI
                            this.MainframeController.ActionReportLogUI = this.actionReportLogUi;

                            // Register plug-in
                            var plugInItem =
                            new PlugInItem(
                                this.MainframeController.PlugInControl.PlugInManager,
                                this.MainframeController.ActionReportLogUI,
                                true);
                            plugInItem.Active = true;
                            this.MainframeController.PlugInControl.PlugInManager.PlugIns.Add(plugInItem);

                            // Index 1 puts the log after product information, which
                            // SetProductInformationUi adds at index 0.
                            this.paneWorkArea1.AddView(this.actionReportLogUi, 1);
                        }

                        private void SetManualPhoneRecoveryGuideMenuItemVisibility()
                        {
                            // The item is removed rather than hidden, so it stays out of the Help
                            // menu for the life of the form and is never added back.
                            if (!this.ManualPhoneRecoveryGuideMenuItemVisible)
                            {
                                this.helpToolStripMenuItem.DropDownItems.Remove(this.manualPhoneRecoveryGuideToolStripMenuItem);
                            }
                        }

                        /// <summary>
                        /// Registers both the view and its controller as active plug-ins, then
                        /// places the view first in the pane area.
                        /// </summary>
                        private void SetProductInformationUi()
                        {
                            this.MainframeController.ProductInfoController.ProductInformationUI.Dock = DockStyle.Fill;

                            PlugInItem viewPlugInItem =
                            new PlugInItem(
                                this.MainframeController.PlugInControl.PlugInManager,
                                this.MainframeController.ProductInfoController.ProductInformationUI,
                                true);
                            viewPlugInItem.Active = true;
                            this.MainframeController.PlugInControl.PlugInManager.PlugIns.Add(viewPlugInItem);

                            PlugInItem controllerPlugInItem =
                            new PlugInItem(
                                this.MainframeController.PlugInControl.PlugInManager,
                                this.MainframeController.ProductInfoController,
                                true);
                            controllerPlugInItem.Active = true;
                            this.MainframeController.PlugInControl.PlugInManager.PlugIns.Add(controllerPlugInItem);


                            this.paneWorkArea1.AddView(this.MainframeController.ProductInfoController.ProductInformationUI, 0);
                        }

                        private void SetTroubleShootingMenuItemVisibility()
                        {
                            if (!this.TroubleShootingMenuItemVisible)
                            {
                                this.helpToolStripMenuItem.DropDownItems.Remove(this.troubleshootingToolStripMenuItem);
                            }
                        }

                        private void SetWelcomeScreenTitle()
                        {
                            this.mainContentArea.SetWelcomeScreenTitle(this.WelcomeScreenTitle);
                        }

                        private void ShowHideManualPhoneRecoveryToolStripMenuItem()
                        {
                            // Removes the item rather than hiding it when recovery is unavailable.
                            // CreateManualPhoneRecoveryCommand applies the same check later.
                            if (this.ManualPhoneRecoveryAvailable)
                            {
                                return;
                            }

                            this.toolsToolStripMenuItem.DropDownItems.Remove(this.phoneRecoveryToolStripMenuItem);
                        }

                        /// <summary>
                        /// Toggles a pane view's visibility. Views that are not Controls are
                        /// ignored, and calls from other threads go through the view's own Invoke.
                        /// </summary>
                        private static void ShowHidePane(IView view)
                        {
                            var viewControl = view as Control;
                            if (viewControl == null)
                            {
                                return;
                            }

                            if (viewControl.InvokeRequired)
                            {
                                viewControl.Invoke(new MethodInvoker(() => { viewControl.Visible = !viewControl.Visible; }));
                                return;
                            }

                            viewControl.Visible = !viewControl.Visible;
                        }

                        private void ShowNetworkOperatingMode()
                        {
                            ApplicationOperatingMode applicationOperatingMode = this.MainframeController.GetApplicationOperatingMode();
                            // The two icons are set independently. For example, mode Online with
                            // an unreachable network turns the operation icon on and the network
                            // icon off, and WorkOnline is still called.
                            this.ncsNetworkNotificationControl.SetOperationModeStatusIcon(applicationOperatingMode == ApplicationOperatingMode.Online);
                            this.ncsNetworkNotificationControl.SetNetworkStatusIcon(this.MainframeController.GetNetworkOperatingMode() == NetworkOperatingMode.NetworkReachable);
                            if (applicationOperatingMode == ApplicationOperatingMode.Online)
                            {
                                this.ncsNetworkNotificationControl.WorkOnline();
                            }
                            else
                            {
                                this.ncsNetworkNotificationControl.WorkOffline();
                            }
                        }

                        /// <summary>
                        /// When disabled steps are not to be shown, the text is cleared and the
                        /// separator hidden; otherwise the separator is shown with the text.
                        /// </summary>
                        private void ShowSelfTestMode()
                        {
                            bool show = this.MainframeController.GetSelfTestShowDisabledSteps();
                            if (!show)
                            {
                                this.toolStripStatusAutomaticSelfTestMode.Text = string.Empty;
                                this.statusBarSeparator.Visible = false;
                                return;
                            }

                            // Example: when disabled steps are shown and self-test is off, the
                            // status text is the "disabled" resource and the separator is visible.
                            bool status = this.MainframeController.GetSelfTestEnabled();
                            string statusInText = Resources.StatusArea_AutomaticSelfTestDisabled;
                            if (status)
                            {
                                statusInText = Resources.StatusArea_AutomaticSelfTestEnabled;
                            }

                            this.toolStripStatusAutomaticSelfTestMode.Text = statusInText;
                            this.statusBarSeparator.Visible = true;
                        }

                        /// <summary>
                        /// Creates the welcome screen and its plug-in item once, refreshes the
                        /// connection information on every call, and makes the screen the active
                        /// plug-in unless the selected device is busy.
                        /// </summary>
                        private void ShowWelcomeScreen()
                        {
                            if (this.welcomeScreen == null)
                            {
                                this.welcomeScreen = new WelcomeScreen();
                                // Adds a link label trigger so that the screen's link runs
                                // "File.OpenConnectionManagement". Nothing is added if the
                                // repository has no command by that name.
                                var openConnMgmtCmd = CommandRepository.Commands["File.OpenConnectionManagement"];
                                if (openConnMgmtCmd != null)
                                {
                                    openConnMgmtCmd.CommandTriggers.Add(new LinkLabelCommandTrigger(this.welcomeScreen.OpenConnectionManagementLinkLabel));
                                }
                                this.welcomeScreen.ActivateView();
                                // Refreshing the binder picks up the trigger that was just added.
                                this.commandBinder.RefreshCommandBinder(this);
                            }

                            if (this.welcomeScreenPlugInItem == null)
                            {
                                this.welcomeScreenPlugInItem = new PlugInItem(this.MainframeController.PlugInControl.PlugInManager, this.welcomeScreen, true);
                                this.welcomeScreenPlugInItem.Active = true;
                                this.MainframeController.PlugInControl.PlugInManager.PlugIns.Add(this.welcomeScreenPlugInItem);
                            }

                            this.welcomeScreen.SetConnectionInformation(this.MainframeController.NavigationController.NavigationSelectionItem.SelectedConnection);

                            // Shouldn't try to change plugin if there is a busy device
                            if (!this.MainframeController.IsSelectedDeviceBusy())
                            {
                                this.MainframeController.SetActivePlugIn(this.welcomeScreenPlugInItem, false);
                            }
                            // Runs even when activation was skipped because the selected device is
                            // busy.
                            this.MainframeController.FeatureNavigationHandler.DisableFeatureAccess(false);

                        }

                        private void SubscribeToDeviceDetectionStatusChangedIfUnknownDevice(DeviceEventArgs e)
                        {
                            // Only a device whose type designator equals "New device" exactly,
                            // compared case-sensitively, is tracked. Any other device, or an
                            // argument with missing parts, is ignored.
                            if (e == null || e.Device == null || e.Device.Information == null || !e.Device.Information.TypeDesignator.Equals("New device"))
                            {
                                return;
                            }

                            this.odmDeviceWithFakedTypeDesignator = e.Device;
                            e.Device.DetectionStatusChanged += this.OnSelectedDeviceDetectionStatusChanged;
                        }

                        private void SubscribeToMainframeControllerEvents()
                        {
                            // Each subscription here has a matching removal in
                            // UnsubscribeFromMainframeControllerEvents. Adding one without the
                            // other would leave handlers attached after the form closes.
                            this.MainframeController.ActivePlugInChanged += this.OnActivePlugInChanged;
                            this.MainframeController.BusyStateChanged += this.OnBusyStateChanged;
                            this.MainframeController.ShowWelcomeScreen += this.OnShowWelcomeScreen;
                            this.MainframeController.NetworkOperatingModeChanged += this.OnNetworkOperatingModeChanged;
                            this.MainframeController.AutomaticSelfTestModeChanged += this.OnAutomaticSelfTestModeChanged;
                            this.MainframeController.OfflineModeForced += this.OnOfflineModeForced;
                            this.MainframeController.DeviceSelectionChanged += this.OnDeviceSelectionChanged;
                            this.MainframeController.DevicePredetected += this.OnDevicePredetected;
                            this.MainframeController.DeviceReady += this.OnDeviceReady;
                        }

                        private void UnsubscribeFromMainframeControllerEvents()
                        {
                            this.MainframeController.ActivePlugInChanged -= this.OnActivePlugInChanged;
                            this.MainframeController.BusyStateChanged -= this.OnBusyStateChanged;
                            this.MainframeController.ShowWelcomeScreen -= this.OnShowWelcomeScreen;
                            this.MainframeController.NetworkOperatingModeChanged -= this.OnNetworkOperatingModeChanged;
                            this.MainframeController.AutomaticSelfTestModeChanged -= this.OnAutomaticSelfTestModeChanged;
                            this.MainframeController.OfflineModeForced -= this.OnOfflineModeForced;
                            this.MainframeController.DeviceSelectionChanged -= this.OnDeviceSelectionChanged;
                            this.MainframeController.DevicePredetected -= this.OnDevicePredetected;
                            this.MainframeController.DeviceReady -= this.OnDeviceReady;
                        }

                        private void SubscribeToStatusNotificationManagerEvent()
                        {
                            // Subscribes only when the service exists, and remembers that instance
                            // so the matching unsubscription can use it.
                            StatusNotificationManager manager = this.MainframeController.ApplicationCore.ServiceManager.GetService<StatusNotificationManager>();
                            if (manager != null)
                            {
                                manager.StatusNotificationChanged += this.OnStatusNotificationChanged;
                                this.statusNotificationManager = manager;
                            }
                        }

                        private void UnsubscribeFromStatusNotificationManagerEvents()
                        {
                            if (this.statusNotificationManager != null)
                            {
                                this.statusNotificationManager.StatusNotificationChanged -= this.OnStatusNotificationChanged;
                            }
                        }

                        private void UnsubscribeFromDeviceErrorReporterEvents()
                        {
                            DeviceErrorReporter.Instance().ExceptionMessage -= this.OnDeviceErrorReporterExceptionMessage;
                            DeviceErrorReporter.Instance().ErrorMessage -= this.OnDeviceErrorReporterErrorMessage;
                        }

                        private void UnsubscribeFromPreviousDeviceDetectionStatusChangedEventOfUnknownDevice(object sender)
                        {
                            // Keeps the watch when no device is tracked or when sender is the
                            // tracked device itself. Otherwise the handler is detached and the
                            // field cleared.
                            if (this.odmDeviceWithFakedTypeDesignator == null || sender.Equals(this.odmDeviceWithFakedTypeDesignator))
                            {
                                return;
                            }
                            this.odmDeviceWithFakedTypeDesignator.DetectionStatusChanged -= this.OnSelectedDeviceDetectionStatusChanged;
                            this.odmDeviceWithFakedTypeDesignator = null;
                        }

                        private void UpdateRightExtraContentAreaPanelsVisibility()
                        {
                            // Called in Initialize after both views have been added to the pane
                            // area.
                            this.paneWorkArea1.UpdatePanelsVisibility();
                        }
                    }
                }
