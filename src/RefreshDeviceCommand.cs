namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System.Windows.Forms;
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    ///   Command "View.Refresh" that refreshes the selected device; the mainframe registers its
    ///   handler. Whether the device can be refreshed changes with the device, so the command
    ///   updates its triggers whenever the application is idle.
    /// </summary>
    public class RefreshDeviceCommand : Command
    {
        public RefreshDeviceCommand()
            : base("View.Refresh")
        {
            Application.Idle += (sender, e) => this.UpdateCommand();
        }
    }
}
