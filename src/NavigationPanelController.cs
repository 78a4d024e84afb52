/*
 * Keeps the navigation panel's device and connection selection in step with the device manager and
 * with what the user picks from the panel's list. The constructor reads the manual-selection
 * preference. Initialize links the UI control and fetches the services. If the device manager is
 * already running, Initialize replays the devices it already has and subscribes to its events;
 * otherwise it waits for the manager to report Running. Each device-manager handler updates the
 * shared selectionItem, the autoModeSelected flag and the Selected flags of the two fixed list
 * items, then raises this controller's own events. Most of those events are raised inside
 * try/catch so that a failing subscriber is logged rather than breaking the handler. A per-device
 * AutoResetEvent map, guarded by lockObject, holds back user-interaction prompts from devices
 * other than the selected one until that device is selected or removed.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using System.Threading;

    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Diagnostics.PerformanceProfiler;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.Framework.Service;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;
    using Nokia.Connectivity.ConnectionId;

    /// <summary>
    /// Implements the NavigationPanel control's business logic.
    /// </summary>
    public sealed class NavigationPanelController
    {
        /// <summary>
        /// Guards userInteractionSynchronisers and the selection changes that must line up with it.
        /// This is a separate lock from the one the event accessors take on the instance itself.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly ApplicationCore applicationCore;
        /// <summary>
        /// One AutoResetEvent per device seen through OnDeviceAdded. The first entry, added when
        /// the map is empty, starts signalled and later ones start unsignalled. A device's prompt
        /// handler blocks on its event only while another device is selected. The event is set when
        /// the device becomes selected, or when it is removed.
        /// </summary>
        private readonly Dictionary<IDevice, AutoResetEvent> userInteractionSynchronisers = new Dictionary<IDevice, AutoResetEvent>();
        /// <summary>
        /// While true, the first device in the manager's list is picked whenever nothing is
        /// selected. Picking the no-connection item or a bare connection clears it, and picking the
        /// auto item sets it again.
        /// </summary>
        private bool autoModeSelected = true;
        /// <summary>
        /// Defaults to true and may be overwritten from preferences in the constructor. When false,
        /// the fixed items and the connection entries are left out of the list, and a null
        /// selection only refreshes listeners.
        /// </summary>
        private bool manualModeSupported = true;
        private IDeviceManager deviceManager;
        /// <summary>
        /// These two instances are reused by every GetProductSelectionItems call. Their Selected
        /// flags therefore persist between calls, and SetSelection, SelectProperDeviceWhenAreSome
        /// and OnDeviceRemoved toggle them.
        /// </summary>
        private readonly AutoConnectionSelectionProductSelectionListItem autoProductSelectionItem;
        private readonly NoConnectionProductSelectionListItem noConnectionProductSelectionItem;
        private ServiceToolNavigationControl serviceToolNavigationControl;
        /// <summary>
        /// Backing delegates for the events below. The Fire methods copy them into a local before
        /// invoking them.
        /// </summary>
        private EventHandler<EventArgs> busyStateChanged;
        private EventHandler<DeviceEventArgs> deviceActivated;
        private EventHandler<DeviceEventArgs> deviceAdded;
        private EventHandler<DeviceDetectionPendingUserInteractionEventArgs> deviceDetectionPendingUserInteraction;
        private EventHandler<DeviceExceptionEventArgs> deviceIdentifyingFailed;
        private EventHandler<DeviceExceptionEventArgs> deviceInitializationFailed;
        private EventHandler<DeviceExceptionEventArgs> deviceMalfunction;
        private EventHandler<DeviceEventArgs> deviceReady;
        private EventHandler<DeviceEventArgs> deviceRemoved;
        private EventHandler<EventArgs> listChanged;
        private EventHandler<NavigationPanelSelectionChangedEventArgs> navigationPanelSelectionChanged;
        /// <summary>
        /// The single selection object shared by the whole class. CurrentDevice reads from it, and
        /// FireSelectionChangedEvent hands this same instance to listeners.
        /// </summary>
        readonly NavigationPanelSelectionItem selectionItem = new NavigationPanelSelectionItem();

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationPanelController"/> class with the <see cref="ApplicationCore"/> object.
        /// </summary>
        internal NavigationPanelController(ApplicationCore applicationCore)
        {
            // The core is needed before anything else, because the preference read below goes
            // through its ServiceManager.
            if (applicationCore == null)
            {
                throw new ArgumentNullException("applicationCore", Resources.NaviPanelController_CoreNullArgument);
            }

            this.applicationCore = applicationCore;
            // Must run after applicationCore is assigned, and before the fixed items or the list
            // are used, so that manualModeSupported is final.
            ReadManualDeviceSelectionSupportInfoFromPreferences();

            this.noConnectionProductSelectionItem = new NoConnectionProductSelectionListItem(false);
            this.autoProductSelectionItem = new AutoConnectionSelectionProductSelectionListItem(true);
        }

        #region Properties

        /// <summary>
        /// Gets the selected device.
        /// </summary>
        public IDevice CurrentDevice
        {
            get
            {
                // Null when nothing is selected, or when only a connection is selected.
                return this.selectionItem.SelectedDevice;
            }
        }

        /// <summary>
        /// Gets the <see cref="ExceptionService"/> exception service instance.
        /// </summary>
        internal ExceptionService ExceptionService
        {
            // Stays null until Initialize assigns it. Every report site checks for null, so
            // exceptions raised before then are only traced.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the device is busy flag. If BusyState is not properly set here and SetBusyState is not
        /// called only hard release is possible at times without any additional visual or warning messages.
        /// </summary>                
        internal bool IsBusy
        {
            // Written only by SetBusyState in this class, with no locking of its own.
            get;
            set;
        }

        /// <summary>
        /// Gets the manual device selection support by controller flag.
        /// </summary>
        internal bool IsManualModeSupported
        {
            get
            {
                return this.manualModeSupported;
            }
        }

        /// <summary>
        /// Gets the current device selection object
        /// </summary>
        internal NavigationPanelSelectionItem NavigationSelectionItem
        {
            get
            {
                return this.selectionItem;
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// MethodImplOptions.Synchronized on instance accessors locks on the controller itself.
        /// Concurrent subscribe and unsubscribe calls therefore cannot lose a handler. The same
        /// pattern repeats for every event below.
        /// </summary>
        internal event EventHandler<EventArgs> BusyStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.busyStateChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.busyStateChanged -= value; }
        }

        internal event EventHandler<DeviceEventArgs> DeviceActivated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.deviceActivated += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.deviceActivated -= value; }
        }

        internal event EventHandler<DeviceEventArgs> DeviceAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.deviceAdded += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.deviceAdded -= value; }
        }

        internal event EventHandler<DeviceDetectionPendingUserInteractionEventArgs> DeviceDetectionPendingUserInteraction
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.deviceDetectionPendingUserInteraction += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.deviceDetectionPendingUserInteraction -= value;
            }
        }

        internal event EventHandler<DeviceExceptionEventArgs> DeviceIdentifyingFailed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.deviceIdentifyingFailed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.deviceIdentifyingFailed -= value; }
        }

        internal event EventHandler<DeviceExceptionEventArgs> DeviceInitializationFailed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.deviceInitializationFailed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.deviceInitializationFailed -= value; }
        }

        internal event EventHandler<DeviceExceptionEventArgs> DeviceMalfunction
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.deviceMalfunction += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.deviceMalfunction -= value; }
        }

        internal event EventHandler<DeviceEventArgs> DeviceReady
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.deviceReady += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.deviceReady -= value; }
        }

        internal event EventHandler<DeviceEventArgs> DeviceRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.deviceRemoved += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.deviceRemoved -= value; }
        }

        internal event EventHandler<EventArgs> ListChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.listChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.listChanged -= value; }
        }

        internal event EventHandler<NavigationPanelSelectionChangedEventArgs> NavigationPanelSelectionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.navigationPanelSelectionChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.navigationPanelSelectionChanged -= value; }
        }

        #endregion

        /// <summary>
        /// Gets the ProductSelectionListItems collection that is used to populate the list UI-component of the
        /// NPComponent.
        /// </summary>
        /// <returns>A ReadOnlyCollection containing the currently known NoConnection-, AutoConnection-, Device-, and
        /// Connection-object copies related to NPComponent's product selection.
        /// </returns>
        internal ReadOnlyCollection<ProductSelectionListItem> GetProductSelectionItems()
        {
            // The list is built fresh on every call, in this order: the fixed items, then devices,
            // then bare connections.
            List<ProductSelectionListItem> productSelectionItems = new List<ProductSelectionListItem>();

            this.AddDefaultItems(productSelectionItems);

            // Holding the Devices lock across both adds keeps the device set stable while the list
            // is assembled. AddConnectedDevices takes this lock again, which a Monitor allows on
            // the same thread. Like the rest of this method, the lock needs Initialize to have
            // assigned deviceManager.
            lock (this.deviceManager.Devices)
            {
                this.AddConnectedDevices(productSelectionItems);

                this.AddEmptyConnections(productSelectionItems);
            }

            // The caller gets a read-only wrapper over the freshly built list, not a live view of
            // the manager.
            return productSelectionItems.AsReadOnly();
        }

        /// <summary>
        /// Initializes the NPComponent.
        /// </summary>
        internal void Initialize(ServiceToolNavigationControl serviceToolNavigationControl)
        {
            this.serviceToolNavigationControl = serviceToolNavigationControl;
            // The control is initialized before any device work. Handlers it attaches in that call
            // are therefore in place before SetDefaultCurrentDevice raises list and selection
            // events.
            this.serviceToolNavigationControl.Initialize(this);
            this.deviceManager = applicationCore.ServiceManager.GetService<IDeviceManager>();
            // Either service may be missing. The exception service is null-checked wherever it is
            // used.
            this.ExceptionService = applicationCore.ServiceManager.GetService<ExceptionService>();

            // Replaying the existing devices happens before subscribing, under lockObject. The
            // nested lockObject acquisitions in OnDeviceAdded are allowed because the lock is
            // re-entrant on the same thread.
            if (this.deviceManager != null &&
                this.deviceManager.ServiceState == ServiceState.Running)
            {
                lock (this.lockObject)
                {
                    this.SetDefaultCurrentDevice();

                    this.SubscribeToDeviceManagerEvents();
                }
            }
            else if (this.deviceManager != null)
            {
                // The manager exists but is not yet running, so subscription is deferred to
                // OnDeviceManagerServiceStateChanged. With no manager at all, nothing is wired.
                this.SubscribeToDeviceManagerServiceStartingEvent();
            }
        }

        /// <summary>
        /// Sets the busy state such that if the currently selected device is being processed we set the IsBusy flag accordingly.
        /// </summary>
        /// <remarks> This information needs to be passed to TM Event for Software Updates and also ensure that other components like Flash etc
        /// dont create issues by starting the operation when software update is active. This method solely aims to setup some good enough solution
        /// without doing any larger architecture amendment into the core.
        /// </remarks>
        internal void SetBusyState()
        {
            // Busy only when a device is selected and its state is Busy. No selection counts as
            // not busy.
            if (this.CurrentDevice != null && this.CurrentDevice.State == DeviceState.Busy)
            {
                this.IsBusy = true;
            }
            else
            {
                this.IsBusy = false;
            }

            // Listeners are notified on every call, even when IsBusy did not change.
            this.FireBusyStateChangedEvent();
        }

        /// <summary>
        /// Method that NPComponentUI component calls when user has selection changes.
        /// </summary>
        /// <param name="item">new product selection list item</param>
        internal void SetSelection(ProductSelectionListItem item)
        {
            // Branches by item kind: null or the no-connection item, the auto item, a connection
            // with no device, or a device. Every branch except this first one ends by raising
            // list-changed and then selection-changed.
            if (ItemIsNullAndNotSupportedManualMode(item))
            {
                ///This occurs when user has just inserted a device. If there is a manual selection available (even
                ///with a not recognized or a recognizable device) the there is no need to change NPComponent's item
                ///selection but only update list items and broadcast that list has changed.
                this.FireListChangedEvent();
                this.FireSelectionChangedEvent();
                return;
            }
            else if ((item == null && this.manualModeSupported) || item is NoConnectionProductSelectionListItem)
            {
                // A null item in manual mode, with a connection selected and auto mode off, clears
                // only the device through the IDevice overload and unmarks both fixed items. The
                // no-connection item, or a null item otherwise, takes the else branch.
                if (!autoModeSelected && this.selectionItem.SelectedConnection != null && !(item is NoConnectionProductSelectionListItem))
                {
                    this.selectionItem.SetSelection((IDevice)null);
                    this.noConnectionProductSelectionItem.Selected = false;
                    this.autoProductSelectionItem.Selected = false;
                }
                else
                {
                    // Choosing no connection clears through the IConnection overload, marks the
                    // no-connection item and leaves auto mode. Devices added later are then not
                    // picked automatically.
                    this.selectionItem.SetSelection((IConnection)null);
                    this.noConnectionProductSelectionItem.Selected = true;
                    this.autoProductSelectionItem.Selected = false;
                    this.autoModeSelected = false;
                }
            }
            else if (item is AutoConnectionSelectionProductSelectionListItem)
            {
                // Re-enters auto mode and picks a device if there is one.
                this.SelectProperDeviceWhenAreSome();
            }
            else if (item.Device == null)
            {
                //Setting only the connection because selectionItem.SetSelection completely would notify listeners.
                this.selectionItem.SetSelection(item.Connection);
                this.noConnectionProductSelectionItem.Selected = false;
                this.autoProductSelectionItem.Selected = false;
                // Leaving auto mode here keeps OnDeviceAdded from overriding the pick.
                // AddConnectedDevices will still select a device that later appears on this
                // connection.
                this.autoModeSelected = false;
            }
            else
            {
                // A real device was picked. That path also releases any prompt held for it.
                this.DeviceNotNullSelectionSet(item);
            }

            // Listeners always get list-changed before selection-changed.
            this.FireListChangedEvent();
            this.FireSelectionChangedEvent();
        }

        /// <summary>
        /// Adds one item per device, marking the current device as selected. A device counts as
        /// current either because it is already selected, or because its connection is the selected
        /// connection.
        /// </summary>
        private void AddConnectedDevices(List<ProductSelectionListItem> productSelectionItems)
        {
            lock (this.deviceManager.Devices)
            {
                foreach (IDevice device in this.deviceManager.Devices)
                {
                    if (device != null)
                    {
                        // Leaves out devices that could not be identified unless they are
                        // Inactive. For example, a Busy device with UnableToIdentify is skipped,
                        // while an Inactive device with the same status is listed.
                        if (device.State == DeviceState.Inactive || device.DetectionStatus != DeviceDetectionStatus.UnableToIdentify)
                        {
                            if (device.Equals(this.CurrentDevice))
                            {
                                productSelectionItems.Add(new ProductSelectionListItem(device, true));
                            }
                            else if (device.Connection.Equals(this.selectionItem.SelectedConnection))
                            {
                                // Building the list can itself change the selection. A device on
                                // the selected connection becomes the selected device, and
                                // selection-changed is raised while the Devices lock is still
                                // held.
                                productSelectionItems.Add(new ProductSelectionListItem(device, true));
                                this.selectionItem.SetSelection(device);
                                this.FireSelectionChangedEvent();
                            }
                            else
                            {
                                productSelectionItems.Add(new ProductSelectionListItem(device, false));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The no-connection and auto items come first, and only in manual mode.
        /// </summary>
        private void AddDefaultItems(List<ProductSelectionListItem> productSelectionItems)
        {
            if (this.manualModeSupported)
            {
                productSelectionItems.Add(this.noConnectionProductSelectionItem);
                productSelectionItems.Add(this.autoProductSelectionItem);
            }
        }

        /// <summary>
        /// Bare connections are offered only in manual mode, under the Connections lock.
        /// </summary>
        private void AddEmptyConnections(List<ProductSelectionListItem> productSelectionItems)
        {
            if (this.manualModeSupported)
            {
                lock (this.deviceManager.Connections)
                {
                    foreach (IConnection connection in this.deviceManager.EmptyConnections)
                    {
                        // Because && binds tighter than ||, this reads as "(non-null and not
                        // hidden) or is the selected connection". The selected connection is
                        // therefore listed even when it is hidden.
                        if (connection != null && connection.DisplayHint != DisplayHint.Hidden || connection.Equals(this.selectionItem.SelectedConnection))
                        {
                            if (connection.Equals(this.selectionItem.SelectedConnection))
                            {
                                // The selected connection is added, marked, only if no earlier
                                // item already carries it.
                                if (!productSelectionItems.Exists(productSelectionListItem => connection.Equals(productSelectionListItem.Connection)))
                                {
                                    productSelectionItems.Add(new ProductSelectionListItem(connection, true));
                                }
                            }
                            else
                            {
                                productSelectionItems.Add(new ProductSelectionListItem(connection, false));
                            }
                        }
                    }

                    // Also lists connections that have a device attached and whose type designator
                    // matches this text, ignoring case. Their DisplayHint is not checked.
                    foreach (IConnection connection in this.deviceManager.GetConnections(candidate => candidate.IsDeviceConnected && string.Equals(candidate.TypeDesignator, "product in flash mode", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (connection.Equals(this.selectionItem.SelectedConnection))
                        {
                            // As above, the selected connection is not added twice. Other matches
                            // are added without a duplicate check.
                            if (!productSelectionItems.Exists(productSelectionListItem => connection.Equals(productSelectionListItem.Connection)))
                            {
                                productSelectionItems.Add(new ProductSelectionListItem(connection, true));
                            }
                        }
                        else
                        {
                            productSelectionItems.Add(new ProductSelectionListItem(connection, false));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removal handling for manual mode. When no devices are left, or the removed one was
        /// selected, the device side is cleared and both events are raised. Otherwise only the list
        /// is refreshed.
        /// </summary>
        private void AutoModeSelectedOffOnDeviceRemoved(DeviceEventArgs e)
        {
            if (this.deviceManager.Devices.Count == 0 || e.Device.Equals(this.CurrentDevice))
            {
                //a connection but no device is selected
                this.selectionItem.SetSelection((IDevice)null);
                this.FireListChangedEvent();
                this.FireSelectionChangedEvent();
            }
            else
            {
                this.FireListChangedEvent();
            }
        }

        private bool CurrentDeviceRemovedOnDeviceRemoved(DeviceEventArgs e)
        {
            // True only when the removed device was selected and the manager still reports
            // devices, so that there is something to fall back to.
            return this.deviceManager.Devices.Count > 0 && e.Device.Equals(this.CurrentDevice);
        }

        /// <summary>
        /// Handles a device pick and unmarks both fixed items. It does not change autoModeSelected.
        /// </summary>
        private void DeviceNotNullSelectionSet(ProductSelectionListItem item)
        {
            this.noConnectionProductSelectionItem.Selected = false;
            this.autoProductSelectionItem.Selected = false;

            //Synchronizes selection change with DeviceDetectionPendingUserInteraction -event handling.
            lock (this.lockObject)
            {
                if (this.CurrentDevice != null && this.userInteractionSynchronisers.ContainsKey(this.CurrentDevice))
                {
                    // Resetting the previously selected device's event makes its next prompt wait
                    // again once another device takes over.
                    this.userInteractionSynchronisers[this.CurrentDevice].Reset();
                }

                this.selectionItem.SetSelection(item.Device);

                if (this.CurrentDevice != null && this.userInteractionSynchronisers.ContainsKey(this.CurrentDevice))
                {
                    // Setting the new device's event releases one prompt waiting for it; the
                    // AutoResetEvent then returns to unsignalled. Doing both steps under
                    // lockObject keeps OnDeviceDetectionPendingUserInteraction from seeing the
                    // selection and the events half-updated.
                    this.userInteractionSynchronisers[this.CurrentDevice].Set();
                }
            }
        }

        /// <summary>
        /// Shared pattern for the Fire methods. If one handler in a multicast delegate throws, the
        /// remaining handlers are not called. The exception is traced, and reported when the
        /// service is available.
        /// </summary>
        private void FireBusyStateChangedEvent()
        {
            try
            {
                // Copying to a local avoids a race with an unsubscribe landing between the null
                // check and the call.
                EventHandler<EventArgs> eventHandler = this.busyStateChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the BusyStateChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Raises DeviceActivated, skipping null args.
        /// </summary>
        private void FireDeviceActivated(DeviceEventArgs e)
        {
            try
            {
                EventHandler<DeviceEventArgs> eventHandler = this.deviceActivated;
                if (eventHandler != null && e != null)
                {
                    eventHandler(this, e);
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the DeviceActivated event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Forwards DeviceAdded, skipping null args.
        /// </summary>
        private void FireDeviceAddedEvent(DeviceEventArgs e)
        {
            try
            {
                EventHandler<DeviceEventArgs> eventHandler = this.deviceAdded;
                if (eventHandler != null && e != null)
                {
                    eventHandler(this, e);
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the DeviceAdded event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// This one has no try/catch, so a handler's exception passes through
        /// OnDeviceDetectionPendingUserInteraction to whoever raised the device manager's event.
        /// </summary>
        private void FireDeviceDetectionPendingUserInteraction(DeviceDetectionPendingUserInteractionEventArgs e)
        {
            EventHandler<DeviceDetectionPendingUserInteractionEventArgs> eventHandler = this.deviceDetectionPendingUserInteraction;
            if (eventHandler != null && e != null)
            {
                eventHandler(this, e);
            }
        }

        /// <summary>
        /// Forwards DeviceMalfunction with the same guard as the other Fire methods.
        /// </summary>
        private void FireDeviceMalfunctionEvent(DeviceExceptionEventArgs e)
        {
            try
            {
                EventHandler<DeviceExceptionEventArgs> eventHandler = this.deviceMalfunction;
                if (eventHandler != null && e != null)
                {
                    eventHandler(this, e);
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the DeviceMalfunction event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Forwards DeviceReady, skipping null args.
        /// </summary>
        private void FireDeviceReady(DeviceEventArgs e)
        {
            try
            {
                EventHandler<DeviceEventArgs> eventHandler = this.deviceReady;
                if (eventHandler != null && e != null)
                {
                    eventHandler(this, e);
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the DeviceReady event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Forwards DeviceRemoved, skipping null args.
        /// </summary>
        private void FireDeviceRemovedEvent(DeviceEventArgs e)
        {
            try
            {
                EventHandler<DeviceEventArgs> eventHandler = this.deviceRemoved;
                if (eventHandler != null && e != null)
                {
                    eventHandler(this, e);
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the DeviceRemoved event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Has no arguments. Listeners are expected to call GetProductSelectionItems again.
        /// </summary>
        private void FireListChangedEvent()
        {
            try
            {
                EventHandler<EventArgs> eventHandler = this.listChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the DeviceListChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Each call wraps the same shared selectionItem in new args.
        /// </summary>
        private void FireSelectionChangedEvent()
        {
            try
            {
                EventHandler<NavigationPanelSelectionChangedEventArgs> eventHandler = this.navigationPanelSelectionChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, new NavigationPanelSelectionChangedEventArgs(this.selectionItem));
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise the DeviceSelectionChanged event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        private bool ItemIsNullAndNotSupportedManualMode(ProductSelectionListItem item)
        {
            // The case SetSelection treats as a list refresh only.
            return item == null && !this.manualModeSupported;
        }

        /// <summary>
        /// Only connections with the AllWays hint, in manual mode, trigger a refresh. Errors here
        /// are only traced, not reported.
        /// </summary>
        private void OnConnectionAdded(object sender, ConnectionEventArgs e)
        {
            try
            {
                if (e.Connection.DisplayHint == DisplayHint.AllWays && this.manualModeSupported)
                {
                    this.FireListChangedEvent();
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occured while handling the ConnectionAdded event.");
            }
        }

        /// <summary>
        /// Any connection modification refreshes the list, whatever the mode.
        /// </summary>
        private void OnConnectionModified(object sender, ConnectionEventArgs e)
        {
            try
            {
                this.FireListChangedEvent();
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred in while handling the ConnectionModified event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Mirrors OnConnectionAdded, for removed connections.
        /// </summary>
        private void OnConnectionRemoved(object sender, ConnectionEventArgs e)
        {
            try
            {
                if (e.Connection.DisplayHint == DisplayHint.AllWays && this.manualModeSupported)
                {
                    this.FireListChangedEvent();
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occured while handling the ConnectionRemoved event.");
            }
        }

        /// <summary>
        /// Also called directly by SetDefaultCurrentDevice for devices that already existed.
        /// </summary>
        private void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            try
            {
                ExecutionTimeStopWatch.PrintElapsedExecutionTime("DeviceDetectionFromStartToFinish", "ServiceToolNavigationControl received a new device.");

                //Synchronizes Device selection change for user interaction pending detections
                lock (this.lockObject)
                {
                    // When the map is empty, this device starts signalled, so its prompt never
                    // waits. Dictionary.Add throws on a device already in the map. That lands in
                    // the catch below and skips auto-selection and DeviceAdded.
                    if (this.userInteractionSynchronisers.Count == 0)
                    {
                        this.userInteractionSynchronisers.Add(e.Device, new AutoResetEvent(true));
                    }
                    else
                    {
                        this.userInteractionSynchronisers.Add(e.Device, new AutoResetEvent(false));
                    }
                }

                //Select a device if none are selected.
                if (this.CurrentDevice == null && this.autoModeSelected)
                {
                    // Selects the manager's first device, not necessarily the one just added, and
                    // only when nothing is selected in auto mode.
                    this.selectionItem.SetSelection(this.deviceManager.Devices[0]);
                    this.FireSelectionChangedEvent();
                }

                // Forwarded after any auto-selection, so subscribers see the updated
                // CurrentDevice.
                this.FireDeviceAddedEvent(e);
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while handling the DeviceAdded event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Runs on the thread that raised the manager's event, and may block it until the device is
        /// selected or removed.
        /// </summary>
        private void OnDeviceDetectionPendingUserInteraction(object sender, DeviceDetectionPendingUserInteractionEventArgs e)
        {
            ExecutionTimeStopWatch.PrintElapsedExecutionTime("DeviceDetectionFromStartToFinish", "Device detection is pending user interaction. Pausing timer.");

            if (sender == null || e == null)
            {
                throw new ArgumentNullException();
            }

            //If some other device is selected wait until that device is unselected.
            IDevicePipeline pipeline = sender as IDevicePipeline;
            AutoResetEvent userInteractionSynchroniser = null;
            lock (this.lockObject)
            {
                // The wait applies only while a different device is selected and this device has a
                // synchroniser. The event is read under lockObject, but the wait happens outside
                // it, so selection and removal code can take the lock and set the event.
                if (this.CurrentDevice != null && this.CurrentDevice != pipeline.Device && this.userInteractionSynchronisers.ContainsKey(pipeline.Device))
                {
                    userInteractionSynchroniser = this.userInteractionSynchronisers[pipeline.Device];
                }
            }

            if (userInteractionSynchroniser != null)
            {
                // Waits with no timeout. For example, if device B prompts while A is selected,
                // this blocks until B is picked in DeviceNotNullSelectionSet or B is removed in
                // OnDeviceRemoved.
                userInteractionSynchroniser.WaitOne();
                if (pipeline.Device.State == DeviceState.Removed)
                {
                    // The phone was unplugged while its question waited: no question is raised,
                    // and the step is let go so that its detection ends.
                    e.SenderStep.UserInteractionHandled();
                    return;
                }
            }

            // Reached with no wait needed, or after release for a device that is still present.
            this.FireDeviceDetectionPendingUserInteraction(e);

            ExecutionTimeStopWatch.PrintElapsedExecutionTime("DeviceDetectionFromStartToFinish", "Device detection user interaction handled. Resuming timer.");
        }

        /// <summary>
        /// Refreshes the list first, then auto-selects the first device if nothing is selected.
        /// </summary>
        private void OnDeviceIdentified(object sender, DeviceEventArgs e)
        {
            try
            {
                this.FireListChangedEvent();

                //Select a device if none are selected.
                if (this.CurrentDevice == null && this.autoModeSelected)
                {
                    this.selectionItem.SetSelection(this.deviceManager.Devices[0]);
                    this.FireSelectionChangedEvent();
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while handling the DeviceIdentified-event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Refreshes the list, then calls each subscriber separately so that one throwing does not
        /// stop the rest. Failures go to DeviceErrorReporter instead of the exception service.
        /// </summary>
        private void OnDeviceIdentifyingFailed(object sender, DeviceExceptionEventArgs e)
        {
            this.FireListChangedEvent();

            if (this.deviceIdentifyingFailed != null && e != null)
            {
                foreach (Delegate del in this.deviceIdentifyingFailed.GetInvocationList())
                {
                    EventHandler<DeviceExceptionEventArgs> devIdentifyingFailed = (EventHandler<DeviceExceptionEventArgs>)del;
                    try
                    {
                        if (devIdentifyingFailed != null)
                        {
                            devIdentifyingFailed(this, e);
                        }
                    }
                    catch (Exception ex)
                    {
                        CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise DeviceIdentifyingFailed event.");
                        DeviceErrorReporter.Instance().ReportException(this, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Same per-subscriber invocation as OnDeviceIdentifyingFailed, but without a list refresh.
        /// </summary>
        private void OnDeviceInitializationFailed(object sender, DeviceExceptionEventArgs e)
        {
            if (this.deviceInitializationFailed != null && e != null)
            {
                foreach (Delegate del in this.deviceInitializationFailed.GetInvocationList())
                {
                    EventHandler<DeviceExceptionEventArgs> devInitFailed = (EventHandler<DeviceExceptionEventArgs>)del;
                    try
                    {
                        if (devInitFailed != null)
                        {
                            devInitFailed(this, e);
                        }
                    }
                    catch (Exception ex)
                    {
                        CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to raise DeviceInitializationFailed event.");
                        DeviceErrorReporter.Instance().ReportException(this, ex);
                    }
                }
            }
        }

        /// <summary>
        /// The list is refreshed before the malfunction is forwarded.
        /// </summary>
        private void OnDeviceMalfunction(object sender, DeviceExceptionEventArgs e)
        {
            try
            {
                this.FireListChangedEvent();
                this.FireDeviceMalfunctionEvent(e);
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while handling the DeviceMalfunction-event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Reacts once, the first time the device manager reports Running. It subscribes to the
        /// device events, then removes itself so that later state changes are ignored.
        /// </summary>
        private void OnDeviceManagerServiceStateChanged(object sender, ServiceStateChangedEventArgs e)
        {
            if (e.Service is IDeviceManager && e.ServiceState == ServiceState.Running)
            {
                this.SubscribeToDeviceManagerEvents();
                this.deviceManager.ServiceStateChanged -= this.OnDeviceManagerServiceStateChanged;
            }
        }

        /// <summary>
        /// Same refresh-then-auto-select sequence as OnDeviceIdentified, for predetection.
        /// </summary>
        private void OnDevicePredetected(object sender, DeviceEventArgs e)
        {
            try
            {
                ExecutionTimeStopWatch.PrintElapsedExecutionTime("DeviceDetectionFromStartToFinish", "NavigationPanelController device predetected event.");

                this.FireListChangedEvent();

                //Select a device if none are selected.
                if (this.CurrentDevice == null && this.autoModeSelected)
                {
                    this.selectionItem.SetSelection(this.deviceManager.Devices[0]);
                    this.FireSelectionChangedEvent();
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while handling the DevicePredetected-event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Both events receive the same args.
        /// </summary>
        private void OnDeviceReady(object sender, DeviceEventArgs e)
        {
            try
            {
                ExecutionTimeStopWatch.PrintElapsedExecutionTime("DeviceDetectionFromStartToFinish", "NavigationPanelController received a DeviceReady event.");
                this.FireDeviceReady(e);
                // A ready device can be used, so features waiting for it are told.
                this.FireDeviceActivated(e);
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while handling the DeviceReady-event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// First drops the removed device's synchroniser. The selection is then updated according
        /// to the mode, and finally DeviceRemoved is forwarded once on every path that does not
        /// throw.
        /// </summary>
        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            try
            {
                lock (this.lockObject)
                {
                    // The synchroniser is set before it is dropped with the device, so a handler
                    // waiting on it goes on without a question. A later device with no entry never
                    // waits in the pending-interaction handler.
                    AutoResetEvent userInteractionSynchroniser;
                    // Setting before removal releases a prompt handler already blocked on this
                    // event.
                    if (this.userInteractionSynchronisers.TryGetValue(e.Device, out userInteractionSynchroniser))
                    {
                        userInteractionSynchroniser.Set();
                    }

                    this.userInteractionSynchronisers.Remove(e.Device);
                }

                if (this.autoModeSelected)
                {
                    if (this.CurrentDeviceRemovedOnDeviceRemoved(e))
                    {
                        lock (this.lockObject)
                        {
                            // In auto mode the selected device was removed and others remain, so
                            // the manager's first device is chosen.
                            this.selectionItem.SetSelection(this.deviceManager.Devices[0]);

                            // As in DeviceNotNullSelectionSet, a prompt held for the newly selected
                            // device is released.
                            if (this.userInteractionSynchronisers.ContainsKey(this.CurrentDevice))
                            {
                                // Releases a prompt held for the newly selected device, matching
                                // DeviceNotNullSelectionSet.
                                this.userInteractionSynchronisers[this.CurrentDevice].Set();
                            }
                        }
                    }
                    else
                    {
                        // A non-selected device was removed and devices remain, so the selection
                        // is unchanged and only the list and the removal are announced.
                        if (this.deviceManager.Devices.Count > 0)
                        {
                            this.FireListChangedEvent();
                            this.FireDeviceRemovedEvent(e);
                            // The early return skips the selection-changed event and the second
                            // DeviceRemoved below.
                            return;
                        }
                        else
                        {
                            // No devices remain, so the connection is cleared and the auto item is
                            // shown as selected.
                            this.selectionItem.SetSelection((IConnection)null);
                            this.autoProductSelectionItem.Selected = true;
                            this.noConnectionProductSelectionItem.Selected = false;
                        }
                    }

                    this.FireListChangedEvent();
                    this.FireSelectionChangedEvent();
                }
                else
                {
                    // Manual mode keeps the user's connection and clears only the device when
                    // necessary.
                    this.AutoModeSelectedOffOnDeviceRemoved(e);
                }

                this.FireDeviceRemovedEvent(e);
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while handling the OnDeviceRemoved-event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// A selection made through the manager is routed through SetSelection as a device item, so
        /// it gets the same synchroniser handling and events as a user pick.
        /// </summary>
        private void OnDeviceSelected(object sender, DeviceEventArgs e)
        {
            try
            {
                this.SetSelection(new ProductSelectionListItem(e.Device, true));
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while handling the OnDeviceSelected-event.");
                if (this.ExceptionService != null)
                {
                    this.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        private void ReadManualDeviceSelectionSupportInfoFromPreferences()
        {
            try
            {
                // A missing preferences service or preference leaves manualModeSupported at its
                // default of true.
                ApplicationPreferencesManager preferencesManager = this.applicationCore.ServiceManager.GetService<ApplicationPreferencesManager>();

                if (preferencesManager == null)
                {
                    return;
                }

                // The preference path string is the lookup key. Errors are only traced, because
                // ExceptionService is not available yet during construction.
                Preference<bool> manualModeSupport = preferencesManager.GetPreference<bool>("NavigationPanelPreferences/IsManualConnectionSelectionEnabled");
                if (manualModeSupport != null)
                {
                    this.manualModeSupported = manualModeSupport.Value;
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<NavigationPanelController>.WriteError(ex, "An error occurred while attempting to ReadManualDeviceSelectionSupportInfoFromPreferences.");
            }
        }

        /// <summary>
        /// Enters auto mode. With no selection and some devices, the first device is picked. With
        /// no devices, the connection is cleared and the auto item is marked. A device that is
        /// already selected is kept.
        /// </summary>
        private void SelectProperDeviceWhenAreSome()
        {
            this.autoModeSelected = true;
            if (this.selectionItem.SelectedDevice == null && this.deviceManager.Devices.Count > 0)
            {
                this.selectionItem.SetSelection(this.deviceManager.Devices[0]);
            }
            else if (this.deviceManager.Devices.Count == 0)
            {
                this.selectionItem.SetSelection((IConnection)null);
                this.noConnectionProductSelectionItem.Selected = false;
                this.autoProductSelectionItem.Selected = true;
            }
        }

        /// <summary>
        /// Replays each existing device through OnDeviceAdded, so each gets a synchroniser (the
        /// first one signalled) and DeviceAdded is raised. The list is then refreshed.
        /// </summary>
        private void SetDefaultCurrentDevice()
        {
            foreach (IDevice device in this.deviceManager.Devices)
            {
                this.OnDeviceAdded(this, new DeviceEventArgs(device));
            }

            this.FireListChangedEvent();

            // In auto mode the first device is set again and selection-changed is raised. Because
            // OnDeviceAdded may already have done this, listeners can see two selection events at
            // start-up.
            if (this.autoModeSelected && this.deviceManager.Devices.Count > 0)
            {
                this.selectionItem.SetSelection(this.deviceManager.Devices[0]);
                this.FireSelectionChangedEvent();
            }
        }

        /// <summary>
        /// Attaches all thirteen handlers. Each start path calls this once; a second call would
        /// attach every handler twice.
        /// </summary>
        private void SubscribeToDeviceManagerEvents()
        {
            this.deviceManager.DeviceAdded += this.OnDeviceAdded;
            this.deviceManager.DevicePredetected += this.OnDevicePredetected;
            this.deviceManager.DeviceIdentified += this.OnDeviceIdentified;
            this.deviceManager.DeviceReady += this.OnDeviceReady;
            this.deviceManager.DeviceRemoved += this.OnDeviceRemoved;
            this.deviceManager.DeviceMalfunction += this.OnDeviceMalfunction;
            this.deviceManager.ConnectionModified += this.OnConnectionModified;
            this.deviceManager.ConnectionAdded += this.OnConnectionAdded;
            this.deviceManager.ConnectionRemoved += this.OnConnectionRemoved;
            this.deviceManager.DeviceSelected += this.OnDeviceSelected;
            this.deviceManager.DeviceIdentifyingFailed += this.OnDeviceIdentifyingFailed;
            this.deviceManager.DeviceInitializationFailed += this.OnDeviceInitializationFailed;
            this.deviceManager.DeviceDetectionPendingUserInteraction += this.OnDeviceDetectionPendingUserInteraction;
        }

        /// <summary>
        /// Used only when the manager exists but is not running yet. The handler detaches itself
        /// once the manager is running.
        /// </summary>
        private void SubscribeToDeviceManagerServiceStartingEvent()
        {
            this.deviceManager.ServiceStateChanged += this.OnDeviceManagerServiceStateChanged;
        }
    }
}
