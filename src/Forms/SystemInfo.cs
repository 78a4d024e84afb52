/*
 * Fills a two-column list with one row per child node of the system information file's root,
 * showing each node's name beside its text, or a single placeholder row when the file is missing.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI.Forms
{
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using Nokia.CareSuite.Framework.SystemInformationProvider;

    /// <summary>
    /// Shows the system information that was written to the system information file at start-up.
    /// </summary>
    public class SystemInfo : Form
    {
        public SystemInfo()
        {
            this.Text = "System Information";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(520, 320);
            this.Information = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            this.Information.Columns.Add("Item", 180);
            this.Information.Columns.Add("Value", 320);
            this.Controls.Add(this.Information);
            // The list is added before the button, so the bottom-docked button is laid out first
            // and the filling list takes only the space left; the button's DialogResult closes the
            // form when it is shown with ShowDialog.
            this.Controls.Add(new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom });

            string file = SystemInformationController.Instance().SystemInfoFilePath;
            if (!File.Exists(file))
            {
                this.Information.Items.Add(new ListViewItem(new[] { "System information", "Not collected yet." }));
                return;
            }

            XmlDocument document = new XmlDocument();
            document.Load(file);
            // Only the root's direct children become rows, so nested elements are flattened into
            // one cell: <Os><Name>A</Name><Build>7</Build></Os> gives the row Os, A7.
            foreach (XmlNode item in document.DocumentElement.ChildNodes)
            {
                this.Information.Items.Add(new ListViewItem(new[] { item.Name, item.InnerText }));
            }
        }

        internal ListView Information { get; private set; }
    }
}
