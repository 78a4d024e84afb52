namespace Nokia.CareSuite.SamplePlugIns
{
    using System.Windows.Forms;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;
    using Nokia.CareSuite.WinForms.Views;
    using Nokia.RD.PlugIn.Attributes;

    /// <summary>
    /// A feature that needs no device, with a preferences page.
    /// </summary>
    [PlugIn(Name = "Notes", MenuText = "Notes")]
    [Feature("Notes")]
    [CareSuitePreferences("Notes", "NotesPreferences")]
    public class NotesView : UserControlView
    {
        public NotesView()
        {
            this.Controls.Add(new TextBox { Multiline = true, Dock = DockStyle.Fill });
        }
    }

    /// <summary>
    /// Keeps the device the flashing feature works on.
    /// </summary>
    [PlugIn(Name = "FlashingController")]
    public class FlashingController : IDeviceConsumer
    {
        public IDevice Device { get; private set; }

        public void SetDevice(IDevice device)
        {
            this.Device = device;
        }
    }

    /// <summary>
    /// A feature that works on the selected device through its controller.
    /// </summary>
    [PlugIn(Name = "Flashing", MenuText = "Flashing")]
    [Feature("Flashing")]
    public class FlashingView : UserControlView, IDeviceConsumer
    {
        private readonly Label device = new Label { Dock = DockStyle.Top };

        public FlashingView(FlashingController controller)
        {
            this.Controller = controller;
            this.Controls.Add(this.device);
        }

        public FlashingController Controller { get; private set; }

        public void SetDevice(IDevice selected)
        {
            this.Controller.SetDevice(selected);
            this.device.Text = selected == null ? "No device" : "Flashing " + selected.Information.TypeDesignator;
        }
    }
}
