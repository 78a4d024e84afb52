namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    partial class NcsNetworkNotificationControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.picBoxNetConection = new System.Windows.Forms.PictureBox();
            this.labelNetworkStatus = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.offlineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxNetConection)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // picBoxNetConection
            // 
            this.picBoxNetConection.Image = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.offline;
            this.picBoxNetConection.InitialImage = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.offline;
            this.picBoxNetConection.Location = new System.Drawing.Point(0, 2);
            this.picBoxNetConection.Margin = new System.Windows.Forms.Padding(0);
            this.picBoxNetConection.Name = "picBoxNetConection";
            this.picBoxNetConection.Size = new System.Drawing.Size(16, 16);
            this.picBoxNetConection.TabIndex = 0;
            this.picBoxNetConection.TabStop = false;
            this.picBoxNetConection.Click += new System.EventHandler(this.onClickPassThrough);
            // 
            // labelNetworkStatus
            // 
            this.labelNetworkStatus.AutoSize = true;
            this.labelNetworkStatus.Enabled = false;
            this.labelNetworkStatus.Location = new System.Drawing.Point(19, 2);
            this.labelNetworkStatus.Name = "labelNetworkStatus";
            this.labelNetworkStatus.Size = new System.Drawing.Size(73, 13);
            this.labelNetworkStatus.TabIndex = 1;
            this.labelNetworkStatus.Text = "Disconnected";
            this.labelNetworkStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelNetworkStatus.Click += new System.EventHandler(this.onClickPassThrough);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.offlineToolStripMenuItem,
            this.onlineToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(146, 48);
            // 
            // offlineToolStripMenuItem
            // 
            this.offlineToolStripMenuItem.Image = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.offline;
            this.offlineToolStripMenuItem.Name = "offlineToolStripMenuItem";
            this.offlineToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
            this.offlineToolStripMenuItem.Text = "Work Offline";
            this.offlineToolStripMenuItem.Click += new System.EventHandler(this.offlineToolStripMenuItem_Click);
            // 
            // onlineToolStripMenuItem
            // 
            this.onlineToolStripMenuItem.Image = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.online;
            this.onlineToolStripMenuItem.Name = "onlineToolStripMenuItem";
            this.onlineToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
            this.onlineToolStripMenuItem.Text = "Work Online";
            this.onlineToolStripMenuItem.Click += new System.EventHandler(this.onlineToolStripMenuItem_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.down_arrow;
            this.pictureBox1.InitialImage = global::Nokia.CareSuite.ServiceToolApplicationUI.Properties.Resources.down_arrow;
            this.pictureBox1.Location = new System.Drawing.Point(99, 2);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(5, 16);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.onClickPassThrough);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.picBoxNetConection);
            this.flowLayoutPanel1.Controls.Add(this.labelNetworkStatus);
            this.flowLayoutPanel1.Controls.Add(this.pictureBox1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(108, 18);
            this.flowLayoutPanel1.TabIndex = 3;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // NcsNetworkNotificationControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(237)))), ((int)(((byte)(237)))));
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Enabled = false;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "NcsNetworkNotificationControl";
            this.Size = new System.Drawing.Size(108, 18);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxNetConection)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox picBoxNetConection;
        private System.Windows.Forms.Label labelNetworkStatus;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem offlineToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem onlineToolStripMenuItem;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
