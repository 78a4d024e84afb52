namespace Nokia.CareSuite.ServiceToolApplicationUI.Forms
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Model;

    /// <summary>
    /// Lists the diagnostic log files of the application, to be sent for troubleshooting, and shows
    /// the one chosen.
    /// </summary>
    public class TroubleShootingDialog : Form
    {
        /// <summary>
        /// Lists the logs in the folder where the diagnostic log is written.
        /// </summary>
        public TroubleShootingDialog(string applicationName)
            : this(applicationName, CareSuiteTraceManager.DiagnosticLogFolder)
        {
        }

        /// <summary>
        /// Lists the logs in the folder and its subfolders; environment variables are expanded.
        /// </summary>
        public TroubleShootingDialog(string applicationName, string customLogFolderPath)
        {
            this.Text = applicationName + " - Troubleshooting";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(640, 420);
            this.LogFolder = EnvironmentVariableExpander.Expand(customLogFolderPath);

            this.LogFiles = new ListBox { Dock = DockStyle.Top, Height = 120 };
            TextBox content = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
            this.LogFiles.SelectedIndexChanged += (sender, e) => content.Text = File.ReadAllText((string)this.LogFiles.SelectedItem);
            this.Controls.Add(content);
            this.Controls.Add(this.LogFiles);
            this.Controls.Add(new Label { Dock = DockStyle.Top, Text = "Diagnostic logs in " + this.LogFolder });
            this.Controls.Add(new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom });

            if (Directory.Exists(this.LogFolder))
            {
                foreach (string file in Directory.GetFiles(this.LogFolder, "*.log", SearchOption.AllDirectories))
                {
                    this.LogFiles.Items.Add(file);
                }
            }
        }

        internal string LogFolder { get; private set; }

        internal ListBox LogFiles { get; private set; }
    }
}
