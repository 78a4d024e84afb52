namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using Nokia.CareSuite.Connectivity;
    /// <summary>
    /// This class is used to store the selected devices and connection info for navigation panel.
    /// </summary>
    internal sealed class NavigationPanelSelectionItem
    {
        private IDevice selectedDevice;
        private IConnection selectedConnection;

        /// <summary>
        /// The current selected device.
        /// </summary>
        internal IDevice SelectedDevice
        {
            get { return selectedDevice; }
        }

        /// <summary>
        /// The current selected connection.
        /// </summary>
        internal IConnection SelectedConnection
        {
            get { return selectedConnection; }
        }

        /// <summary>
        /// Change the current selection to the given device.
        /// </summary>
        /// <param name="device">The selected  device.</param>
        internal void SetSelection(IDevice device)
        {
            selectedDevice = device;
            // A null device clears the device but leaves the previously selected connection in
            // place.
            if (device != null)
            {
                // Keeps the connection in step with the chosen device, which may itself be null.
                selectedConnection = device.Connection;
            }
        }

        /// <summary>
        /// Change the current selection to the given connection.
        /// </summary>
        /// <param name="connection">The selected  connection.</param>
        internal void SetSelection(IConnection connection)
        {
            // A connection selection always clears the device, so a device and a connection from
            // different sources are never held together.
            selectedDevice = null;
            selectedConnection = connection;
        }
    }
}
