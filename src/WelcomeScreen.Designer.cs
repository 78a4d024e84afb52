namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    public partial class WelcomeScreen
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TableLayoutPanel rootTable;
        private System.Windows.Forms.Panel scrollPanel;
        private System.Windows.Forms.TableLayoutPanel scrollTableLayoutPanel;
        private System.Windows.Forms.Label lblApplicationName;
        private System.Windows.Forms.Label lblConnectDevice;
        private System.Windows.Forms.Label lblSelectPcSuite;
        private Nokia.CareSuite.WinForms.Controls.CareSuitePictureBox picDevice;
        private Nokia.CareSuite.WinForms.Controls.CareSuitePictureBox picUsb;
        private System.Windows.Forms.LinkLabel openFuseLinkLabel;
        private System.Windows.Forms.Label lblRefreshNotification;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeScreen));
            this.rootTable = new System.Windows.Forms.TableLayoutPanel();
            this.scrollPanel = new System.Windows.Forms.Panel();
            this.scrollTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.lblApplicationName = new System.Windows.Forms.Label();
            this.lblConnectDevice = new System.Windows.Forms.Label();
            this.lblSelectPcSuite = new System.Windows.Forms.Label();
            this.picDevice = new Nokia.CareSuite.WinForms.Controls.CareSuitePictureBox();
            this.picUsb = new Nokia.CareSuite.WinForms.Controls.CareSuitePictureBox();
            this.openFuseLinkLabel = new System.Windows.Forms.LinkLabel();
            this.lblRefreshNotification = new System.Windows.Forms.Label();
            this.rootTable.SuspendLayout();
            this.scrollPanel.SuspendLayout();
            this.scrollTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.picDevice).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.picUsb).BeginInit();
            this.SuspendLayout();

            // rootTable
            this.rootTable.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.rootTable, "rootTable");
            this.rootTable.Controls.Add(this.scrollPanel, 0, 1);
            this.rootTable.Name = "rootTable";

            // scrollPanel
            resources.ApplyResources(this.scrollPanel, "scrollPanel");
            this.scrollPanel.BackColor = System.Drawing.Color.Transparent;
            this.scrollPanel.Controls.Add(this.scrollTableLayoutPanel);
            this.scrollPanel.Name = "scrollPanel";

            // scrollTableLayoutPanel
            resources.ApplyResources(this.scrollTableLayoutPanel, "scrollTableLayoutPanel");
            this.scrollTableLayoutPanel.BackColor = System.Drawing.Color.Transparent;
            this.scrollTableLayoutPanel.Controls.Add(this.lblApplicationName, 0, 0);
            this.scrollTableLayoutPanel.Controls.Add(this.lblConnectDevice, 1, 1);
            this.scrollTableLayoutPanel.Controls.Add(this.lblSelectPcSuite, 1, 2);
            this.scrollTableLayoutPanel.Controls.Add(this.picDevice, 0, 1);
            this.scrollTableLayoutPanel.Controls.Add(this.picUsb, 1, 3);
            this.scrollTableLayoutPanel.Controls.Add(this.openFuseLinkLabel, 1, 5);
            this.scrollTableLayoutPanel.Controls.Add(this.lblRefreshNotification, 1, 4);
            this.scrollTableLayoutPanel.Name = "scrollTableLayoutPanel";

            // lblApplicationName
            resources.ApplyResources(this.lblApplicationName, "lblApplicationName");
            this.lblApplicationName.BackColor = System.Drawing.Color.Transparent;
            this.scrollTableLayoutPanel.SetColumnSpan(this.lblApplicationName, 2);
            this.lblApplicationName.Name = "lblApplicationName";

            // lblConnectDevice
            resources.ApplyResources(this.lblConnectDevice, "lblConnectDevice");
            this.lblConnectDevice.BackColor = System.Drawing.Color.Transparent;
            this.lblConnectDevice.Name = "lblConnectDevice";

            // lblSelectPcSuite
            resources.ApplyResources(this.lblSelectPcSuite, "lblSelectPcSuite");
            this.lblSelectPcSuite.BackColor = System.Drawing.Color.Transparent;
            this.lblSelectPcSuite.Name = "lblSelectPcSuite";

            // picDevice
            this.picDevice.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.picDevice, "picDevice");
            this.picDevice.Image = Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.WelcomeScreenDevice;
            this.picDevice.Name = "picDevice";
            this.scrollTableLayoutPanel.SetRowSpan(this.picDevice, 3);
            this.picDevice.TabStop = false;

            // picUsb
            this.picUsb.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.picUsb, "picUsb");
            this.picUsb.Image = Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.WelcomeScreenUsbCable;
            this.picUsb.Name = "picUsb";
            this.picUsb.TabStop = false;

            // openFuseLinkLabel
            resources.ApplyResources(this.openFuseLinkLabel, "openFuseLinkLabel");
            this.openFuseLinkLabel.Name = "openFuseLinkLabel";
            this.openFuseLinkLabel.TabStop = true;

            // lblRefreshNotification
            resources.ApplyResources(this.lblRefreshNotification, "lblRefreshNotification");
            this.lblRefreshNotification.Name = "lblRefreshNotification";

            // WelcomeScreen
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.rootTable);
            this.DoubleBuffered = true;
            this.Name = "WelcomeScreen";
            this.rootTable.ResumeLayout(false);
            this.rootTable.PerformLayout();
            this.scrollPanel.ResumeLayout(false);
            this.scrollPanel.PerformLayout();
            this.scrollTableLayoutPanel.ResumeLayout(false);
            this.scrollTableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.picDevice).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.picUsb).EndInit();
            this.ResumeLayout(false);
        }
    }
}
