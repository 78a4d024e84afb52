// Stand-in for the CareSuite standard plug-ins (Nokia.CareSuite.PlugIns.ActionReportLog,
// .ProductInformation and .DeviceDetection): the action report log pane, the product information
// pane with its controller, and the detection screen with its controller.
namespace Nokia.CareSuite.PlugIns
{
    using System;
    using System.Windows.Forms;
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    /// A view that shows text about the selected device and updates it from any thread.
    /// </summary>
    public class DeviceTextView : UserControlView
    {
        protected DeviceTextView(string title)
        {
            this.Display = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
            this.Controls.Add(this.Display);
            this.Controls.Add(new Label { Text = title, Dock = DockStyle.Top, Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold) });
        }

        public TextBox Display { get; private set; }

        protected void OnUiThread(Action action)
        {
            if (this.InvokeRequired && this.IsHandleCreated)
            {
                this.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}

namespace Nokia.CareSuite.PlugIns.ActionReportLog
{
    using System;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework;

    /// <summary>
    /// The log of what happens to the selected device.
    /// </summary>
    public class ActionReportLogUI : DeviceTextView, IDeviceConsumer
    {
        private IDevice device;

        public ActionReportLogUI(ApplicationCore core)
            : base("Action Report Log")
        {
        }

        public void SetDevice(IDevice selected)
        {
            if (selected == this.device)
            {
                return;
            }

            if (this.device != null)
            {
                this.device.DetectionStatusChanged -= this.OnDetectionStatusChanged;
                this.device.ActivationStatusChanged -= this.OnActivationStatusChanged;
            }

            this.device = selected;
            if (selected != null)
            {
                selected.DetectionStatusChanged += this.OnDetectionStatusChanged;
                selected.ActivationStatusChanged += this.OnActivationStatusChanged;
            }

            this.Log(selected == null ? "No device selected." : "Selected " + selected.Information.TypeDesignator + " on " + selected.Connection.Name + ".");
        }

        private void OnDetectionStatusChanged(object sender, DeviceDetectionStatusChangedEventArgs e)
        {
            this.Log("Detection: " + e.NewState + ".");
        }

        private void OnActivationStatusChanged(object sender, DeviceActivationStatusChangedEventArgs e)
        {
            this.Log("Activation: " + e.NewStatus + ".");
        }

        private void Log(string text)
        {
            this.OnUiThread(() => this.Display.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + text + Environment.NewLine));
        }
    }
}

namespace Nokia.CareSuite.PlugIns.ProductInformation
{
    using System;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework;

    /// <summary>
    /// Shows the selected device's product information, updated as the device is identified.
    /// </summary>
    public class ProductInformationUI : DeviceTextView, IDeviceConsumer
    {
        private IDevice device;

        public ProductInformationUI()
            : base("Product Information")
        {
        }

        public void SetDevice(IDevice selected)
        {
            if (this.device != null)
            {
                this.device.DetectionStatusChanged -= this.OnDetectionStatusChanged;
            }

            this.device = selected;
            if (selected != null)
            {
                selected.DetectionStatusChanged += this.OnDetectionStatusChanged;
            }

            this.ShowDevice(selected);
        }

        private void OnDetectionStatusChanged(object sender, DeviceDetectionStatusChangedEventArgs e)
        {
            this.ShowDevice((IDevice)sender);
        }

        private void ShowDevice(IDevice device)
        {
            string text = device == null
                ? "No device selected."
                : string.Format("Product: {0}{4}Model: {1}{4}Name: {2}{4}Connection: {3}", device.Information.TypeDesignator, device.Information.ModelName, device.Information.NickName, device.Connection.Name, Environment.NewLine);
            this.OnUiThread(() => this.Display.Text = text);
        }
    }

    /// <summary>
    /// Keeps the selected device for product information and refreshes it on request.
    /// </summary>
    public class ProductInformationController : IDeviceConsumer
    {
        private IDevice device;

        public ProductInformationController(ApplicationCore core)
        {
            this.ProductInformationUI = new ProductInformationUI();
        }

        public ProductInformationUI ProductInformationUI { get; private set; }

        public void SetDevice(IDevice selected)
        {
            this.device = selected;
            this.ProductInformationUI.SetDevice(selected);
        }

        public void RefreshDevice()
        {
            if (this.CanRefreshDevice())
            {
                this.device.Refresh();
            }
        }

        /// <summary>
        /// A selected device can be refreshed unless it is busy or still being detected.
        /// </summary>
        public bool CanRefreshDevice()
        {
            IDevice selected = this.device;
            return selected != null
                && selected.State != DeviceState.Busy
                && selected.State != DeviceState.ConnectionBusy
                && selected.State != DeviceState.Detecting
                && selected.State != DeviceState.Empty;
        }
    }
}

namespace Nokia.CareSuite.PlugIns.DeviceDetection
{
    using System;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.Framework;

    /// <summary>
    /// Follows the detection of the selected device.
    /// </summary>
    public class DetectionScreenController : IDeviceConsumer
    {
        public DetectionScreenController(ApplicationCore core)
        {
        }

        public event EventHandler DeviceChanged;

        public IDevice Device { get; private set; }

        public void SetDevice(IDevice device)
        {
            if (this.Device != null)
            {
                this.Device.DetectionStatusChanged -= this.OnDetectionStatusChanged;
            }

            this.Device = device;
            if (device != null)
            {
                device.DetectionStatusChanged += this.OnDetectionStatusChanged;
            }

            this.OnDetectionStatusChanged(this, EventArgs.Empty);
        }

        private void OnDetectionStatusChanged(object sender, EventArgs e)
        {
            EventHandler handler = this.DeviceChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Shows which device is being detected and how far detection is; the device it is given
    /// goes to its controller.
    /// </summary>
    public class DetectionScreen : DeviceTextView, IDeviceConsumer
    {
        private readonly DetectionScreenController controller;

        public DetectionScreen(DetectionScreenController controller)
            : base("Device Detection")
        {
            this.controller = controller;
            controller.DeviceChanged += (sender, e) => this.ShowDevice();
        }

        public void SetDevice(IDevice device)
        {
            this.controller.SetDevice(device);
        }

        private void ShowDevice()
        {
            IDevice device = this.controller.Device;
            string text;
            if (device == null)
            {
                text = "No device selected.";
            }
            else if (device.DetectionStatus == DeviceDetectionStatus.Success)
            {
                text = string.Format("The device {0} on {1} is ready.", device.Information.TypeDesignator, device.Connection.Name);
            }
            else
            {
                text = string.Format("Detecting the device on {0}: {1}", device.Connection.Name, device.DetectionStatus);
            }

            this.OnUiThread(() => this.Display.Text = text);
        }
    }
}
