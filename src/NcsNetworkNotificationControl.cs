/*
 * Shows a small status strip of an icon and a label that together reflect two flags: whether the
 * network is available and whether the application is in online or offline mode. Clicking the
 * control or any of its child parts opens a context menu above it, whose two items raise
 * WorkOfflineClick or WorkOnlineClick for the host to handle. WorkOffline and WorkOnline only
 * switch which menu item is enabled. The host must call them after it has acted on a choice.
 * SetStatusIcon stores both flags, so the single-flag setters can change one and keep the other.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    public partial class NcsNetworkNotificationControl : UserControl
    {
        /// <summary>
        /// The last values given to SetStatusIcon; both are false until the first call.
        /// </summary>
        private bool networkStatusIcon = false;
        private bool operationModeIcon = false;
        private ToolTip toolTip1;

        public event EventHandler WorkOfflineClick;
        public event EventHandler WorkOnlineClick;

        public NcsNetworkNotificationControl()
        {
            InitializeComponent();
            // The tooltip is built here rather than in the designer, and its AutoPopDelay of 1000
            // ms hides a shown message after one second.
            toolTip1 = new ToolTip(new Container());
            toolTip1.ToolTipTitle = Properties.Resources.NcsNetworkNotificationControl_ToolTip;
            toolTip1.AutoPopDelay = 1000;
            toolTip1.ShowAlways = true;
            toolTip1.UseFading = true;
            toolTip1.UseAnimation = true;

        }

        public bool NetworkStatusIcon
        {
            get { return networkStatusIcon; }
        }

        public bool OperationModeIcon
        {
            get { return operationModeIcon; }
        }

        #region Work Online/Offline
        public void WorkOffline()
        {
            // Changes no icon and raises no event; it only leaves the opposite choice selectable
            // in the menu.
            this.offlineToolStripMenuItem.Enabled = false;
            this.onlineToolStripMenuItem.Enabled = true;
        }

        public void WorkOnline()
        {
            this.offlineToolStripMenuItem.Enabled = true;
            this.onlineToolStripMenuItem.Enabled = false;
        }
        #endregion

       #region SetIcons

        /// <summary>
        /// Sets the network status icon according to the supplied values
        /// </summary>
        /// <param name="isAvailable">Network status true - online, false - offline</param>
        public void SetNetworkStatusIcon(bool isAvailable)
        {
            // Reuses the stored mode, so calling this with false while in online mode gives the
            // online_disconnected icon.
            this.SetStatusIcon(isAvailable, operationModeIcon);
        }
        
        /// <summary>
        /// Sets the network status icon according to the supplied values
        /// </summary>
        /// <param name="isOnline">Operation mode true - online mode, false - offline mode</param>
        public void SetOperationModeStatusIcon(bool isOnline)
        {
            this.SetStatusIcon(networkStatusIcon, isOnline);
        }

        /// <summary>
        /// Sets the network status icon according to the supplied values
        /// </summary>
        /// <param name="isAvailable">Network status true - online, false - offline</param>
        /// <param name="isOnlineMode">Operation mode true - online mode, false - offline mode</param>
        public void SetStatusIcon(bool isAvailable, bool isOnlineMode)
        {
           // The four conditions cover every pair of flags and exclude one another. The label
           // shows only the mode, while the icon also shows availability: for example, false and
           // true give the online_disconnected image with the text "Online".
           if (isAvailable && isOnlineMode)
           {
                picBoxNetConection.Image = Properties.Resources.online;
                labelNetworkStatus.Text = "Online";
           }
           if (!isAvailable && isOnlineMode)
           {

                picBoxNetConection.Image = Properties.Resources.online_disconnected;
                labelNetworkStatus.Text = "Online";

           }
           if (isAvailable && !isOnlineMode)
           {
                picBoxNetConection.Image = Properties.Resources.offline;
                labelNetworkStatus.Text = "Offline";
                    
           }
           if (!isAvailable && !isOnlineMode)
           {
                picBoxNetConection.Image = Properties.Resources.offline_disconnected;
                labelNetworkStatus.Text = "Offline";
                    
           }

            // Stored after the display is updated, so later calls to the single-flag setters
            // combine with these values.
            this.networkStatusIcon = isAvailable;
            this.operationModeIcon = isOnlineMode;
        }

        public void ShowPopupMsg(string message)
        {
            if (this.toolTip1 != null)
            {
                this.toolTip1.Active = true;

                 // The offset is relative to the status icon, placing the message 50 pixels above
                 // it.
                 toolTip1.Show(message, picBoxNetConection, 0, -50);

                
            }
        }

       #endregion

        #region ToolStripMenuItem events
        private void offlineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The sender passed on is this control, not the menu item that was clicked.
            if (this.WorkOfflineClick != null)
            {
                this.WorkOfflineClick(this, EventArgs.Empty);
            }
           
        }

        private void onlineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.WorkOnlineClick != null)
            {
                this.WorkOnlineClick(this, EventArgs.Empty);
            }
            
        }
        #endregion

        private void onClickPassThrough(object sender, System.EventArgs e)
        {
            // Clicks on the icon, label and arrow are forwarded here, so clicking any of them
            // opens the menu just as clicking the control does.
            this.OnClick(e);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // The designer starts the control disabled, so this menu only opens after the host
            // enables it.
            ContextMenuStrip.Show(this, new System.Drawing.Point(0, 0), ToolStripDropDownDirection.AboveRight);
        }

    }
}
