namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    ///   Command "Help.ManualPhoneRecoveryGuide" that opens the manual phone recovery guide; the mainframe registers its handler.
    /// </summary>
    public class ShowMPhoneRecoveryGuideCommand : Command
    {
        public ShowMPhoneRecoveryGuideCommand()
            : base("Help.ManualPhoneRecoveryGuide")
        {
        }
    }
}
