// Stand-in for the CareSuite WinForms dialog library (Nokia.CareSuite.WinForms.Forms and
// Nokia.CareSuite.WinForms.Model): plain forms for the splash, about, warning, error, exception,
// user interaction and login dialogs, and the login dialog's result.
namespace Nokia.CareSuite.WinForms.Model
{
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;

    /// <summary>
    /// What the user entered in the login dialog.
    /// </summary>
    public class LoginInfo
    {
        public LoginInfo(string userName, string password, ServerConfiguration serverConfiguration, ProxySettings proxy)
        {
            this.UserName = userName;
            this.Password = password;
            this.ServerConfiguration = serverConfiguration;
            this.Proxy = proxy;
        }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public ServerConfiguration ServerConfiguration { get; private set; }

        public ProxySettings Proxy { get; private set; }
    }
}

namespace Nokia.CareSuite.WinForms.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Net;
    using System.Reflection;
    using System.Windows.Forms;
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;
    using Nokia.CareSuite.WinForms.Model;
    using Nokia.Enterprise;

    /// <summary>
    /// A plain dialog: a message, an optional detail box and a row of buttons.
    /// </summary>
    public class MessageDialogBase : Form
    {
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };

        protected MessageDialogBase(string title, string message)
        {
            this.Text = title;
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(420, 160);
            this.MessageLabel = new Label { Dock = DockStyle.Fill, Padding = new Padding(12), Text = message };
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.buttons);
        }

        public Label MessageLabel { get; private set; }

        protected Button AddButton(string text, DialogResult result)
        {
            Button button = new Button { Text = text, DialogResult = result, AutoSize = true };
            this.buttons.Controls.Add(button);
            if (this.AcceptButton == null)
            {
                this.AcceptButton = button;
            }

            return button;
        }

        protected void AddDetails(string details)
        {
            TextBox box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Bottom, Height = 120, Text = details };
            this.Controls.Add(box);
            this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + box.Height);
        }
    }

    public class WarningDialog : MessageDialogBase
    {
        public enum WarningDialogButtons
        {
            Ok,
            Yes
        }

        public WarningDialog(string title, string message)
            : this(title, message, WarningDialogButtons.Ok)
        {
        }

        /// <param name="buttons">Yes gives a Yes/No question; Ok a single OK button.</param>
        public WarningDialog(string title, string message, WarningDialogButtons buttons)
            : base(title, message)
        {
            if (buttons == WarningDialogButtons.Yes)
            {
                this.AddButton("No", DialogResult.No);
                this.AddButton("Yes", DialogResult.Yes);
            }
            else
            {
                this.AddButton("OK", DialogResult.OK);
            }
        }
    }

    public class ErrorDialog : MessageDialogBase
    {
        public ErrorDialog(string title, string message)
            : base(title, message)
        {
            this.AddButton("OK", DialogResult.OK);
        }
    }

    public class ExceptionDialog : MessageDialogBase
    {
        public ExceptionDialog(string title, string message, Exception exception)
            : base(title, message)
        {
            this.Exception = exception;
            this.AddButton("OK", DialogResult.OK);
            if (exception != null)
            {
                this.AddDetails(exception.ToString());
            }
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Shows the application's name and version.
    /// </summary>
    public class AboutDialog : MessageDialogBase
    {
        public AboutDialog()
            : base("About " + Application.ProductName, Application.ProductName + Environment.NewLine + "Version " + Application.ProductVersion)
        {
            this.AddButton("OK", DialogResult.OK);
        }
    }

    /// <summary>
    /// The start-up splash; it shows the progress texts of the start.
    /// </summary>
    public class SplashForm : Form
    {
        private readonly Label progress = new Label { Dock = DockStyle.Bottom, Height = 28, TextAlign = ContentAlignment.MiddleLeft };

        public SplashForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 180);
            this.BackColor = Color.FromArgb(89, 90, 90);
            this.ForeColor = Color.White;
            this.Controls.Add(new Label { Dock = DockStyle.Fill, Text = Application.ProductName, Font = new Font(this.Font.FontFamily, 16), TextAlign = ContentAlignment.MiddleCenter });
            this.Controls.Add(this.progress);
        }

        /// <summary>
        /// Shows the text at once; a call from another thread is posted to the splash.
        /// </summary>
        public void ShowProgress(string message)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<string>(this.ShowProgress), message);
                return;
            }

            this.progress.Text = message;
            this.progress.Refresh();
        }
    }

    /// <summary>
    /// A question or error with a set of answers; ShowDialog returns the answer chosen.
    /// </summary>
    public class UserInteractionDialog : MessageDialogBase
    {
        private ChoiceCode choice;

        public enum DialogCode
        {
            Exception,
            Information,
            Question
        }

        public enum DialogType
        {
            Error,
            Warning,
            Information,
            Question
        }

        public enum ChoiceSet
        {
            None,
            OkCancel,
            YesNo,
            OtherInstanceAbort,
            OtherInstanceRecover
        }

        public enum ChoiceCode
        {
            OK,
            Cancel,
            Yes,
            No,
            Abort,
            Retry,
            Recover
        }

        public UserInteractionDialog(DialogCode dialogCode, DialogType dialogType, string title, string message, List<string> texts, ChoiceSet choiceSet)
            : base(title, message)
        {
            if (texts != null && texts.Count > 0)
            {
                this.AddDetails(string.Join(Environment.NewLine, texts.ToArray()));
            }

            foreach (ChoiceCode code in Choices(choiceSet))
            {
                ChoiceCode answer = code;
                this.AddButton(code.ToString(), DialogResult.OK).Click += (sender, e) => this.choice = answer;
            }
        }

        public new ChoiceCode ShowDialog()
        {
            this.choice = ChoiceCode.Cancel;
            base.ShowDialog();
            return this.choice;
        }

        private static ChoiceCode[] Choices(ChoiceSet choiceSet)
        {
            switch (choiceSet)
            {
                case ChoiceSet.OkCancel:
                    return new[] { ChoiceCode.OK, ChoiceCode.Cancel };
                case ChoiceSet.YesNo:
                    return new[] { ChoiceCode.Yes, ChoiceCode.No };
                case ChoiceSet.OtherInstanceAbort:
                    return new[] { ChoiceCode.Retry, ChoiceCode.Abort };
                case ChoiceSet.OtherInstanceRecover:
                    return new[] { ChoiceCode.Retry, ChoiceCode.Recover, ChoiceCode.Abort };
                default:
                    return new[] { ChoiceCode.OK };
            }
        }
    }

    /// <summary>
    /// Asks for the user group, user name and password (and, when given, the proxy).
    /// OK logs in, Ignore works offline, Cancel exits.
    /// </summary>
    public class CareSuiteLoginDialog : Form
    {
        private readonly ComboBox channels = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly TextBox userName = new TextBox { Width = 220 };
        private readonly TextBox password = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly TextBox proxyAddress = new TextBox { Width = 220 };
        private readonly CheckBox remember = new CheckBox { Text = "Remember me", AutoSize = true };
        private readonly Label error = new Label { ForeColor = Color.Red, AutoSize = true, MaximumSize = new Size(330, 0), Visible = false };
        private readonly bool proxyShown;

        public CareSuiteLoginDialog(IList<ServerConfiguration> channels, string userName, string password, string applicationName, Icon icon)
            : this(channels, userName, password, applicationName, icon, null)
        {
        }

        public CareSuiteLoginDialog(IList<ServerConfiguration> channels, string userName, string password, string applicationName, Icon icon, ProxySettings proxy)
        {
            this.Text = applicationName + " - Login";
            this.Icon = icon;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.userName.Text = userName;
            this.password.Text = password;
            this.proxyShown = proxy != null;
            this.proxyAddress.Text = proxy == null ? string.Empty : proxy.Address;

            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            this.AddRow(layout, "User group", this.channels);
            this.AddRow(layout, "User name", this.userName);
            this.AddRow(layout, "Password", this.password);
            if (this.proxyShown)
            {
                this.AddRow(layout, "Proxy", this.proxyAddress);
            }

            this.AddRow(layout, string.Empty, this.remember);
            this.AddRow(layout, string.Empty, this.error);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(new Button { Text = "Work offline", DialogResult = DialogResult.Ignore, AutoSize = true });
            Button login = new Button { Text = "Log in", DialogResult = DialogResult.OK };
            buttons.Controls.Add(login);
            layout.Controls.Add(buttons);
            layout.SetColumnSpan(buttons, 2);
            this.Controls.Add(layout);
            this.AcceptButton = login;

            if (channels != null)
            {
                foreach (ServerConfiguration channel in channels)
                {
                    this.channels.Items.Add(channel);
                }
            }

            if (this.channels.Items.Count > 0)
            {
                this.channels.SelectedIndex = 0;
            }

            this.channels.SelectedIndexChanged += (sender, e) =>
            {
                if (this.SelectedServerConfigurationChanged != null)
                {
                    this.SelectedServerConfigurationChanged(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler SelectedServerConfigurationChanged;

        public ServerConfiguration SelectedServerConfiguration
        {
            get { return this.channels.SelectedItem as ServerConfiguration; }
        }

        public bool RememberCredentiials
        {
            get { return this.remember.Checked; }
        }

        public string ErrorFieldText
        {
            get { return this.error.Text; }
            set { this.error.Text = value; }
        }

        public bool ErrorFieldVisible
        {
            get { return this.error.Visible; }
            set { this.error.Visible = value; }
        }

        /// <summary>
        /// Index 0 is a title and index 1 a description that a user can act on.
        /// </summary>
        public static string[] TranslateLoginException(Exception ex)
        {
            if (ex is IncorrectCredentialsException)
            {
                return new[] { "Login failed", ex.Message };
            }

            if (ex is MaintenanceBreakException)
            {
                return new[] { "Service break", "The service is in a maintenance break. Please try again later." };
            }

            if (ex is WebException)
            {
                return new[] { "Network error", "The login service cannot be reached: " + ex.Message };
            }

            return new[] { "Login error", ex.Message };
        }

        public void SetCredentials(string login, string password)
        {
            this.userName.Text = login;
            this.password.Text = password;
        }

        public new LoginInfo ShowDialog()
        {
            return this.ShowDialog(null);
        }

        /// <summary>
        /// Shows the dialog, again after an earlier answer, and returns what the user entered.
        /// </summary>
        public new LoginInfo ShowDialog(IWin32Window owner)
        {
            this.DialogResult = DialogResult.None;
            base.ShowDialog(owner);
            ProxySettings proxy = this.proxyShown ? new ProxySettings(this.proxyAddress.Text) : null;
            return new LoginInfo(this.userName.Text, this.password.Text, this.SelectedServerConfiguration, proxy);
        }

        private void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(control);
        }
    }
}
