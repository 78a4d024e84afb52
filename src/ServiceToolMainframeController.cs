/*
 * Connects the application core's services to the main form: device manager, operating-mode
 * manager, preferences manager, feature switching and status notifications. It turns their events
 * into internal events the form subscribes to. Initialize must run first, with a core and a
 * plug-in control; it fetches each service, subscribes the handlers and registers the built-in
 * plug-in items in a fixed order. A navigation selection is passed on from a thread-pool thread,
 * and each device state change starts a background thread that recomputes the busy flag; both run
 * under one lock. A mode switch is two steps: the changing handler collects credentials or
 * cancels, and the changed handler pushes the mode to the accessors, checks and saves credentials,
 * and refreshes devices.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using Nokia.CareSuite.ApplicationUI;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.Framework.Service;
    using Nokia.CareSuite.Framework.StatusNotificationManagement;
    using Nokia.CareSuite.PlugIns.ActionReportLog;
    using Nokia.CareSuite.PlugIns.DeviceDetection;
    using Nokia.CareSuite.PlugIns.ProductInformation;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
    using Nokia.CareSuite.WinForms.Forms;
    using static Nokia.CareSuite.WinForms.Forms.UserInteractionDialog;
    using Nokia.CareSuite.WinForms.Model;
    using Nokia.RD.PlugIn;

    using ActionReportLogUI = Nokia.CareSuite.PlugIns.ActionReportLog.ActionReportLogUI;

    /// <summary>
    /// Mainframe Control for handling of application logic and the mainframe of the main form
    /// </summary>
    public sealed class ServiceToolMainframeController : MainframeController
    {
        /// <summary>
        /// Set by SubscribeToDeviceManagersEvents. It stays null when the service manager has no
        /// IDeviceManager; in that case no device handlers are attached, and RefreshAllDevices
        /// returns early.
        /// </summary>
        private IDeviceManager deviceManager;
        /// <summary>
        /// Set by SetNetworkOperatingModeToApplicationOperatingModeManager, which throws when the
        /// service is missing, so after a successful Initialize this is non-null.
        /// </summary>
        private ApplicationOperatingModeManager applicationOperatingModeManager;
        /// <summary>
        /// Fetched in SubscribeToApplicationPreferencesManagerEvents; the self-test getters throw
        /// InvalidOperationException while it is still null.
        /// </summary>
        private ApplicationPreferencesManager applicationPreferencesManager;
        /// <summary>
        /// Fetched near the end of Initialize; ActivePlugIn, SetActivePlugIn and
        /// PropagateDeviceSelection all go through it.
        /// </summary>
        private FeatureSwitchingService featureSwitchingService;
        /// <summary>
        /// Receives the per-device notifications set by the device-manager handlers and cleared
        /// when a device is removed.
        /// </summary>
        private StatusNotificationManager statusNotificationManager;
        /// <summary>
        /// Credentials gathered in OnApplicationOperatingModeChanging and read in
        /// ChangeUserCredentialAndRefreshDeviceIfNeeded once the change has gone through. It is
        /// reset to null at the start of every changing notification, so credentials from an
        /// earlier switch are never reused; a null value in Service mode leads to an error dialog.
        /// </summary>
        private LoginInfo loginInfo;
        /// <summary>
        /// Shared by PropagateDeviceSelection (thread-pool thread) and SetBusyStatus (background
        /// threads), so a selection change and a busy-state update never interleave.
        /// </summary>
        private readonly object synchObject = new object();
        /// <summary>
        /// The device events are passed on through RaiseEventWithExceptionHandling, so a failing
        /// subscriber is logged and the next one still runs.
        /// </summary>
        internal event EventHandler<DeviceExceptionEventArgs> DeviceMalfunction;        
        internal event EventHandler<DeviceEventArgs> DeviceCreated;        
        internal event EventHandler<DeviceEventArgs> DeviceReady;        
        internal event EventHandler<DeviceEventArgs> DevicePredetected;        
        /// <summary>
        /// Raised from PropagateDeviceSelection on a thread-pool thread, so a subscriber that
        /// touches controls must marshal to the UI thread itself.
        /// </summary>
        internal event EventHandler<EventArgs> ShowWelcomeScreen;        
        /// <summary>
        /// Raised by both the network-mode handler and the application-mode handler, with their
        /// original EventArgs passed on.
        /// </summary>
        internal event EventHandler<EventArgs> NetworkOperatingModeChanged;        
        /// <summary>
        /// Raised with EventArgs&lt;ChoiceCode&gt; carrying ChoiceCode.OK and true when Service
        /// mode is active but the network is unavailable.
        /// </summary>
        internal event EventHandler<EventArgs> OfflineModeForced;        
        /// <summary>
        /// Raised with the PreferenceChangedEventArgs of the self-test preference as its argument.
        /// </summary>
        internal event EventHandler<EventArgs> AutomaticSelfTestModeChanged;        
        /// <summary>
        /// Raised from PropagateDeviceSelection on a thread-pool thread, before any plug-in
        /// receives the device.
        /// </summary>
        internal event EventHandler<DeviceEventArgs> DeviceSelectionChanged;        
        internal event EventHandler<EventArgs> ActivePlugInChanged;

        /// <summary>
        /// Assigned in Initialize before any other step, because the plug-in creation steps add
        /// items to its PlugInManager.
        /// </summary>
        internal PlugInControl PlugInControl { get; private set; }

        /// <summary>
        /// Reads through to the feature switching service, so it is only usable once Initialize has
        /// fetched that service.
        /// </summary>
        public PlugInItem ActivePlugIn
        {
            get { return this.featureSwitchingService.ActivePlugIn; }
        }

        /// <summary>
        /// Created in Initialize; its CurrentDevice and NavigationSelectionItem are the selection
        /// state that the busy checks and RefreshConnection read.
        /// </summary>
        internal NavigationPanelController NavigationController { get; private set; }

        internal ProductInformationController ProductInfoController { get; private set; }

        /// <summary>
        /// The detection screen's UI item; PropagateDeviceSelection switches to it when
        /// CanDeviceBeSetToDetectionScreen allows it.
        /// </summary>
        internal PlugInItem DetectionScreenPlugInItem { get; private set; }

        internal ActionReportLogUI ActionReportLogUI { get; set; }

        internal FeatureNavigationHandler FeatureNavigationHandler { get; set; }

        /// <summary>
        /// Does nothing; all wiring happens in Initialize, which must be called before any other
        /// member.
        /// </summary>
        internal ServiceToolMainframeController()
        {
        }

        /// <summary>
        /// Initialize mainframe with given core and plug-in manager
        /// </summary>
        /// <param name="applicationCore">Core object.</param>
        /// <param name="plugInControl">Device plug-in manager object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when core or plug-in manager parameter is null.</exception>
        /// <exception cref="InitializationException">Thrown when initialization fails.</exception>
        internal void Initialize(ApplicationCore applicationCore, PlugInControl plugInControl)
        {
            // An ArgumentNullException passes out unchanged; any other failure in the steps below
            // is wrapped in InitializationException, with the original as the inner exception.
            try
            {
                if (applicationCore == null)
                {
                    throw new ArgumentNullException("applicationCore", Resources.MainframeCannotBeInitializedWithoutCore);
                }
                else if (plugInControl == null)
                {
                    throw new ArgumentNullException("plugInControl", Resources.MainframeCannotBeInitializedWithoutPluginManager);
                }

                // Stored first because the creation steps below register items in this control's
                // PlugInManager.
                this.PlugInControl = plugInControl;

                // The steps below reach every service through this.ApplicationCore, so the base
                // initialization runs before them.
                this.Initialize(applicationCore);
                this.SubscribeToApplicationPreferencesManagerEvents();
                // A missing operating-mode manager throws InvalidOperationException here, which
                // the catch below turns into InitializationException.
                this.SetNetworkOperatingModeToApplicationOperatingModeManager();

                // Registration order: the core item (marked active), then the detection screen's
                // controller and UI items. The product information controller is only created, not
                // registered.
                this.CreateApplicationCorePlugInAndAddItToPlugInCollection();                
                this.CreateProductInformationControllerAndStart();
                this.CreateDetectionScreen();                
                this.SubscribeToDeviceManagersEvents();
                this.CreateNavigationPanelControllerAndInitialize();
                // Must come after PlugInControl is set, since the feature set is taken from
                // PlugInControl.Features.
                this.GetFeatureSwitchingService();
                this.GetStatusNotificationManagerService();

                // Seeds the accessors from the stored preference, not from the manager's current
                // mode. Example: a stored value "Service" parses to
                // ApplicationOperatingMode.Service, and every accessor configuration gets
                // OnlineMode = Service. Enum.Parse here is case-sensitive, and a value that names
                // no member throws ArgumentException, which ends up as InitializationException.
                ApplicationPreferencesManager preferencesManager = applicationCore.ServiceManager.GetService<ApplicationPreferencesManager>();
                Preference<string> networkModePreference = preferencesManager.GetPreference<string>("NetworkOperatingMode");
                ApplicationOperatingMode networkModeState = (ApplicationOperatingMode)Enum.Parse(typeof(ApplicationOperatingMode), networkModePreference.Value);
                this.SetNetworkModeChangeToDeviceSupportAccessors(networkModeState);
            }
            catch (ArgumentNullException)
            {
                // Rethrown as is, so callers see the missing argument directly instead of an
                // InitializationException.
                throw;
            }
            catch (Exception ex)
            {
                throw new InitializationException(Resources.InitializationExceptionOccurred, ex);
            }
        }

        /// <summary>
        /// Checks whether a single device plug-in is in a state where the user can use its functions.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>True if the device is ready for use; false otherwise.</returns>
        internal bool IsDeviceReadyForFeatureUsage(IDevice device)
        {
            // Three checks in order: a device exists, it is activated when the active plug-in
            // works on a single device, and it is neither Busy nor ConnectionBusy. Example: with a
            // multi-device plug-in active, an idle device that is not yet activated counts as
            // ready; with a single-device plug-in it does not.
            if (device == null)
            {
                return false;
            }

            if (this.IsActivePlugInSingleDevicePlugIn() && device.ActivationStatus != DeviceActivationStatus.Activated)
            {
                return false;
            }

            if (device.State == DeviceState.Busy || device.State == DeviceState.ConnectionBusy)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether active plug-in is single device plug-in
        /// </summary>
        /// <returns>True if there is no active plug-in or it is not a multi-device plug-in; false otherwise.</returns>
        internal bool IsActivePlugInSingleDevicePlugIn()
        {
            // Having no active plug-in counts as single-device, so callers apply the stricter
            // single-device rules, such as the activation check.
            if (this.ActivePlugIn == null)
            {
                return true;
            }

            // Multi-device support depends only on whether the plug-in type carries
            // MultiDevicePlugInAttribute.
            MultiDevicePlugInAttribute multiDevice = PlugInControl.GetCustomAttribute<MultiDevicePlugInAttribute>(this.ActivePlugIn.PlugInType);
            if (multiDevice != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets application operating mode
        /// </summary>
        /// <returns>Application operating mode type is <see cref="ApplicationOperatingMode"/></returns>
        /// <exception cref="InvalidOperationException">Thrown when application operation manager is null</exception>
        internal ApplicationOperatingMode GetApplicationOperatingMode()
        {
            // Only fails when the manager is missing; otherwise the manager's current mode is returned.
            if (this.applicationOperatingModeManager == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationException_GetNetworkOperatingMode);
            }

            return this.applicationOperatingModeManager.CurrentApplicationOperatingMode;
        }

        /// <summary>
        /// Gets network operating mode
        /// </summary>
        /// <returns>Network operating mode type is <see cref="NetworkOperatingMode"/></returns>
        /// <exception cref="InvalidOperationException">Thrown when application operation manager is null</exception>
        internal NetworkOperatingMode GetNetworkOperatingMode()
        {
            // Uses the same guard and message resource as GetApplicationOperatingMode, but returns
            // the manager's network mode instead.
            if (this.applicationOperatingModeManager == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationException_GetNetworkOperatingMode);
            }

            return this.applicationOperatingModeManager.CurrentNetworkOperatingMode;
        }

        /// <summary>
        /// Sets active plugin
        /// </summary>
        /// <param name="plugInItem">Plugin item to be activated</param>
        /// <param name="activateWhenDeviceIsNotNullOnly">True, if active plugin will only be changed if the device is not null, 
        /// false, if active plugin should be changed regardless of the device existance</param>
        internal void SetActivePlugIn(PlugInItem plugInItem, bool activateWhenDeviceIsNotNullOnly)
        {            
            // With the flag set and no current device in the navigation panel, the request is
            // dropped silently; otherwise the switch always goes ahead, even to a null device.
            if (activateWhenDeviceIsNotNullOnly && this.NavigationController.CurrentDevice == null)
            {
                return;
            }

            // OnActivePlugInChanged reacts to the service's ActivePlugInChanged event and enables
            // the new plug-in's control.
            this.featureSwitchingService.SwitchToPlugInItem(plugInItem);
        }

        /// <summary>
        /// Gets current value of Self Test preference
        /// </summary>
        /// <returns>True if the automatic self test is enabled; false otherwise.</returns>
        /// <exception cref="InvalidOperationException">Thrown when Application Preferences Manager is null</exception>
        internal bool GetSelfTestEnabled()
        {
            if (this.applicationPreferencesManager == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationException_GetSelfTestEnabled);
            }

            var preference = this.applicationPreferencesManager.GetPreference<bool>("SelfTestPreferences/IsAutomaticSelfTestEnabled");
            // A missing preference reads as false, the same as a stored false.
            return preference != null && preference.Value;
        }

        /// <summary>
        /// Gets current value of 'Self Test - show disabled steps' preference
        /// </summary>
        /// <returns>True if disabled self test steps are shown; false otherwise.</returns>
        /// <exception cref="InvalidOperationException">Thrown when Application Preferences Manager is null</exception>
        internal bool GetSelfTestShowDisabledSteps()
        {
            if (this.applicationPreferencesManager == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationException_GetSelfTestShowDisabledSteps);
            }

            var preference = this.applicationPreferencesManager.GetPreference<bool>("SelfTestPreferences/ShowDisabledSteps");
            // Same rule as GetSelfTestEnabled: a missing preference counts as false.
            return preference != null && preference.Value;
        }

        /// <summary>
        /// Sets the application operating mode.
        /// </summary>
        /// <param name="mode">The application operating mode.</param>
        internal void SwithApplicationMode(ApplicationOperatingMode mode)
        {
            // Unlike the getters there is no null guard here. The manager's changing and changed
            // events are handled by OnApplicationOperatingModeChanging and
            // OnApplicationOperatingModeChanged below.
            this.applicationOperatingModeManager.CurrentApplicationOperatingMode = mode;
        }

        private static string GetUserConfigFilePath()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            if (assembly.Location != null)
            {
                return assembly.Location.Replace(@"\Nokia.CareSuite.ServiceToolApplicationUI.dll", string.Empty) + @"\usergroupsconfiguration.cfg";
            }

            return string.Empty;
        }

        private void GetFeatureSwitchingService()
        {
            // The feature set is assigned before subscribing, so the handler only sees switches
            // made against the full feature set.
            this.featureSwitchingService = this.ApplicationCore.ServiceManager.GetService<FeatureSwitchingService>();
            this.featureSwitchingService.SetCurrentFeatureSet(this.PlugInControl.Features);
            this.featureSwitchingService.ActivePlugInChanged += this.OnActivePlugInChanged;
        }

        private void GetStatusNotificationManagerService()
        {
            this.statusNotificationManager = this.ApplicationCore.ServiceManager.GetService<StatusNotificationManager>();           
        }

        private void SubscribeToApplicationPreferencesManagerEvents()
        {
            // The field is kept so the self-test getters and the log-location case can read other
            // preferences later.
            this.applicationPreferencesManager = this.ApplicationCore.ServiceManager.GetService<ApplicationPreferencesManager>();
            this.applicationPreferencesManager.PreferenceChanged += this.OnPreferenceChanged;
        }

        private void SubscribeToDeviceManagersEvents()
        {
            // Without a device manager the method returns before any subscription; every device
            // notification and busy-state update depends on these handlers.
            this.deviceManager = this.ApplicationCore.ServiceManager.GetService<IDeviceManager>();
            if (this.deviceManager == null)
            {
                return;
            }

            this.deviceManager.DeviceStateChanged += this.OnDeviceManagerDeviceStateChanged;            
            this.deviceManager.DeviceMalfunction += this.OnDeviceManagerDeviceMalfunction;            
            this.deviceManager.DeviceCreated += this.OnDeviceManagerDeviceCreated;            
            this.deviceManager.DeviceReady += this.OnDeviceManagerDeviceReady;            
            this.deviceManager.DeviceRemoved += this.OnDeviceManagerDeviceRemoved;
            this.deviceManager.DevicePredetected += this.OnDeviceManagerDevicePredetected;
        }

        /// <summary>
        /// Creates the detection screen.
        /// </summary>
        private void CreateDetectionScreen()
        {
            // Two plug-in items are registered: one for the controller and one for the screen
            // built on it. Only the screen item is kept, as the target of detection-screen
            // switches.
            var controller = new DetectionScreenController(this.ApplicationCore);
            var controllerPlugInItem = new PlugInItem(this.PlugInControl.PlugInManager, controller, true);
            this.PlugInControl.PlugInManager.PlugIns.Add(controllerPlugInItem);

            var userInterface = new DetectionScreen(controller);
            this.DetectionScreenPlugInItem = new PlugInItem(this.PlugInControl.PlugInManager, userInterface, true);
            this.PlugInControl.PlugInManager.PlugIns.Add(this.DetectionScreenPlugInItem);
        }

        /// <summary>
        /// Creates NavigationPanelController and subscribes to its events.
        /// </summary>
        private void CreateNavigationPanelControllerAndInitialize()
        {
            this.NavigationController = new NavigationPanelController(this.ApplicationCore);
            // Every selection made in the panel goes to PropagateDeviceSelection via
            // OnNavigationPanelSelectionChanged.
            this.NavigationController.NavigationPanelSelectionChanged += this.OnNavigationPanelSelectionChanged;
        }

        /// <summary>
        /// Create a product information controller.
        /// </summary>
        private void CreateProductInformationControllerAndStart()
        {
            // Only creates and stores the controller; despite the method name, nothing is started
            // and nothing is added to the plug-in list here.
            this.ProductInfoController = new ProductInformationController(this.ApplicationCore);
        }

        /// <summary>
        /// Create the PlugInItem for application core
        /// </summary>
        private void CreateApplicationCorePlugInAndAddItToPlugInCollection()
        {
            var applicationCorePlugIn = new PlugInItem(this.PlugInControl.PlugInManager, this.ApplicationCore, true);
            // Marked active so that SetDeviceForActivePlugIns hands the selected device to the
            // core whenever the core is an IDeviceConsumer.
            applicationCorePlugIn.Active = true;
            this.PlugInControl.PlugInManager.PlugIns.Add(applicationCorePlugIn);
        }

        /// <summary>
        /// Set network operating modes to application operating mode manager
        /// </summary>
        private void SetNetworkOperatingModeToApplicationOperatingModeManager()
        {
            this.applicationOperatingModeManager = this.ApplicationCore.ServiceManager.GetService<ApplicationOperatingModeManager>();
            if (this.applicationOperatingModeManager == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationException_SetNetworkOperatingMode);
            }

            // Three subscriptions: mode changing (can cancel), mode changed (applies the mode) and
            // network mode changed.
            this.applicationOperatingModeManager.ApplicationOperatingModeChanged += this.OnApplicationOperatingModeChanged;
            this.applicationOperatingModeManager.ApplicationOperatingModeChanging += this.OnApplicationOperatingModeChanging;
            this.applicationOperatingModeManager.NetworkOperatingModeChanged += this.OnApplicationOperatingModeManagerNetworkOperatingModeChanged;
        }

        private void OnApplicationOperatingModeManagerNetworkOperatingModeChanged(object sender, EventArgs e)
        {
            // The accessors only get the application mode while the network is online. Example:
            // application mode Service with the network offline gives Standalone to the accessors.
            ApplicationOperatingMode operatingMode = this.applicationOperatingModeManager.CurrentNetworkOperatingMode == NetworkOperatingMode.Online ? this.applicationOperatingModeManager.CurrentApplicationOperatingMode : ApplicationOperatingMode.Standalone;

            this.SetNetworkModeChangeToDeviceSupportAccessors(operatingMode);

            // Devices are refreshed only in Service mode, after the accessors have the new mode.
            if (this.applicationOperatingModeManager.CurrentApplicationOperatingMode == ApplicationOperatingMode.Service)
            {
                this.RefreshAllDevices();
            }

            if (this.NetworkOperatingModeChanged != null)
            {
                this.NetworkOperatingModeChanged(this, e);
            }

            // When a subscriber is attached, the loop body runs at most once: it raises
            // OfflineModeForced and breaks.
            while (this.applicationOperatingModeManager.CurrentApplicationOperatingMode == ApplicationOperatingMode.Service && !NetworkStatusChecker.IsNetworkAvailable)
            {
                EventArgs<ChoiceCode> eventArgs = new EventArgs<ChoiceCode>(ChoiceCode.OK, true);
                if (this.OfflineModeForced != null)
                {
                    this.OfflineModeForced(this, eventArgs);
                    break;
                }
            }
        }

        /// <summary>
        /// Checks and saves the user credentials or switches to offline mode, depending on the application operating mode, and refreshes the devices.
        /// </summary>
        private void ChangeUserCredentialAndRefreshDeviceIfNeeded()
        {
            // Only an IncorrectCredentialsException is caught here: it shows an error dialog and
            // skips the device refresh. Any other exception reaches
            // OnApplicationOperatingModeChanged, which logs and reports it.
            try
            {
                UserCredentialManager userCredentialManager = this.ApplicationCore.ServiceManager.GetService<UserCredentialManager>();

                if (this.applicationOperatingModeManager.CurrentApplicationOperatingMode == ApplicationOperatingMode.Service)
                {
                    // No credentials were collected for a Service switch, so this is handled the
                    // same way as rejected credentials.
                    if (this.loginInfo == null)
                    {
                        throw new IncorrectCredentialsException();
                    }

                    // Checked before being saved, so if CheckCredentials throws, SaveCredential is
                    // never reached. Both calls pass the welcome screen title, a fixed version
                    // string and the current proxy.
                    userCredentialManager.CheckCredentials(this.loginInfo.UserName, this.loginInfo.Password, this.loginInfo.ServerConfiguration, Resources.WelcomeScreenTitle, "3.0", userCredentialManager.GetProxy());
                    userCredentialManager.SaveCredential(this.loginInfo.UserName, this.loginInfo.Password, this.loginInfo.ServerConfiguration, Resources.WelcomeScreenTitle, "3.0", userCredentialManager.GetProxy());
                }
                else if (this.applicationOperatingModeManager.CurrentApplicationOperatingMode == ApplicationOperatingMode.Standalone)
                {
                    // The switch to offline mode is skipped for one specific application name.
                    if (UserCredentialManager.ApplicationName != "Nokia Software Updater Pro")
                    {
                        UserCredentialManager.SwitchToOfflineMode();
                    }
                }

                // Runs for every mode, including modes that are neither Service nor Standalone,
                // provided nothing above threw.
                this.RefreshAllDevices();
            }
            catch (IncorrectCredentialsException ex)
            {
                ErrorDialog errorDialog = new ErrorDialog(Resources.ApplicationOperatingModeChangeTitle, ex.Message);
                errorDialog.ShowDialog();
            }
        }

        private void OnActivePlugInChanged(object sender, EventArgs e)
        {
            // The plug-in's control is enabled before subscribers hear about the change.
            EnablePlugIn(this.featureSwitchingService.ActivePlugIn);
            this.FireActivePlugInChangedEvent();
        }

        private static void EnablePlugIn(PlugInItem plugIn)
        {
            // Only instances that are Controls are enabled; any other instance is left unchanged.
            if (plugIn.Instance is Control)
            {
                (plugIn.Instance as Control).Enabled = true;
            }
        }

        /// <summary>
        /// Raises the ActivePlugInChanged event.
        /// </summary>
        private void FireActivePlugInChangedEvent()
        {
            // A subscriber's exception is logged, reported when an exception service exists, and
            // not rethrown. Unlike RaiseEventWithExceptionHandling, the first failing subscriber
            // stops the rest of the invocation list.
            try
            {
                if (this.ActivePlugInChanged != null)
                {
                    this.ActivePlugInChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception exception)
            {
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error has occured while raising the ActivePlugInChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }

        /// <summary>
        /// Raises the ShowWelcomeScreen event.
        /// </summary>
        private void FireShowWelcomeScreenEvent()
        {
            try
            {
                if (this.ShowWelcomeScreen != null)
                {
                    this.ShowWelcomeScreen(this, EventArgs.Empty);
                }
            }
            catch (Exception exception)
            {
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error has occured while raising the ShowWelcomeScreen event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }

        /// <summary>
        /// Raises the DeviceSelectionChanged event.
        /// </summary>
        /// <param name="selectedDevice">The selected device.</param>
        private void FireDeviceSelectionChangedEvent(IDevice selectedDevice)
        {
            try
            {
                if (this.DeviceSelectionChanged != null)
                {
                    this.DeviceSelectionChanged(this, new DeviceEventArgs(selectedDevice));
                }
            }
            catch (Exception exception)
            {
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error occured while raising the DeviceSelectionChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }

        /// <summary>
        /// A null item, an item without an instance, or an instance that is not an IDeviceConsumer
        /// is skipped. A null device is passed on as is and clears the consumer's device.
        /// </summary>
        private static void SetDeviceForPlugIn(PlugInItem plugInItem, IDevice device)
        {
            if (plugInItem != null && plugInItem.HasInstance && plugInItem.Instance is IDeviceConsumer)
            {
                (plugInItem.Instance as IDeviceConsumer).SetDevice(device);
            }
        }

        private void SetDeviceForActivePlugIns(IDevice device)
        {
            // After this pass, active plug-ins with an instance hold the device and inactive ones
            // hold null. Items without an instance are left alone.
            foreach (PlugInItem plugInItem in this.PlugInControl.PlugInManager.PlugIns)
            {
                if (plugInItem.HasInstance)
                {
                    if (!plugInItem.Active)
                    {
                        SetDeviceForPlugIn(plugInItem, null);
                    }
                    else if (plugInItem.Active)
                    {
                        SetDeviceForPlugIn(plugInItem, device);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selected device among all PlugIns.
        /// </summary>
        /// <param name="device">The device.</param>
        private void PropagateDeviceSelection(object device)
        {
            // Runs on a thread-pool thread and takes an object because of the WaitCallback
            // signature. Exceptions are caught because an unhandled exception on a thread-pool
            // thread would end the process.
            try
            {
                lock (this.synchObject)
                {
                    // Anything that is not an IDevice, including null, becomes null and counts as
                    // a cleared selection.
                    var selectedDevice = device as IDevice;
                    this.FireDeviceSelectionChangedEvent(selectedDevice);

                    // The feature switching service and the three special plug-ins get the device
                    // before the detection-screen decision below.
                    this.featureSwitchingService.SetDevice(selectedDevice);

                    this.SetDeviceForProductInfoAndActionReportLog(selectedDevice);

                    // The switch happens before SetDeviceForActivePlugIns, so the device goes to
                    // whatever set of plug-ins is active after the switch.
                    if (this.CanDeviceBeSetToDetectionScreen(selectedDevice))
                    {
                        this.featureSwitchingService.SwitchToPlugInItem(this.DetectionScreenPlugInItem);
                    }

                    this.SetDeviceForActivePlugIns(selectedDevice);

                    if (selectedDevice == null)
                    {
                        // With no selection, the welcome screen is requested when the active
                        // plug-in is single-device (or none), or when no devices remain. Example:
                        // a multi-device plug-in active with two devices still connected does not
                        // bring up the welcome screen.
                        if (this.IsActivePlugInSingleDevicePlugIn() || this.deviceManager.Devices.Count == 0)
                        {
                            this.FireShowWelcomeScreenEvent();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error occurred while attempting to propagate the device selection.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }

        /// <summary>
        /// Sets device to ProductInformation and ActionReportLog. 
        /// Setting here is required because they have a special 
        /// behavior from UI point of view, providing support for several consumers,
        /// responding to several events.
        /// </summary>
        /// <param name="selectedDevice">Device that was selected by the user.</param>
        private void SetDeviceForProductInfoAndActionReportLog(IDevice selectedDevice)
        {
            // These three get the device whether or not they are active. Whatever Find returns
            // goes through SetDeviceForPlugIn's checks, which ignore a null item.
            SetDeviceForPlugIn(this.PlugInControl.PlugInManager.PlugIns.Find(typeof(ActionReportLogUI)), selectedDevice);
            SetDeviceForPlugIn(this.PlugInControl.PlugInManager.PlugIns.Find(typeof(ProductInformationUI)), selectedDevice);
            SetDeviceForPlugIn(this.PlugInControl.PlugInManager.PlugIns.Find(typeof(ProductInformationController)), selectedDevice);
        }

        private bool CanDeviceBeSetToDetectionScreen(IDevice device)
        {
            // First rule: any selected device while the plug-in named "Welcome" is active moves to
            // the detection screen.
            if (device != null && this.ActivePlugIn != null && this.ActivePlugIn.Name.Equals("Welcome"))
            {
                return true;
            }

            if (device != null)
            {
                // Second rule: the device has Unknown activation or manual mode is supported, no
                // device is Busy (ConnectionBusy is ignored here) and the active plug-in is
                // single-device. Example: an activated device with manual mode unsupported never
                // qualifies under this rule.
                if (device.ActivationStatus == DeviceActivationStatus.Unknown || this.NavigationController.IsManualModeSupported)
                {
                    if (!this.IsAnyDeviceBusy(false) && this.IsActivePlugInSingleDevicePlugIn())
                    {
                        return true;
                    }
                }
            }            

            return false;
        }

        /// <summary>
        /// Sets the busy status of application.
        /// </summary>
        private void SetBusyStatus()
        {
            // IsBusy is true when any device is Busy. Otherwise it is true when the active plug-in
            // is single-device and the selected device is Busy, ConnectionBusy or initializing
            // support; otherwise it is false. Example: a multi-device plug-in with the selected
            // device ConnectionBusy and no Busy device gives false.
            lock (this.synchObject)
            {
                bool isActivePlugInIsSingleDevicePlugIn = this.IsActivePlugInSingleDevicePlugIn();
                bool isAnyDeviceBusy = this.IsAnyDeviceBusy(false);
                bool isSelectedDeviceBusy = this.IsSelectedDeviceBusy();

                if (isAnyDeviceBusy)
                {
                    base.IsBusy = true;
                }
                else if (isActivePlugInIsSingleDevicePlugIn && isSelectedDeviceBusy != false)
                {
                    base.IsBusy = true;
                }
                else
                {
                    base.IsBusy = false;
                }

                // The navigation panel updates its busy state last, under the same lock, after
                // IsBusy is settled.
                this.NavigationController.SetBusyState();
            }
        }

        /// <summary>
        /// Refreshes all Devices.
        /// </summary>
        private void RefreshAllDevices()
        {
            if (this.deviceManager == null || this.deviceManager.Devices == null)
            {
                return;
            }

            foreach (IDevice device in this.deviceManager.Devices)
            {
                if (device != null)
                {
                    // The check is on the simple runtime type name of the device's default
                    // accessor. That one accessor type gets only a software-update-information
                    // refresh; every other device gets a full Refresh.
                    if (device.DevicePipeline.Configuration.DefaultDeviceSupportAccessor.GetType().Name == "OmsiDeviceSupportAccessor")
                    {
                        device.RefreshSoftwareUpdateInformation();
                    }
                    else
                    {
                        device.Refresh();
                    }
                }                
            }
        }

        /// <summary>
        /// Sets the network Mode change to DeviceSupportAccessors
        /// <param name="networkOperatingMode">Offline or Online</param>
        /// </summary>
        public void SetNetworkModeChangeToDeviceSupportAccessors(ApplicationOperatingMode networkOperatingMode)
        {
            // Failures are only traced and neither reported nor rethrown, so Initialize and the
            // mode handlers carry on even if the accessors cannot be updated.
            try
            {
                DeviceSupportAccessorProvider accessorProvider = this.ApplicationCore.ServiceManager.GetService<DeviceSupportAccessorProvider>();

                // Without the provider service there is nothing to update, so the call simply
                // returns.
                if (accessorProvider == null)
                {
                    return;
                }

                foreach (IDeviceSupportAccessor accessor in accessorProvider.DeviceSupportAccessors)
                {
                    // Accessors without a configuration are skipped; every other one gets the same
                    // mode value.
                    if (accessor.Configuration != null)
                    {
                        accessor.Configuration.OnlineMode = networkOperatingMode;
                    }
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(ex, "An error has occured while setting the application operating mode to device support accessors.");
            }
        }

        /// <summary>
        /// Extracts data package search paths from a xml.
        /// </summary>
        /// <param name="data">The xml from preferences.</param>
        /// <returns>The list of search paths found in the XML.</returns>
        public static ReadOnlyCollection<string> ExtractDataPackageSearchPaths(string data)
        {
            // Null or empty input gives an empty list rather than an exception.
            List<string> searchPaths = new List<string>();

            if (string.IsNullOrEmpty(data))
            {
                return searchPaths.AsReadOnly();
            }

            // The input uses square brackets where the XML has angle brackets, and every bracket
            // is converted, including any inside path text. Example:
            // "[SearchPaths][Path]C:\pkg[/Path][/SearchPaths]" becomes
            // "<SearchPaths><Path>C:\pkg</Path></SearchPaths>" and yields one path.
            string preProcessedXml = data.Replace("[", "<");
            preProcessedXml = preProcessedXml.Replace("]", ">");

            XmlDocument doc = new XmlDocument();
            // With XmlResolver null, no external resources such as DTDs are fetched. Malformed
            // text makes LoadXml throw XmlException to the caller.
            doc.XmlResolver = null;
            doc.LoadXml(preProcessedXml);

            // Only Path elements directly under a root named SearchPaths are read. Empty elements
            // are skipped, and each other value goes through EnvironmentVariableExpander.Expand.
            XmlNodeList nodes = doc.SelectNodes("SearchPaths/Path");
            foreach (XmlNode path in nodes)
            {
                if (!string.IsNullOrEmpty(path.InnerText))
                {
                    searchPaths.Add(EnvironmentVariableExpander.Expand(path.InnerText));
                }
            }

            return searchPaths.AsReadOnly();
        }

        /// <summary>
        /// Refreshes the connection selected in the navigation panel.
        /// </summary>
        internal void RefreshConnection()
        {
            // Nothing happens when no connection is selected in the navigation panel.
            if (this.NavigationController.NavigationSelectionItem.SelectedConnection != null)
            {
                this.deviceManager.RefreshConnection(this.NavigationController.NavigationSelectionItem.SelectedConnection);
            }
        }

        /// <summary>
        /// Determines whether any device is busy.
        /// </summary>
        /// <param name="isExiting">Whether we are trying to exit.</param>
        /// <returns>Whether.Any device is busy.</returns>
        internal bool IsAnyDeviceBusy(bool isExiting)
        {
            // On exit, ConnectionBusy also counts as busy; otherwise only Busy does. Example: a
            // single device in ConnectionBusy gives true with isExiting true and false with
            // isExiting false.
            if (isExiting)
            {
                foreach (IDevice device in this.deviceManager.Devices)
                {
                    if (device.State == DeviceState.Busy || device.State == DeviceState.ConnectionBusy)
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (IDevice device in this.deviceManager.Devices)
                {
                    if (device.State == DeviceState.Busy)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the selected device is busy.
        /// </summary>
        /// <returns>Whether the selected device is busy.</returns>
        internal bool IsSelectedDeviceBusy()
        {
            // No selected device, or one already Removed, counts as not busy even if its last
            // state was busy.
            if (this.NavigationController.CurrentDevice == null ||
                    NavigationController.CurrentDevice.State == DeviceState.Removed)
            {
                return false;
            }
            // Busy, ConnectionBusy and initializing support all count as busy for the selected
            // device.
            if (this.NavigationController.CurrentDevice.State == DeviceState.Busy ||
                 this.NavigationController.CurrentDevice.State == DeviceState.ConnectionBusy ||
                 this.NavigationController.CurrentDevice.ActivationStatus == DeviceActivationStatus.InitializingSupport)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether any device support accessor is initializing.
        /// </summary>
        /// <returns>Whether any device support accessor is initializing.</returns>
        internal bool IsAnyDeviceSupportAccessorInitializing()
        {
            // Returns false whenever the core, the service manager or the provider is missing, or
            // the provider is not Available; otherwise it returns true on the first Initializing
            // accessor.
            if (this.ApplicationCore != null && this.ApplicationCore.ServiceManager != null)
            {
                var deviceSupportAccessorProvider = this.ApplicationCore.ServiceManager.GetService<DeviceSupportAccessorProvider>();
                if (deviceSupportAccessorProvider != null && deviceSupportAccessorProvider.ServiceState == ServiceState.Available)
                {
                    foreach (IDeviceSupportAccessor deviceSupportAccessor in deviceSupportAccessorProvider.DeviceSupportAccessors)
                    {
                        if (deviceSupportAccessor.State == DeviceSupportAccessorState.Initializing)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void OnPreferenceChangedToStoragePath(PreferenceChangedEventArgs preferenceEventArgs, DeviceSupportAccessorProvider accessorProvider)
        {
            foreach (IDeviceSupportAccessor deviceSupportAccessor in accessorProvider.DeviceSupportAccessors)
            {
                // Every accessor gets the preference value's text as its storage directory.
                deviceSupportAccessor.Configuration.DataPackageStorageDirectory = preferenceEventArgs.Preference.Value.ToString();
            }
        }

        private void OnApplicationOperatingModeChanging(object sender, ApplicationOperatingModeChangingEventArgs e)
        {
            // Another subscriber has already cancelled the switch, so no dialog or credential
            // prompt is shown.
            if (e.Cancel)
            {
                return;
            }

            // Uses the stricter exit rule, so a ConnectionBusy device also blocks the switch; the
            // user is warned and the switch is cancelled.
            if (this.IsAnyDeviceBusy(true))
            {
                WarningDialog warningDialog = new WarningDialog(Resources.ApplicationOperatingModeChangeTitle, Resources.ApplicationOperatingModeChangeDuringDetectionMessage);
                warningDialog.ShowDialog();
                e.Cancel = true;
                return;
            }

            this.loginInfo = null;
            UserCredentialManager userCredentialManager = this.ApplicationCore.ServiceManager.GetService<UserCredentialManager>();
            // The kind of provider depends on the target mode, which the event carries; see
            // CreateCredentialProvider.
            CredentialProvider credentialProvider = CreateCredentialProvider(e.ApplicationOperatingMode, userCredentialManager);

            try
            {
                // A provider that throws OperationCanceledException cancels the switch; loginInfo
                // then stays null.
                this.loginInfo = credentialProvider.GetCredentials();
            }
            catch (OperationCanceledException)
            {
                e.Cancel = true;
            }
        }

        private static CredentialProvider CreateCredentialProvider(ApplicationOperatingMode operatingMode, UserCredentialManager userCredentialManager)
        {
            // Service mode with a required login dialog, outside the one excluded application
            // name, uses DialogCredentialProvider. Service mode otherwise uses CredentialProvider,
            // and any other mode uses NullCredentialProvider.
            bool isSwitchingToOnline = operatingMode == ApplicationOperatingMode.Service && userCredentialManager.ShowLoginDialogRequired() && UserCredentialManager.ApplicationName != "Nokia Software Updater Pro";

            if (isSwitchingToOnline)
            {
                return new DialogCredentialProvider(userCredentialManager);
            }
            else
            {
                if (operatingMode == ApplicationOperatingMode.Service)
                {
                    return new CredentialProvider(userCredentialManager);
                }

                return new NullCredentialProvider();
            }
        }

        private void OnApplicationOperatingModeChanged(object sender, EventArgs e)
        {
            try
            {
                // The accessors get the new mode before credentials are handled and devices
                // refreshed, so the refresh runs under the new accessor mode.
                this.SetNetworkModeChangeToDeviceSupportAccessors(this.applicationOperatingModeManager.CurrentApplicationOperatingMode);
                // Credential handling also performs the device refresh; rejected credentials show
                // a dialog there, and the event below is still raised.
                this.ChangeUserCredentialAndRefreshDeviceIfNeeded();

                if (NetworkOperatingModeChanged != null)
                {
                    NetworkOperatingModeChanged(this, e);
                }

                // Same offline check as the network-mode handler: in Service mode without a
                // network, OfflineModeForced is raised once.
                while (this.applicationOperatingModeManager.CurrentApplicationOperatingMode == ApplicationOperatingMode.Service && !NetworkStatusChecker.IsNetworkAvailable)
                {
                    EventArgs<ChoiceCode> eventArgs = new EventArgs<ChoiceCode>(ChoiceCode.OK, true);
                    if (OfflineModeForced != null)
                    {
                        OfflineModeForced(this, eventArgs);
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including unexpected credential errors, is logged and reported here
                // and not rethrown to the operating-mode manager.
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error occurred while handling the ApplicationOperatingModeChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }

        private void OnPreferenceChanged(object sender, PreferenceChangedEventArgs e)
        {
            try
            {
                // Null arguments or a missing preference are ignored.
                if (this.IsPreferenceMissing(e))
                {
                    return;
                }

                // Fetched once for every change; only the two data-package cases use it.
                DeviceSupportAccessorProvider accessorProvider = this.ApplicationCore.ServiceManager.GetService<DeviceSupportAccessorProvider>();

                // The preference's full name selects the action; names not listed below are
                // ignored.
                switch (e.Preference.FullName)
                {
                    case "SelfTestPreferences/IsAutomaticSelfTestEnabled":

                        if (this.AutomaticSelfTestModeChanged != null)
                        {
                            this.AutomaticSelfTestModeChanged(this, e);
                        }

                        break;

                    case "NetworkOperatingMode":
                        {
                            // A case-sensitive parse, so the stored text must match a member name
                            // exactly. The result becomes the manager's preferred mode, not its
                            // current mode. A value that is not text reaches Enum.Parse as null,
                            // and that throws, which the outer catch logs.
                            ApplicationOperatingMode networkModeState = (ApplicationOperatingMode)Enum.Parse(typeof(ApplicationOperatingMode), e.Preference.Value as string, false);
                            this.applicationOperatingModeManager.PreferedApplicationOperatingMode = networkModeState;
                        }

                        break;

                    case "DataPackages/StoragePath":

                        this.OnPreferenceChangedToStoragePath(e, accessorProvider);
                        break;

                    case "DataPackages/SearchPaths":
                        {
                            ReadOnlyCollection<string> dataPackageSearchDirectories = ExtractDataPackageSearchPaths(e.Preference.Value.ToString());
                            this.OnPreferenceChangedToSearchPaths(accessorProvider, dataPackageSearchDirectories);
                        }

                        break;

                    case "DiagnosticLogPreferences/IsDiagnosticLogEnabled":

                        // bool.Parse accepts "True" or "False" in any letter case; other text
                        // throws FormatException, which the outer catch logs and reports.
                        bool isDiagnosticLogEnabled = bool.Parse(e.Preference.Value.ToString());
                        if (isDiagnosticLogEnabled)
                        {
                            CareSuiteTraceManager.EnableDiagnosticLogs();
                        }
                        else
                        {
                            CareSuiteTraceManager.DisableDiagnosticLogs(false);
                        }

                        break;

                    case "CommonLogs/CommonLogsLocation":

                        // A change of location is ignored while diagnostic logging is disabled.
                        if (!this.applicationPreferencesManager.GetPreference<bool>("DiagnosticLogPreferences/IsDiagnosticLogEnabled").Value)
                        {
                            break;
                        }

                        string baseLocation = e.Preference.Value as string;
                        if (string.IsNullOrEmpty(baseLocation))
                        {
                            // An empty location is thrown as PreferenceRetrieveException and ends
                            // up logged and reported by the outer catch.
                            throw new PreferenceRetrieveException("Common logs location can not be null or empty.", null);
                        }

                        // The log folder is the new base location joined with the Folder
                        // preference, then expanded. Example: a base of D:\Logs and a folder of
                        // Diag give D:\Logs\Diag before expansion.
                        string diagnosticsLocation = Path.Combine(baseLocation, this.applicationPreferencesManager.GetPreference<string>("DiagnosticLogPreferences/Folder").Value);
                        diagnosticsLocation = EnvironmentVariableExpander.Expand(diagnosticsLocation);

                        try
                        {
                            // A move that throws InvalidOperationException falls back to just
                            // changing the log folder; other exceptions reach the outer catch.
                            CareSuiteTraceManager.MoveDiagnosticLogFile(diagnosticsLocation);
                        }
                        catch (InvalidOperationException)
                        {
                            CareSuiteTraceManager.ChangeDiagnosticLogFolder(diagnosticsLocation);
                        }                        

                        break;
                }
            }
            catch (Exception exception)
            {
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error occurred while handling the PreferenceChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }

        private void OnPreferenceChangedToSearchPaths(DeviceSupportAccessorProvider accessorProvider, ReadOnlyCollection<string> dataPackageSearchDirectories)
        {
            foreach (IDeviceSupportAccessor deviceSupportAccessor in accessorProvider.DeviceSupportAccessors)
            {
                // Data-changed events are suppressed only while the list is cleared; the adds
                // below run with events enabled again. An empty path list leaves every accessor
                // with no search directories.
                deviceSupportAccessor.Configuration.SupressDataChangedEvents = true;
                deviceSupportAccessor.Configuration.ClearAllDataPackageSearchDirectories();
                deviceSupportAccessor.Configuration.SupressDataChangedEvents = false;

                foreach (string path in dataPackageSearchDirectories)
                {
                    deviceSupportAccessor.Configuration.AddDataPackageSearchDirectory(path);
                }
            }
        }

        private bool IsPreferenceMissing(PreferenceChangedEventArgs e)
        {
            return e == null || e.Preference == null;
        }        

        private void OnDeviceManagerDeviceCreated(object sender, DeviceEventArgs e)
        {
            // Each created device gets a five-second notification of text plus an image, tied to
            // that device, before the event is passed on.
            string whiteBoardString = string.Format(CultureInfo.CurrentCulture, Resources.OnDeviceCreated_OnConnection, e.Device.Connection.Name);
            Image whiteBoardImage = Resources.device;
            StatusNotification newDeviceNotification = new StatusNotification(TimeSpan.FromSeconds(5), new object[] { whiteBoardString, whiteBoardImage });
            this.statusNotificationManager.SetStatusNotification(newDeviceNotification, e.Device);

            RaiseEventWithExceptionHandling(this.DeviceCreated, e);
        }

        private void OnDeviceManagerDeviceReady(object sender, DeviceEventArgs e)
        {
            // The ready message includes both the connection name and its id.
            string whiteBoardString = string.Format(CultureInfo.CurrentCulture, Resources.OnDeviceDetectionCompleted_OnConnection, e.Device.Connection.Name, e.Device.Connection.Id);
            Image whiteBoardImage = Resources.newdevice;
            StatusNotification newDeviceNotification = new StatusNotification(TimeSpan.FromSeconds(5), new object[] { whiteBoardString, whiteBoardImage });
            this.statusNotificationManager.SetStatusNotification(newDeviceNotification, e.Device);

            RaiseEventWithExceptionHandling(this.DeviceReady, e);
        }

        private void OnDeviceManagerDeviceRemoved(object sender, DeviceEventArgs e)
        {
            // Only the device's notification is cleared; no removal event is passed on to
            // subscribers.
            this.statusNotificationManager.ClearStatusNotification(e.Device);
        }

        private void OnDeviceManagerDevicePredetected(object sender, DeviceEventArgs e)
        {
            string whiteBoardString = string.Format(CultureInfo.CurrentCulture, Resources.OnDeviceDetectionProgress_OnConnection, e.Device.Connection.Name, e.Device.Connection.Id);
            Image whiteBoardImage = Resources.ProgressWheelAnimated16x16Light;
            // Unlike the other three notifications, this one is given no timeout.
            StatusNotification newDeviceNotification = new StatusNotification(new object[] { whiteBoardString, whiteBoardImage });
            this.statusNotificationManager.SetStatusNotification(newDeviceNotification, e.Device);

            RaiseEventWithExceptionHandling(this.DevicePredetected, e);
        }

        private void OnDeviceManagerDeviceMalfunction(object sender, DeviceExceptionEventArgs e)
        {
            string whiteBoardString = string.Format(CultureInfo.CurrentCulture, Resources.OnDeviceConnectedError_OnConnection, e.Device.Connection.Name);
            Image whiteBoardImage = Resources.device_nok;
            StatusNotification newDeviceNotification = new StatusNotification(TimeSpan.FromSeconds(5), new object[] { whiteBoardString, whiteBoardImage });
            this.statusNotificationManager.SetStatusNotification(newDeviceNotification, e.Device);

            RaiseEventWithExceptionHandling(this.DeviceMalfunction, e);
        }

        /// <summary>
        /// Each subscriber runs in its own try block over a snapshot of the invocation list, so one
        /// failure is logged and reported and the next subscriber still runs.
        /// </summary>
        private void RaiseEventWithExceptionHandling<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs e) where TEventArgs : EventArgs
        {
            if (handler != null)
            {
                EventHandler<TEventArgs>[] eventHandlerList = (from hnd in handler.GetInvocationList() select (EventHandler<TEventArgs>)hnd).ToArray();
                foreach (EventHandler<TEventArgs> hnd in eventHandlerList)
                {
                    try
                    {
                        hnd(this, e);
                    }
                    catch (Exception exception)
                    {
                        CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error occurred while attempting to raise the event.");
                        if (this.ExceptionService != null)
                        {
                            this.ExceptionService.ReportException(this.GetType().FullName, exception);
                        }
                    }
                }
            }
        }

        private void OnNavigationPanelSelectionChanged(object sender, NavigationPanelSelectionChangedEventArgs e)
        {
            // Null arguments are ignored; a null selected device is still queued and clears the
            // selection.
            if (e == null)
            {
                return;
            }

            // Queued on the thread pool so the selection handler returns at once;
            // PropagateDeviceSelection takes the lock itself.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.PropagateDeviceSelection), e.Selection.SelectedDevice);
        }

        private void OnDeviceManagerDeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    // Each state change starts its own background thread, which does not keep the
                    // process alive. The lock in SetBusyStatus serializes overlapping updates, but
                    // they may run in any order.
                    Thread busyStatusThread = new Thread(this.SetBusyStatus);
                    busyStatusThread.Name = "SetBusyStatus";
                    busyStatusThread.IsBackground = true;
                    busyStatusThread.Start();
                }
            }
            catch (Exception exception)
            {
                CareSuiteTracer<ServiceToolMainframeController>.WriteError(exception, "An error occurred while handling the DeviceStateChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }
    }
}
