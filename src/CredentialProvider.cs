using System;
using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
using Nokia.CareSuite.WinForms.Model;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    /// <summary>
    /// Supplies the credentials for Service mode without a dialog: the current credential, or the
    /// one remembered for the first user group.
    /// </summary>
    internal class CredentialProvider
    {
        public CredentialProvider(UserCredentialManager userCredentialManager)
        {
            this.UserCredentialManager = userCredentialManager;
        }

        protected UserCredentialManager UserCredentialManager { get; private set; }

        /// <summary>
        /// Returns the saved login, or null when none is saved.
        /// </summary>
        public virtual LoginInfo GetCredentials()
        {
            Require(UserCredentialManager != null, "User credential manager can not be null.");

            UserCredential credential = UserCredentialManager.CurrentUserCredential;
            if (credential == null)
            {
                var channels = UserCredentialManager.GetAvaliableChannels();
                credential = channels.Count > 0 ? UserCredentialManager.ReadCookie(channels[0]) : null;
            }

            return credential == null ? null : new LoginInfo(credential.Login, credential.Password, credential.ServerConfiguration, null);
        }

        /// <exception cref="InvalidOperationException">Thrown when the condition does not hold.</exception>
        protected static void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }
    }

    /// <summary>
    /// Supplies no credentials; modes other than Service need none.
    /// </summary>
    internal class NullCredentialProvider : CredentialProvider
    {
        public NullCredentialProvider()
            : base(null)
        {
        }

        public override LoginInfo GetCredentials()
        {
            return null;
        }
    }
}
