namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;
    using System.Windows.Forms;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    /// A command that hides a view of the service tool frame, or shows it again. Its triggers are
    /// checked while the view is shown; the view starts shown.
    /// </summary>
    public class ShowHideViewInServiceToolFrameCommand : Command
    {
        private readonly Control view;
        private readonly ServiceToolMainframeController mainframeController;
        private bool viewShown = true;

        public ShowHideViewInServiceToolFrameCommand(string commandId, Control view, ServiceToolMainframeController mainframeController)
            : base(commandId)
        {
            this.view = view;
            this.mainframeController = mainframeController;
            AddHandler(new CommandHandler(this.ShowHideView, () => true));
        }

        private void ShowHideView()
        {
            try
            {
                this.viewShown = !this.viewShown;
                // The view may belong to another thread than the trigger's.
                if (this.view.InvokeRequired)
                {
                    this.view.Invoke(new MethodInvoker(() => this.view.Visible = this.viewShown));
                }
                else
                {
                    this.view.Visible = this.viewShown;
                }

                foreach (CommandTrigger trigger in CommandTriggers)
                {
                    trigger.Checked = this.viewShown;
                }
            }
            catch (Exception exception)
            {
                CareSuiteTracer<ShowHideViewInServiceToolFrameCommand>.WriteError(exception, "An error occurred while showing or hiding a view.");
                if (this.mainframeController.ExceptionService != null)
                {
                    this.mainframeController.ExceptionService.ReportException(this.GetType().FullName, exception);
                }
            }
        }
    }
}
