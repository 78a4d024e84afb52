/*
 * Reconnects through the mainframe controller and shows a wait cursor while the reconnect runs.
 */
using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
using Nokia.CareSuite.WinForms.Views;
using System.Windows.Forms;
using Nokia.CareSuite.ApplicationUI;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    public sealed class RefreshConnectionCommand : Command
    {
        private readonly ServiceToolMainframeController mainFrameController;

        public RefreshConnectionCommand(ServiceToolMainframeController mainFrameController)
            : base("Application.RefreshConnection")
        {
            // The controller is not checked for null, so a null one only fails later, when
            // RefreshConnection calls it.
            this.mainFrameController = mainFrameController;
        }

        internal void RefreshConnection()
        {
            // Saving the previous cursor lets the finally block put back whatever cursor was
            // showing, rather than the default, even if the reconnect throws.
            Cursor prevCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Runs on the calling thread, so the wait cursor stays visible until the reconnect
            // returns or throws.
            try
            {
                this.mainFrameController.RefreshConnection();
            }
            finally
            {
                Cursor.Current = prevCursor;
            }
        }       
    }
}
