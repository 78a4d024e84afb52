namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    ///   Command "Help.Troubleshooting" that shows the troubleshooting dialog; the mainframe registers its handler.
    /// </summary>
    public class TroubleshootingCommand : Command
    {
        public TroubleshootingCommand()
            : base("Help.Troubleshooting")
        {
        }
    }
}
