namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    /// <summary>
    ///  Part of Navigation panel
    /// </summary>
    public sealed partial class ServiceToolNavigationControl : Nokia.CareSuite.WinForms.Views.UserControlView
    {
        #region Form Destructor

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceToolNavigationControl));
            this.navigationControl1 = new Nokia.CareSuite.ApplicationUI.Controls.NavigationControl();
            this.refreshButton = new System.Windows.Forms.Button();
            this.reflectionPictureBox1 = new Nokia.CareSuite.WinForms.Controls.ReflectionPictureBox();
            this.ProductSelectionComboBox = new Nokia.CareSuite.WinForms.Controls.GroupableComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.navigationControl1.ContentPanel.SuspendLayout();
            this.navigationControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // navigationControl1
            // 
            resources.ApplyResources(this.navigationControl1, "navigationControl1");
            this.navigationControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(59)))), ((int)(((byte)(60)))), ((int)(((byte)(60)))));
            // 
            // navigationControl1.ContentPanel
            // 
            this.navigationControl1.ContentPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(89)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))));
            this.navigationControl1.ContentPanel.Controls.Add(this.refreshButton);
            this.navigationControl1.ContentPanel.Controls.Add(this.reflectionPictureBox1);
            this.navigationControl1.ContentPanel.Controls.Add(this.ProductSelectionComboBox);
            resources.ApplyResources(this.navigationControl1.ContentPanel, "navigationControl1.ContentPanel");
            this.navigationControl1.ContentPanel.MinimumSize = new System.Drawing.Size(205, 271);
            this.navigationControl1.ContentPanel.Name = "ContentPanel";
            this.navigationControl1.MaximumSize = new System.Drawing.Size(205, 0);
            this.navigationControl1.MinimumSize = new System.Drawing.Size(205, 500);
            this.navigationControl1.Name = "navigationControl1";
            this.navigationControl1.Tools.AutoSize = ((bool)(resources.GetObject("navigationControl1.Tools.AutoSize")));
            this.navigationControl1.Tools.AutoSizeMode = ((System.Windows.Forms.AutoSizeMode)(resources.GetObject("navigationControl1.Tools.AutoSizeMode")));
            this.navigationControl1.Tools.BackColor = System.Drawing.Color.Transparent;
            this.navigationControl1.Tools.BackgroundImageLayout = ((System.Windows.Forms.ImageLayout)(resources.GetObject("navigationControl1.Tools.BackgroundImageLayout")));
            this.navigationControl1.Tools.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("navigationControl1.Tools.Dock")));
            this.navigationControl1.Tools.Location = ((System.Drawing.Point)(resources.GetObject("navigationControl1.Tools.Location")));
            this.navigationControl1.Tools.Margin = ((System.Windows.Forms.Padding)(resources.GetObject("navigationControl1.Tools.Margin")));
            this.navigationControl1.Tools.Name = "tools";
            this.navigationControl1.Tools.SelectedItem = null;
            this.navigationControl1.Tools.Size = ((System.Drawing.Size)(resources.GetObject("navigationControl1.Tools.Size")));
            this.navigationControl1.Tools.TabIndex = ((int)(resources.GetObject("navigationControl1.Tools.TabIndex")));
            this.navigationControl1.ToolsVisibility = Nokia.CareSuite.ApplicationUI.ContentVisibility.Visible;
            // 
            // refreshButton
            // 
            this.refreshButton.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Image = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.refresh_arrows;
            this.refreshButton.Name = "refreshButton";
            this.toolTip1.SetToolTip(this.refreshButton, resources.GetString("refreshButton.ToolTip"));
            this.refreshButton.UseVisualStyleBackColor = false;
            // 
            // reflectionPictureBox1
            // 
            this.reflectionPictureBox1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.reflectionPictureBox1, "reflectionPictureBox1");
            this.reflectionPictureBox1.Image = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.NoDeviceImage;
            this.reflectionPictureBox1.Name = "reflectionPictureBox1";
            // 
            // ProductSelectionComboBox
            // 
            this.ProductSelectionComboBox.DropDownHeight = 192;
            this.ProductSelectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.ProductSelectionComboBox, "ProductSelectionComboBox");
            this.ProductSelectionComboBox.FormattingEnabled = true;
            this.ProductSelectionComboBox.Name = "ProductSelectionComboBox";
            // 
            // ServiceToolNavigationControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.navigationControl1);
            this.Name = "ServiceToolNavigationControl";
            resources.ApplyResources(this, "$this");
            this.navigationControl1.ContentPanel.ResumeLayout(false);
            this.navigationControl1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Nokia.CareSuite.ApplicationUI.Controls.NavigationControl navigationControl1;
        private Nokia.CareSuite.WinForms.Controls.ReflectionPictureBox reflectionPictureBox1;
        private Nokia.CareSuite.WinForms.Controls.GroupableComboBox ProductSelectionComboBox;
        private System.Windows.Forms.Button refreshButton;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip1;
        private NavigationPanelController panelController;
    }
}
