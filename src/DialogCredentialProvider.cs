/*
 * Asks the user for login details through a modal login dialog and loops until the credential
 * manager accepts them. Each pass first refills the user name and password from the cookie stored
 * for the selected server configuration, then shows the dialog and acts on its result. An OK
 * result is checked against the server; a rejected check shows the error message on the dialog and
 * shows it again. Choosing Ignore, Cancel or Abort ends the prompt with an
 * OperationCanceledException. The same cookie refill also runs whenever the user picks another
 * server configuration in the dialog.
 */
using System;
using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
using Nokia.CareSuite.WinForms.Forms;
using Nokia.CareSuite.WinForms.Model;
using Nokia.CareSuite.ServiceToolApplicationUI.Properties;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    internal class DialogCredentialProvider : CredentialProvider
    {
        public DialogCredentialProvider(UserCredentialManager userCredentialManager)
            : base(userCredentialManager)
        {
        }

        public override LoginInfo GetCredentials()
        {
            // The manager is used for the channel list, the cookies and the credential check, so a
            // null one is refused before the dialog is built.
            Require(UserCredentialManager != null, "User credential manager can not be null.");

            LoginInfo logininfo = null;

            CareSuiteLoginDialog carSuiteLoginDialog =
                new CareSuiteLoginDialog(
                    UserCredentialManager.GetAvaliableChannels(),
                    string.Empty,
                    string.Empty,
                    UserCredentialManager.ApplicationName,
                    Resources.applicationicon);

            // Picking another server configuration in the open dialog refills the fields from that
            // server's cookie.
            carSuiteLoginDialog.SelectedServerConfigurationChanged += OnSelectedServerConfigurationChanged;

            bool isLoginSucceded = false;

            while (!isLoginSucceded)
            {
                // This runs before every showing, so after a rejected login the fields are reset
                // to the stored cookie, or emptied when there is none, and the typed values are
                // not kept.
                OnSelectedServerConfigurationChanged(carSuiteLoginDialog, EventArgs.Empty);
                logininfo = carSuiteLoginDialog.ShowDialog();

                switch (carSuiteLoginDialog.DialogResult)
                {
                    case System.Windows.Forms.DialogResult.OK:

                        try
                        {
                            // Only IncorrectCredentialsException is caught here; any other
                            // exception from the check leaves GetCredentials without a result.
                            UserCredentialManager.CheckCredentials(
                                logininfo.UserName, 
                                logininfo.Password, 
                                logininfo.ServerConfiguration, 
                                Resources.WelcomeScreenTitle, 
                                "3.0", 
                                UserCredentialManager.GetProxy());

                            isLoginSucceded = true;
                        }
                        catch (IncorrectCredentialsException exception)
                        {
                            // The message is left on the dialog, so it is visible when the loop
                            // shows the dialog again.
                            carSuiteLoginDialog.ErrorFieldText = exception.Message;
                            carSuiteLoginDialog.ErrorFieldVisible = true;
                        }
                        break;

                        //Exit selcted from login dialog
                    case System.Windows.Forms.DialogResult.Ignore:
                        // Any dialog result not named in this switch falls through it and shows
                        // the dialog again.
                        throw new OperationCanceledException();
                    case System.Windows.Forms.DialogResult.Cancel:
                        throw new OperationCanceledException();
                    case System.Windows.Forms.DialogResult.Abort:
                        throw new OperationCanceledException();
                }
            }

            return logininfo;
        }

        private void OnSelectedServerConfigurationChanged(object sender, EventArgs e)
        {
            CareSuiteLoginDialog loginDialog = sender as CareSuiteLoginDialog;

            if (loginDialog != null)
            {
                if (loginDialog.SelectedServerConfiguration != null)
                {
                    UserCredential credentials = UserCredentialManager.ReadCookie(loginDialog.SelectedServerConfiguration);

                    // With no stored cookie the fields are cleared, so values from the previous
                    // server are not carried over.
                    if (credentials != null)
                    {
                        loginDialog.SetCredentials(credentials.Login, credentials.Password);
                    }
                    else
                    {
                        loginDialog.SetCredentials(string.Empty, string.Empty);
                    }
                }
            }
        }
    }
}
