/*
 * Shows a combo box of product entries supplied by a NavigationPanelController, a picture of the
 * selected device and a refresh button bound to a shared command. Initialize subscribes handlers
 * to the controller's list, busy and device events, and Deinitialize queues their removal on the
 * UI thread. Handlers can be raised on other threads, so they marshal onto the UI thread with
 * Invoke or BeginInvoke. There they rebuild the list (UpdateView), swap the picture
 * (SetProductImage) or work out whether refresh is allowed (IsDeviceDetectionOrActivationOngoing).
 * A selection the user makes is passed to the controller through SetSelection; when UpdateView
 * selects an item itself, the SelectedIndexChanged handler is detached first so that selection is
 * not sent back.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Nokia.CareSuite.ApplicationUI.Controls;
    using Nokia.CareSuite.ApplicationUI.Controls.Properties;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.WinForms.Controls;
    using Nokia.CareSuite.WinForms.Forms;
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    ///  Part of Navigation panel
    /// </summary>
    public sealed partial class ServiceToolNavigationControl : UserControlView
    {
        /// <summary>
        /// An object used for lock.
        /// </summary>
        private readonly object deviceImageLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceToolNavigationControl" /> class.
        /// </summary>
        public ServiceToolNavigationControl()
        {
            // Builds the child controls declared in the designer part; it must run before anything
            // here reads refreshButton, ProductSelectionComboBox or the picture box.
            this.InitializeComponent();
            // The panel's display name is taken from the assembly resources.
            this.Text = Properties.Resources.NavigationPanel_Name;
        }

        /// <summary>
        /// Gets tools control of navigation control.
        /// </summary>
        public Tools Tools
        {
            get
            {
                // Exposes the inner navigation control's Tools so callers never reach into the
                // designer fields.
                return navigationControl1.Tools;
            }
        }

        /// <summary>
        /// Clears previous subscriptions.
        /// </summary>
        internal void Deinitialize()
        {
            // BeginInvoke queues the removal on the UI thread and returns at once, so handlers can
            // still run until the queued delegate executes; it needs a created window handle, and
            // panelController must have been set by Initialize.
            this.BeginInvoke(new MethodInvoker(
                     () =>
                     {
                         // Each removal mirrors an addition in Initialize; an event subscribed
                         // there but not removed here keeps this control referenced by the
                         // controller.
                         this.panelController.ListChanged -= this.OnListChanged;
                         this.panelController.BusyStateChanged -= this.OnBusyStateChanged;
                         this.panelController.DeviceAdded -= this.OnDeviceAdded;
                         this.panelController.DeviceReady -= this.OnDeviceReady;
                         this.panelController.DeviceMalfunction -= this.OnDeviceMalfunction;
                         this.panelController.DeviceIdentifyingFailed -= this.OnDeviceIdentifyingFailed;
                         this.panelController.DeviceInitializationFailed -= this.OnDeviceInitializationFailed;
                         this.panelController.DeviceDetectionPendingUserInteraction -= this.OnDeviceDetectionPendingUserInteraction;
                         this.panelController.DeviceRemoved -= this.OnDeviceRemoved;
                         // Detaching the combo box handler stops later user selections from
                         // reaching the controller.
                         this.ProductSelectionComboBox.SelectedIndexChanged -= this.OnProductSelectionSelectedIndexChanged;
                     }));
        }

        /// <summary>
        /// Subscribes to DeviceIndication-methods
        /// </summary>
        /// <param name="controller">controller of navigation panel</param>
        internal void Initialize(NavigationPanelController controller)
        {
            try
            {
                // The null check runs inside the try, but the first catch lets its exception
                // through unchanged.
                if (controller == null)
                {
                    // ArgumentNullException derives from ArgumentException, so the first catch
                    // rethrows it instead of wrapping it.
                    throw new ArgumentNullException("controller", Properties.Resources.NavigationPanelCannotBeInitialized);
                }

                // Stored before any subscription because every handler reads panelController.
                this.panelController = controller;

                this.panelController.ListChanged += this.OnListChanged;
                this.panelController.BusyStateChanged += this.OnBusyStateChanged;
                this.panelController.DeviceAdded += this.OnDeviceAdded;
                this.panelController.DeviceReady += this.OnDeviceReady;
                this.panelController.DeviceMalfunction += this.OnDeviceMalfunction;
                this.panelController.DeviceIdentifyingFailed += this.OnDeviceIdentifyingFailed;
                this.panelController.DeviceInitializationFailed += this.OnDeviceInitializationFailed;
                this.panelController.DeviceDetectionPendingUserInteraction += this.OnDeviceDetectionPendingUserInteraction;
                this.panelController.DeviceRemoved += this.OnDeviceRemoved;
                // SelectedIndexChanged is the only path by which the user's choice reaches the
                // controller; SetProductSelected detaches and reattaches this same handler.
                this.ProductSelectionComboBox.SelectedIndexChanged += this.OnProductSelectionSelectedIndexChanged;
                // Done last, after all event wiring, so a failure here still arrives wrapped in
                // InitializationException.
                this.InitializeRefreshButton();
            }
            catch (ArgumentException)
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
            catch (Exception e)
            {
                // Every other failure, including one from the command lookup, is wrapped with the
                // original kept as the inner exception.
                throw new InitializationException(Properties.Resources.ErrorInProductSelectionView, e);
            }
        }

        /// <summary>
        /// Adds mulptiple items to combo.
        /// </summary>
        /// <param name="comboItems">A list of CareSuiteComboItems to add.</param>
        /// <param name="separatorItemIndexes">A list containing all indexes of items to which a separator is added.</param>
        private void AddRangeToCombo(List<CareSuiteComboBoxItem> comboItems, List<int> separatorItemIndexes)
        {
            // Items are added before separators because separator indexes refer to positions of
            // items already in the box.
            this.ProductSelectionComboBox.Items.AddRange(comboItems.ToArray());
            foreach (int index in separatorItemIndexes)
            {
                // One AddSeparator call per listed index, in list order.
                this.ProductSelectionComboBox.AddSeparator(index);
            }
        }

        /// <summary>
        /// Enables or disables BusySensitive Controls
        /// </summary>
        private void EnableBusySensitiveControls()
        {
            // Calls from other threads wait synchronously until the UI thread has run this method.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.EnableBusySensitiveControls(); }));
                return;
            }

            // Busy changes can arrive before Initialize; with no controller there is nothing to
            // read, so the controls keep their state.
            if (this.panelController == null)
            {
                return;
            }

            // Busy and enabled are opposites: a busy controller disables the controls below.
            bool enabled = !this.panelController.IsBusy;

            if (!enabled)
            {
                ////Current selected is not yet updated. Should get updated by calling this method
                ////which is called when busy state changes in panel controller.
                ////This check is to sure that correct value is returned by GetSelectedItem()

                var currentlySelectedItem = (CareSuiteComboBoxItem)ProductSelectionComboBox.SelectedItem;
                // While busy, the selection is forced to the item whose device is the controller's
                // CurrentDevice, matched by reference; if none matches, newSelection is null and
                // the combo box ends with no selection.
                var newSelection = this.FindCareSuiteComboBoxItemFor(this.panelController.CurrentDevice);
                if (!ReferenceEquals(currentlySelectedItem, newSelection))
                {
                    // With the handler attached, this assignment raises SelectedIndexChanged and
                    // so calls SetSelection on the controller with the new item.
                    ProductSelectionComboBox.SelectedItem = newSelection;
                }
            }

            // The combo box follows the busy flag directly.
            this.ProductSelectionComboBox.Enabled = enabled;

            // Once not busy, the refresh button follows the refreshability and detection checks.
            if (enabled)
            {
                // Once not busy, refresh depends on every device's state and on the selected
                // connection, which that method works out.
                this.IsDeviceDetectionOrActivationOngoing();
            }
            else
            {
                // Busy disables refresh whatever the selected connection allows.
                this.refreshButton.Enabled = false;
            }
        }

        /// <summary>
        /// Finds a CareSuiteComboBoxItem from the list of items in the ComboBox, corresponding to the given device.
        /// </summary>
        /// <param name="device">The device for which the item should be found for.</param>
        /// <returns>The item corresponding to the give device; null if not found.</returns>
        private CareSuiteComboBoxItem FindCareSuiteComboBoxItemFor(IDevice device)
        {
            // Unlike IsDeviceDetectionOrActivationOngoing, this loop does not check each Tag; it
            // casts every Tag straight to ProductSelectionListItem.
            foreach (CareSuiteComboBoxItem item in ProductSelectionComboBox.Items)
            {
                ProductSelectionListItem productSelectionListItem = (ProductSelectionListItem)item.Tag;
                // Reference equality, so a null device matches the first item whose Device is
                // null.
                if (ReferenceEquals(productSelectionListItem.Device, device))
                {
                    return item;
                }
            }

            // Null when no item holds the device; EnableBusySensitiveControls then clears the
            // selection.
            return null;
        }

        /// <summary>
        /// Subscribes to refresh command, thus handling the refresh.
        /// </summary>
        private void InitializeRefreshButton()
        {
            // The command is looked up by key in the shared repository; when the lookup gives null
            // the button is left without a trigger.
            Command refreshCommand = CommandRepository.Commands["Application.RefreshConnection"];
            if (refreshCommand != null)
            {
                // Registering the button as a trigger links it to the command; this control adds
                // no Click handler of its own.
                refreshCommand.CommandTriggers.Add(new ButtonCommandTrigger(this.refreshButton));
            }
        }

        /// <summary>
        /// Determines whether or not the specified productlist item has all the requirements to be detected.
        /// </summary>
        /// <param name="listItem">The device instance the detection of which to determine.</param>
        /// <returns>True if detection is on-going; false otherwise.</returns>
        private bool IsDetectingDevice(ProductSelectionListItem listItem)
        {
            // All three must hold: no image yet, a device present and its state Empty; a device
            // that already has an image counts as detected even while Empty.
            return listItem.Image == null && listItem.Device != null && listItem.Device.State == DeviceState.Empty;
        }

        /// <summary>
        /// Determines whether is device instance is busy or not.
        /// </summary>
        /// <param name="listItem">The device instance connection detection of which to determine.</param>
        /// <returns>True if device instance connection is being detected; false otherwise.</returns>
        private bool IsDeviceBusy(ProductSelectionListItem listItem)
        {
            // Any one condition makes the device busy; only a device whose state is neither
            // Detecting nor Empty, whose detection status is Success and which is not activating
            // counts as idle. Callers must ensure Device is not null.
            bool deviceBusy = listItem.Device.State == DeviceState.Detecting
                    || listItem.Device.State == DeviceState.Empty
                    || listItem.Device.DetectionStatus != DeviceDetectionStatus.Success
                    || listItem.Device.ActivationStatus == DeviceActivationStatus.IsActivating;

            return deviceBusy;
        }

        /// <summary>
        /// Determines whether device detection or device activation is to be executed.
        /// </summary>
        private void IsDeviceDetectionOrActivationOngoing()
        {
            try
            {
                bool detecting = false;

                // Every item is scanned, not only the selected one, so one busy device anywhere in
                // the list disables refresh.
                foreach (CareSuiteComboBoxItem item in this.ProductSelectionComboBox.Items)
                {
                    // The type test also rejects a null Tag, so items with no tag or a foreign tag
                    // are skipped.
                    if (item.Tag != null && item.Tag is ProductSelectionListItem)
                    {
                        var listItem = item.Tag as ProductSelectionListItem;
                        // Entries with no device are never counted as busy.
                        if (listItem.Device != null)
                        {
                            // Any item whose device is busy makes detection count as ongoing.
                            detecting = detecting || this.IsDeviceBusy(listItem);
                        }
                    }
                }

                // Shares the lock used around image changes in the device handlers; Monitor locks
                // are reentrant, so reaching here while OnDeviceAdded already holds it on the same
                // thread does not block.
                lock (this.deviceImageLock)
                {
                    CareSuiteComboBoxItem selectedItem = this.ProductSelectionComboBox.SelectedItem as CareSuiteComboBoxItem;

                    if (selectedItem != null)
                    {
                        ProductSelectionListItem connectionItem = selectedItem.Tag as ProductSelectionListItem;

                        // Refresh is enabled only if no device is busy and the selected entry has
                        // a connection whose CanBeRefreshed is true; for example a selected entry
                        // with a null Connection disables it.
                        if (detecting || connectionItem == null
                            || connectionItem.Connection == null || !connectionItem.Connection.CanBeRefreshed)
                        {
                            this.refreshButton.Enabled = false;
                        }
                        else
                        {
                            this.refreshButton.Enabled = true;
                        }
                    }
                    else
                    {
                        // With nothing selected there is no connection to refresh.
                        this.refreshButton.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, not passed to the exception service, and the button
                // keeps its previous state.
                CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex, "An error occurred while attempting to enable/disable refresh button.");
            }
        }

        /// <summary>
        /// Changes the Enabled-state of Enabled BusySensitiveControls List
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void OnBusyStateChanged(object sender, EventArgs e)
        {
            try
            {
                // Does the work directly; EnableBusySensitiveControls marshals to the UI thread
                // itself.
                this.EnableBusySensitiveControls();
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex,
                    "Caught an exception while handling busy state changed-event.");

                // The exception service is optional; when it is null only the trace entry remains.
                if (this.panelController.ExceptionService != null)
                {
                    this.panelController.ExceptionService.ReportException(GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Tries to detect if the protocol is ready
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Device event e</param>
        private void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            try
            {
                // Invoke blocks the raising thread until the UI update is done, unlike the
                // BeginInvoke used in OnDeviceReady.
                this.Invoke(new MethodInvoker(
                    () =>
                        {
                            lock (this.deviceImageLock)
                            {
                                // A new device disables refresh at once; UpdateView may turn it
                                // back on if it finds a selected item.
                                this.refreshButton.Enabled = false;
                                // With no selection yet, the detecting animation fills the picture
                                // until an item is chosen.
                                if (this.ProductSelectionComboBox.SelectedIndex < 0)
                                {
                                    SetProductImage(Properties.Resources.DetectingDeviceAnimatedImage);
                                }

                                // UpdateView runs while deviceImageLock is held and takes the
                                // combo box lock inside it.
                                this.UpdateView();
                            }
                        }));
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex,
                    "An error occurred while attempting to set the animated device detection images.");

                if (this.panelController.ExceptionService != null)
                {
                    this.panelController.ExceptionService.ReportException(GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Launches a user interaction dialog as a Device Detection step has requested for user interaction.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Device Connection event args</param>
        private void OnDeviceDetectionPendingUserInteraction(object sender, DeviceDetectionPendingUserInteractionEventArgs e)
        {
            // Checked before marshalling, so the exception is thrown on the raising thread.
            if (e == null)
            {
                throw new ArgumentNullException();
            }

            if (this.InvokeRequired)
            {
                // Synchronous Invoke makes the raising thread wait for the user's answer.
                this.Invoke(new MethodInvoker(
                    () => this.OnDeviceDetectionPendingUserInteraction(sender, e)));
            }
            else
            {
                // Dialog code and choice set arrive as numbers cast to the dialog's enum types, so
                // both sides must use matching values.
                var userInteractionDialog = new UserInteractionDialog(
                    (UserInteractionDialog.DialogCode)e.SenderStep.UserInteractionData.DialogCode,
                    UserInteractionDialog.DialogType.Question,
                    e.SenderStep.UserInteractionData.DialogTitle,
                    e.SenderStep.UserInteractionData.DialogMessage,
                    new List<string>(e.SenderStep.UserInteractionData.Texts),
                    (UserInteractionDialog.ChoiceSet)e.SenderStep.UserInteractionData.ChoiceSet);

                // Owning the dialog by the parent form keeps it in front of that form.
                userInteractionDialog.Owner = ParentForm;

                // ShowDialog blocks until the user picks a choice.
                UserInteractionDialog.ChoiceCode result = userInteractionDialog.ShowDialog();
                // The choice is stored as its integer value before the step is signalled.
                e.SenderStep.UserInteractionData.ChoiceIdResult = (int)result;
                // Signalled last, so the step reads a ChoiceIdResult that is already filled in.
                e.SenderStep.UserInteractionHandled();
            }
        }

        /// <summary>
        /// Handler for DeviceIdentifyingFailed event of the panelController
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Device status event args.</param>
        private void OnDeviceIdentifyingFailed(object sender, DeviceExceptionEventArgs e)
        {
            // All failure events share SetNoDevice; the exception carried in the event args is not
            // used here.
            this.SetNoDevice();
        }

        /// <summary>
        /// Handler for DeviceInitializationFailed event of the panelController
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Device status event args.</param>
        private void OnDeviceInitializationFailed(object sender, DeviceExceptionEventArgs e)
        {
            this.SetNoDevice();
        }

        /// <summary>
        /// Handler for DeviceMalfunction of the panelController
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Device status event args.</param>
        private void OnDeviceMalfunction(object sender, DeviceExceptionEventArgs e)
        {
            this.SetNoDevice();
        }

        /// <summary>
        /// Stops the animated device detection images, when device is ready.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Device event e</param>
        private void OnDeviceReady(object sender, DeviceEventArgs e)
        {
            try
            {
                // Without a handle BeginInvoke would throw, so ready events that come before the
                // control has a window are ignored.
                if (!this.IsHandleCreated)
                {
                    return;
                }

                // BeginInvoke returns at once so the raising thread is not held; e is read later
                // on the UI thread.
                this.BeginInvoke(new MethodInvoker(
                    () =>
                    {
                        // Locks on the combo box object, as UpdateView and SetNoDevice do.
                        lock (this.ProductSelectionComboBox)
                        {
                            this.IsDeviceDetectionOrActivationOngoing();
                        }

                        lock (this.deviceImageLock)
                        {
                            // The no-device picture replaces the animation when nothing is
                            // selected, or when the ready device is the controller's current one
                            // (reference comparison) and has no image of its own.
                            if (this.ProductSelectionComboBox.SelectedIndex < 0 ||
                                ((panelController.CurrentDevice == e.Device) && (e.Device.Information.Image == null)))
                            {
                                SetProductImage(Properties.Resources.NoDeviceImage);
                            }
                        }
                    }));
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex,
                    "An error occurred while attempting to stop the animated device detection images after the device was initialized.");

                if (this.panelController.ExceptionService != null)
                {
                    this.panelController.ExceptionService.ReportException(GetType().FullName, ex);
                }
            }
        }
        
        /// <summary>
        /// Handles the device removal.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Device event arguments.</param>
        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            // Removal takes the same path as failures; the list itself is rebuilt through
            // ListChanged.
            this.SetNoDevice();
        }

        /// <summary>
        /// Updates ProductSelectionComboBox if device list is changed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void OnListChanged(object sender, EventArgs e)
        {
            try
            {
                // Synchronous Invoke; without a window handle it throws, and the exception is
                // traced and reported below.
                this.Invoke(new MethodInvoker(this.UpdateView));
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex,
                    "Caught an exception while handling device list changed-event.");

                if (this.panelController.ExceptionService != null)
                {
                    this.panelController.ExceptionService.ReportException(GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Tries to change Connectivity.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void OnProductSelectionSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // When the selection is cleared, the controller is not told and the refresh button
                // is left as it was.
                if (this.ProductSelectionComboBox.SelectedItem != null)
                {
                    // A Tag of another type gives null, and SetSelection then receives null.
                    ProductSelectionListItem listItem = ((CareSuiteComboBoxItem)this.ProductSelectionComboBox.SelectedItem).Tag as ProductSelectionListItem;
                    // SetSelection can throw OperationCanceledException, which the first catch
                    // below handles.
                    this.panelController.SetSelection(listItem);

                    // Read back after SetSelection so the button reflects the connection the
                    // controller actually holds.
                    IConnection connection = this.panelController.NavigationSelectionItem.SelectedConnection;

                    // Differs from IsDeviceDetectionOrActivationOngoing: it also needs a non-empty
                    // connection name but ignores busy devices.
                    if (connection != null && !String.IsNullOrEmpty(connection.Name) && connection.CanBeRefreshed)
                    {
                        this.refreshButton.Enabled = true;
                    }
                    else
                    {
                        this.refreshButton.Enabled = false;
                    }
                }

                // Focus returns to the combo box on every selection change, including a cleared
                // one.
                this.ProductSelectionComboBox.Focus();
            }
            catch (OperationCanceledException ex)
            {
                  // A cancelled change is shown to the user instead of being sent to the exception
                  // service; the combo box selection is not reverted here.
                  CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex, Properties.Resources.ConnectionChangePreventedOperationCancelledMessage);
                  ErrorDialog messageDialog = new ErrorDialog(Properties.Resources.ConnectionChangePreventedTitle, Properties.Resources.ConnectionChangePreventedOperationCancelledMessage);
                  // Show is modeless, so the handler returns without waiting for the dialog.
                  messageDialog.Show();
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex,
                    "An error occurred while attempting to handle the OnProductSelectionSelectedIndexChanged event.");

                if (this.panelController.ExceptionService != null)
                {
                    this.panelController.ExceptionService.ReportException(GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Executed when device activation status has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Device activation status changed event arguments.</param>
        private void OnSelectedDeviceActivationStatusChanged(object sender, DeviceActivationStatusChangedEventArgs e)
        {
            // Unlike OnDeviceReady, there is no handle check before BeginInvoke.
            this.BeginInvoke(new MethodInvoker(
                () =>
                {
                    lock (this.ProductSelectionComboBox)
                    {
                        this.IsDeviceDetectionOrActivationOngoing();
                    }

                    lock (this.deviceImageLock)
                    {
                        // Only the no-selection case changes the picture; a selected item keeps
                        // its image.
                        if (this.ProductSelectionComboBox.SelectedIndex < 0)
                        {
                            this.SetProductImage(Properties.Resources.NoDeviceImage);
                        }
                    }
                }));
        }

        /// <summary>
        /// Updates device image when detection status has changed
        /// </summary>
        /// <param name="sender">sender oblect</param>
        /// <param name="e">event args</param>
        private void OnSelectedDeviceDetectionStatusChanged(object sender, DeviceDetectionStatusChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                // Synchronous marshalling; the nested call takes the else branch on the UI thread.
                this.Invoke(new MethodInvoker(
                    () => this.OnSelectedDeviceDetectionStatusChanged(sender, e)));
            }
            else
            {
                CareSuiteComboBoxItem selectedComboBoxItem = this.ProductSelectionComboBox.SelectedItem as CareSuiteComboBoxItem;
                if (selectedComboBoxItem == null)
                {
                    return;
                }

                ProductSelectionListItem productSelectionListItem = selectedComboBoxItem.Tag as ProductSelectionListItem;
                // The changed device comes from sender, not from the event args.
                IDevice changedDevice = sender as IDevice;
                // Events from devices other than the selected one are ignored, and the current
                // picture stays while the selected entry has no image yet.
                if (productSelectionListItem == null || productSelectionListItem.Device != changedDevice || productSelectionListItem.Image == null)
                {
                    return;
                }

                this.SetProductImage(productSelectionListItem.Image);
            }
        }

        /// <summary>
        /// Product Selection List Item Device null
        /// </summary>
        /// <param name="suppressSelectedIndexChangedEvent">PSLI</param>
        private void ProductSelectionListItemDeviceNull(bool suppressSelectedIndexChangedEvent)
        {
            // The picture is replaced only when it is empty or not equal to the no-device image.
            if (this.reflectionPictureBox1.Image == null
                || !this.reflectionPictureBox1.Image.Equals(Properties.Resources.NoDeviceImage))
            {
                this.SetProductImage(Properties.Resources.NoDeviceImage);
            }

            if (suppressSelectedIndexChangedEvent)
            {
                // Reattaches the handler SetProductSelected detached, because SetProductSelected
                // returns right after this call and skips its own reattach.
                this.ProductSelectionComboBox.SelectedIndexChanged += this.OnProductSelectionSelectedIndexChanged;
            }
        }

        /// <summary>
        /// Sets no device detected as a result of an error occurring during device creation.
        /// </summary>
        private void SetNoDevice()
        {
            try
            {
                // Calls from other threads are marshalled synchronously through Invoke, so the
                // calling thread waits until the UI has been updated.
                if (this.InvokeRequired)
                {
                    // Synchronous Invoke; the rest of the method then runs in the nested call on
                    // the UI thread.
                    this.Invoke(new MethodInvoker(
                        () => this.SetNoDevice()));
                    return;
                }

                lock (this.ProductSelectionComboBox)
                {
                    // Refresh state is recomputed first, whatever the selection.
                    this.IsDeviceDetectionOrActivationOngoing();

                    // The picture is reset and the controller's selection cleared only when
                    // nothing is selected; a selected item is kept.
                    if (this.ProductSelectionComboBox.SelectedIndex < 0)
                    {
                        this.SetProductImage(Properties.Resources.NoDeviceImage);
                        // Tells the controller that no entry is selected.
                        this.panelController.SetSelection(null);
                    }
                }
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolNavigationControl>.WriteError(ex,
                    "An error occurred while attempting to stop the animated device detection images after an error occured during device creation.");

                if (this.panelController.ExceptionService != null)
                {
                    this.panelController.ExceptionService.ReportException(GetType().FullName, ex);
                }
            }
        }

        /// <summary>
        /// Sets product image
        /// </summary>
        /// <param name="productImage">Image of PSLI</param>
        private void SetProductImage(System.Drawing.Bitmap productImage)
        {
            // A null image falls back to the no-device picture, so the picture box is never left
            // empty here.
            if (productImage != null)
            {
                this.reflectionPictureBox1.Image = productImage;
            }
            else
            {
                this.reflectionPictureBox1.Image = Properties.Resources.NoDeviceImage;
            }
        }

        /// <summary>
        /// Sets product selected
        /// </summary>
        /// <param name="suppressSelectedIndexChangedEvent">Product Selection List Item</param>
        /// <param name="item">software selection item</param>
        private void SetProductSelected(bool suppressSelectedIndexChangedEvent, CareSuiteComboBoxItem item)
        {
            // A null item returns before any handler is detached, so the subscription stays as it
            // was.
            if (item == null)
            {
                return;
            }

            if (suppressSelectedIndexChangedEvent)
            {
                // Detached before SelectedItem is assigned so this programmatic selection does not
                // call SetSelection back on the controller.
                this.ProductSelectionComboBox.SelectedIndexChanged -= this.OnProductSelectionSelectedIndexChanged;
            }

            // A Tag of another type skips straight to reattaching the handler.
            ProductSelectionListItem productSelectionListItem = item.Tag as ProductSelectionListItem;
            if (productSelectionListItem != null)
            {
                this.ProductSelectionComboBox.SelectedItem = item;
                this.ProductSelectionComboBox.Focus();

                // An entry with no device shows the no-device picture and has no device events to
                // subscribe.
                if (productSelectionListItem.Device == null)
                {
                    this.ProductSelectionListItemDeviceNull(suppressSelectedIndexChangedEvent);
                    return;
                }

                // Removing before adding keeps at most one subscription of each handler per device
                // when the same item is selected again; devices selected earlier stay subscribed,
                // which is why the handlers compare against the current selection.
                productSelectionListItem.Device.DetectionStatusChanged -= this.OnSelectedDeviceDetectionStatusChanged;
                productSelectionListItem.Device.ActivationStatusChanged -= this.OnSelectedDeviceActivationStatusChanged;
                productSelectionListItem.Device.DetectionStatusChanged += this.OnSelectedDeviceDetectionStatusChanged;
                productSelectionListItem.Device.ActivationStatusChanged += this.OnSelectedDeviceActivationStatusChanged;

                // An undetected device shows the detecting animation; otherwise the entry's own
                // image, with SetProductImage falling back when it is null.
                if (this.IsDetectingDevice(productSelectionListItem))
                {
                    this.SetProductImage(Properties.Resources.DetectingDeviceAnimatedImage);
                }
                else
                {
                    this.SetProductImage(productSelectionListItem.Image);
                }
            }

            if (suppressSelectedIndexChangedEvent)
            {
                // Restores the handler detached above so later user selections reach the
                // controller again.
                this.ProductSelectionComboBox.SelectedIndexChanged += this.OnProductSelectionSelectedIndexChanged;
            }
        }

        /// <summary>
        /// Updates product combo box
        /// </summary>
        private void UpdateView()
        {
            try
            {
                // Logs the time elapsed so far under the named stopwatch key.
                Framework.Diagnostics.PerformanceProfiler.ExecutionTimeStopWatch.PrintElapsedExecutionTime("DeviceDetectionFromStartToFinish", "Updating production selection combobox.");

                // Same lock object as SetNoDevice and the device handlers use.
                lock (ProductSelectionComboBox)
                {
                    // BeginUpdate stops repainting during the rebuild; the EndUpdate in finally
                    // also runs on the early return below.
                    this.ProductSelectionComboBox.BeginUpdate();
                    // The list is rebuilt from scratch, so the previous selection is gone until
                    // one is set again below.
                    this.ProductSelectionComboBox.Items.Clear();
                    var items = panelController.GetProductSelectionItems();

                    // Holds the returned list's monitor while reading it; this only excludes other
                    // code that locks the same list.
                    lock (items)
                    {
                        if (items.Count == 0)
                        {
                            // An empty list leaves the combo box empty with no selection.
                            return;
                        }

                        List<CareSuiteComboBoxItem> comboItems = new List<CareSuiteComboBoxItem>();
                     
                        List<int> separatorItemIndexes = new List<int>();
                        bool dummyFound = false;
                        CareSuiteComboBoxItem selectedItem = null;

                        for (int i = 0; i < items.Count; i++)
                        {
                            ProductSelectionListItem listItem = items[i];
                            // Text comes from ToString and the list item is stored as the tag,
                            // which the other methods cast back.
                            var comboBoxItem = new CareSuiteComboBoxItem(listItem.ToString(), listItem);
                            // If more than one entry is marked Selected, the last one wins.
                            if (listItem.Selected)
                            {
                                selectedItem = comboBoxItem;
                            }

                            comboItems.Add(comboBoxItem);

                            // Separators are used only in manual mode.
                            if (this.panelController.IsManualModeSupported)
                            {
                                // Example: entries [A, B, C, D with no device, E] give separator
                                // indexes 0, 1 and 2, the last being the item just before D.
                                if (i == 0)
                                {
                                    separatorItemIndexes.Add(0);
                                }
                                else if (i == 1)
                                {
                                    separatorItemIndexes.Add(1);
                                }
                                else if (!dummyFound && (i > 1 && listItem.Device == null))
                                {
                                    separatorItemIndexes.Add(i - 1);
                                    dummyFound = true;
                                }
                            }
                        }

                        AddRangeToCombo(comboItems, separatorItemIndexes);

                        if (selectedItem != null)
                        {
                            // true detaches the handler, so re-selecting the controller's own
                            // choice is not sent back to it.
                            this.SetProductSelected(true, selectedItem);
                            // Refresh state is recomputed only when an entry was marked selected.
                            this.IsDeviceDetectionOrActivationOngoing();
                        }
                        else   // Some device was just disconnected
                        {
                            //// Product detection started; Select the "detecting" item
                            var autoSelectItem = comboItems[1];
                            // With the handler attached, this raises SelectedIndexChanged and
                            // calls SetSelection for that entry; it needs at least two entries
                            // whenever none is marked selected.
                            this.ProductSelectionComboBox.SelectedItem = autoSelectItem;
                        }
                    }
                }
            }
            finally
            {
                // Always paired with the BeginUpdate above, even on the early return or an
                // exception.
                this.ProductSelectionComboBox.EndUpdate();
            }
        }
    }
}
