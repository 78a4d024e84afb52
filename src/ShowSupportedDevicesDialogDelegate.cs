namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    /// <summary>
    /// Shows the products that the service tool supports; the application supplies it.
    /// </summary>
    public delegate void ShowSupportedDevicesDialogDelegate();
}
