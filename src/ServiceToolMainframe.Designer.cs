namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    public sealed partial class ServiceToolMainframe
    {
        private System.ComponentModel.IContainer components = null;

        private Nokia.CareSuite.WinForms.Controls.CollapsibleSplitContainer splitContainer1;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.MenuStrip CareSuiteMainMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem navigationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem productInformationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem actionReportLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem fullScreenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supportedProductsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem systemInformationToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem aboutApplicationToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private ServiceToolNavigationControl careSuiteNavigationPanel1;
        private Nokia.CareSuite.WinForms.Views.PluginWorkArea mainContentArea;
        private System.Windows.Forms.ToolStripMenuItem phoneRecoveryToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolsMenuToolStripSeparator;
        private Nokia.CareSuite.WinForms.Views.PaneWorkArea paneWorkArea1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusAutomaticSelfTestMode;
        private System.Windows.Forms.ToolStripStatusLabel statusBarSeparator;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem troubleshootingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualPhoneRecoveryGuideToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openConnectionManagementToolStripItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceToolMainframe));
            this.splitContainer1 = new Nokia.CareSuite.WinForms.Controls.CollapsibleSplitContainer();
            this.mainContentArea = new Nokia.CareSuite.WinForms.Views.PluginWorkArea();
            this.paneWorkArea1 = new Nokia.CareSuite.WinForms.Views.PaneWorkArea();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusBarSeparator = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusAutomaticSelfTestMode = new System.Windows.Forms.ToolStripStatusLabel();
            this.CareSuiteMainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openConnectionManagementToolStripItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.navigationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.productInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actionReportLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.fullScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsMenuToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.phoneRecoveryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualPhoneRecoveryGuideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supportedProductsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.systemInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.troubleshootingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutApplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.careSuiteNavigationPanel1 = new ServiceToolNavigationControl();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusBar.SuspendLayout();
            this.CareSuiteMainMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.Color.White;
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.mainContentArea);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.paneWorkArea1);
            this.splitContainer1.PanelToCollapse = Nokia.CareSuite.WinForms.Controls.CollapsibleSplitContainer.CollapsiblePanel.Panel2;
            this.splitContainer1.SplitterBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.splitContainer1.SplitterBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(205)))), ((int)(((byte)(205)))));
            this.splitContainer1.SplitterCollapserImageClicked = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.splitter_collapser_arrow_right_clicked;
            this.splitContainer1.SplitterCollapserImageNormal = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.splitter_collapser_arrow_right_normal;
            this.splitContainer1.SplitterCollapserImageOffset = new System.Drawing.Point(0, 7);
            this.splitContainer1.SplitterCollapserImageRollover = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.splitter_collapser_arrow_right_rollover;
            // 
            // mainContentArea
            // 
            resources.ApplyResources(this.mainContentArea, "mainContentArea");
            this.mainContentArea.BackColor = System.Drawing.Color.Transparent;
            this.mainContentArea.Name = "mainContentArea";
            this.mainContentArea.OwnerWorkArea = this;
            // 
            // paneWorkArea1
            // 
            this.paneWorkArea1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.paneWorkArea1, "paneWorkArea1");
            this.paneWorkArea1.Name = "paneWorkArea1";
            this.paneWorkArea1.OwnerWorkArea = this;
            this.paneWorkArea1.HideMe += new System.EventHandler<System.EventArgs>(this.OnPaneWorkAreaHideMe);
            this.paneWorkArea1.ShowMe += new System.EventHandler<System.EventArgs>(this.OnPaneWorkAreaShowMe);
            // 
            // statusBar
            // 
            resources.ApplyResources(this.statusBar, "statusBar");
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel,
            this.statusBarSeparator,
            this.toolStripStatusAutomaticSelfTestMode});
            this.statusBar.Name = "statusBar";
            this.statusBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            // 
            // statusLabel
            // 
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Spring = true;
            // 
            // statusBarSeparator
            // 
            this.statusBarSeparator.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.statusBarSeparator.Image = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.statusbar_divider;
            this.statusBarSeparator.Margin = new System.Windows.Forms.Padding(0);
            this.statusBarSeparator.Name = "statusBarSeparator";
            resources.ApplyResources(this.statusBarSeparator, "statusBarSeparator");
            // 
            // toolStripStatusAutomaticSelfTestMode
            // 
            this.toolStripStatusAutomaticSelfTestMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusAutomaticSelfTestMode.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripStatusAutomaticSelfTestMode.Name = "toolStripStatusAutomaticSelfTestMode";
            resources.ApplyResources(this.toolStripStatusAutomaticSelfTestMode, "toolStripStatusAutomaticSelfTestMode");
            // 
            // CareSuiteMainMenuStrip
            // 
            this.CareSuiteMainMenuStrip.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(89)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))));
            resources.ApplyResources(this.CareSuiteMainMenuStrip, "CareSuiteMainMenuStrip");
            this.CareSuiteMainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.CareSuiteMainMenuStrip.Name = "CareSuiteMainMenuStrip";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.preferencesToolStripMenuItem,
            this.openConnectionManagementToolStripItem,
            this.toolStripSeparator7,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlText;
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            resources.ApplyResources(this.preferencesToolStripMenuItem, "preferencesToolStripMenuItem");
            // 
            // openConnectionManagementToolStripItem
            // 
            this.openConnectionManagementToolStripItem.Name = "openConnectionManagementToolStripItem";
            resources.ApplyResources(this.openConnectionManagementToolStripItem, "openConnectionManagementToolStripItem");
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.navigationToolStripMenuItem,
            this.productInformationToolStripMenuItem,
            this.actionReportLogToolStripMenuItem,
            this.toolStripSeparator5,
            this.fullScreenToolStripMenuItem,
            this.toolStripSeparator4,
            this.refreshToolStripMenuItem});
            this.viewToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlText;
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            // 
            // navigationToolStripMenuItem
            // 
            this.navigationToolStripMenuItem.Name = "navigationToolStripMenuItem";
            resources.ApplyResources(this.navigationToolStripMenuItem, "navigationToolStripMenuItem");
            // 
            // productInformationToolStripMenuItem
            // 
            this.productInformationToolStripMenuItem.Name = "productInformationToolStripMenuItem";
            resources.ApplyResources(this.productInformationToolStripMenuItem, "productInformationToolStripMenuItem");
            // 
            // actionReportLogToolStripMenuItem
            // 
            this.actionReportLogToolStripMenuItem.Name = "actionReportLogToolStripMenuItem";
            resources.ApplyResources(this.actionReportLogToolStripMenuItem, "actionReportLogToolStripMenuItem");
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // fullScreenToolStripMenuItem
            // 
            this.fullScreenToolStripMenuItem.Name = "fullScreenToolStripMenuItem";
            resources.ApplyResources(this.fullScreenToolStripMenuItem, "fullScreenToolStripMenuItem");
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            resources.ApplyResources(this.refreshToolStripMenuItem, "refreshToolStripMenuItem");
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolsMenuToolStripSeparator,
            this.phoneRecoveryToolStripMenuItem});
            this.toolsToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            resources.ApplyResources(this.toolsToolStripMenuItem, "toolsToolStripMenuItem");
            // 
            // toolsMenuToolStripSeparator
            // 
            this.toolsMenuToolStripSeparator.Name = "toolsMenuToolStripSeparator";
            resources.ApplyResources(this.toolsMenuToolStripSeparator, "toolsMenuToolStripSeparator");
            // 
            // phoneRecoveryToolStripMenuItem
            // 
            this.phoneRecoveryToolStripMenuItem.Name = "phoneRecoveryToolStripMenuItem";
            resources.ApplyResources(this.phoneRecoveryToolStripMenuItem, "phoneRecoveryToolStripMenuItem");
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.manualPhoneRecoveryGuideToolStripMenuItem,
            this.supportedProductsToolStripMenuItem,
            this.systemInformationToolStripMenuItem,
            this.troubleshootingToolStripMenuItem,
            this.toolStripSeparator6,
            this.aboutApplicationToolStripMenuItem});
            this.helpToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlText;
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // manualPhoneRecoveryGuideToolStripMenuItem
            // 
            this.manualPhoneRecoveryGuideToolStripMenuItem.Name = "manualPhoneRecoveryGuideToolStripMenuItem";
            resources.ApplyResources(this.manualPhoneRecoveryGuideToolStripMenuItem, "manualPhoneRecoveryGuideToolStripMenuItem");
            // 
            // supportedProductsToolStripMenuItem
            // 
            this.supportedProductsToolStripMenuItem.Name = "supportedProductsToolStripMenuItem";
            resources.ApplyResources(this.supportedProductsToolStripMenuItem, "supportedProductsToolStripMenuItem");
            // 
            // systemInformationToolStripMenuItem
            // 
            this.systemInformationToolStripMenuItem.Name = "systemInformationToolStripMenuItem";
            resources.ApplyResources(this.systemInformationToolStripMenuItem, "systemInformationToolStripMenuItem");
            // 
            // troubleshootingToolStripMenuItem
            // 
            this.troubleshootingToolStripMenuItem.Name = "troubleshootingToolStripMenuItem";
            resources.ApplyResources(this.troubleshootingToolStripMenuItem, "troubleshootingToolStripMenuItem");
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // aboutApplicationToolStripMenuItem
            // 
            this.aboutApplicationToolStripMenuItem.Name = "aboutApplicationToolStripMenuItem";
            resources.ApplyResources(this.aboutApplicationToolStripMenuItem, "aboutApplicationToolStripMenuItem");
            // 
            // careSuiteNavigationPanel1
            // 
            resources.ApplyResources(this.careSuiteNavigationPanel1, "careSuiteNavigationPanel1");
            this.careSuiteNavigationPanel1.Name = "careSuiteNavigationPanel1";
            // 
            // ServiceToolMainframe
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.careSuiteNavigationPanel1);
            this.Controls.Add(this.CareSuiteMainMenuStrip);
            this.DoubleBuffered = true;
            this.Name = "ServiceToolMainframe";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.CareSuiteMainMenuStrip.ResumeLayout(false);
            this.CareSuiteMainMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
