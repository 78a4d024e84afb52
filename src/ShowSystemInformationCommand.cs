namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    ///   Command "Help.SystemInformation" that shows the system information; the mainframe registers its handler.
    /// </summary>
    public class ShowSystemInformationCommand : Command
    {
        public ShowSystemInformationCommand()
            : base("Help.SystemInformation")
        {
        }
    }
}
