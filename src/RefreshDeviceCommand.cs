namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    ///   Command "View.Refresh" that refreshes the selected device; the mainframe registers its handler.
    /// </summary>
    public class RefreshDeviceCommand : Command
    {
        public RefreshDeviceCommand()
            : base("View.Refresh")
        {
        }
    }
}
