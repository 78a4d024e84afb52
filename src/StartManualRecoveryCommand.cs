/*
 * Declares the command named "Tools.PhoneRecovery", passing false to the base Command constructor.
 */
using Nokia.CareSuite.WinForms.Views;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    public class StartManualRecoveryCommand : Command
    {
        public StartManualRecoveryCommand() : base("Tools.PhoneRecovery", false)
        {
        }
    }
}
