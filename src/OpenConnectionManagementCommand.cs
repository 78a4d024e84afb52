namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    /// Command that opens the connection management tool.
    /// </summary>
    public sealed class OpenConnectionManagementCommand : Command
    {
        private ServiceToolMainframe mainFrame;

        /// <summary>
        /// Initializes a new instance of the OpenConnectionManagementCommand class.
        /// </summary>
        /// <param name="mainFrame">Mainframe</param>
        public OpenConnectionManagementCommand(ServiceToolMainframe mainFrame)
            : base("File.OpenConnectionManagement")
        {
            this.mainFrame = mainFrame;

            // Add CommandHandler - command's execute and canExecute actions.
            // This class does not contain Execute or CanExecute methods, so delegates to local functions are created.
            AddHandler(new CommandHandler(OpenConnectionManagement, () => { return true; }));
        }

        private void OpenConnectionManagement()
        {
            // The shortcut is looked up in the folder that the AdminApplicationLocation variable
            // expands to, and it is started from there.
            string fuseFileLocation = EnvironmentVariableExpander.Expand("$(AdminApplicationLocation)") + @"\Fuse.lnk";

            // The missing-file report happens only when an exception service exists. Without one,
            // execution falls through and Process.Start fails on the missing file, which is then
            // not reported either.
            if (!File.Exists(fuseFileLocation) && mainFrame.MainframeController.ExceptionService != null)
            {
                mainFrame.MainframeController.ExceptionService.ReportException("OpenConnectionManagement -command", new FileNotFoundException(Resources.OpenConnectionManagementCommand_ShortcutNotFound));
                return;
            }

            Process process = new Process();

            // FUSE is previously installed as a shortcut and there is no reason not to execute the shortcut through default link execution.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = fuseFileLocation;

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                if (mainFrame.MainframeController.ExceptionService != null)
                {
                    mainFrame.MainframeController.ExceptionService.ReportException("OpenConnectionManagement -command", new InvalidOperationException(Resources.OpenConnectionManagementCommand_FuseStartFailed, ex));
                }
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
