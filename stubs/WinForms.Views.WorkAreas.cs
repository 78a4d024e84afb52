// Stand-in for the CareSuite WinForms view framework (Nokia.CareSuite.WinForms.Views): the view
// contract, the user-control base of views, the main plug-in work area and the side pane area.
namespace Nokia.CareSuite.WinForms.Views
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// A view that a work area can host.
    /// </summary>
    public interface IView
    {
        void ActivateView();
    }

    public class UserControlView : UserControl, IView
    {
        /// <summary>
        /// Makes the view ready to be placed in a work area: filling it and visible.
        /// </summary>
        public void ActivateView()
        {
            this.Dock = DockStyle.Fill;
            this.Visible = true;
        }
    }

    /// <summary>
    /// The main content area; it shows one plug-in view at a time.
    /// </summary>
    public class PluginWorkArea : UserControl
    {
        public Form OwnerWorkArea { get; set; }

        public void AddPluginToWorkArea(IView view)
        {
            Control control = view as Control;
            if (control == null)
            {
                return;
            }

            this.SuspendLayout();
            Control[] shownControls = new Control[this.Controls.Count];
            this.Controls.CopyTo(shownControls, 0);
            foreach (Control shown in shownControls)
            {
                if (shown != control)
                {
                    this.Controls.Remove(shown);
                }
            }

            view.ActivateView();
            this.Controls.Add(control);
            this.ResumeLayout();
        }

        /// <summary>
        /// The welcome screen's title is the caption of the window that holds this area.
        /// </summary>
        public void SetWelcomeScreenTitle(string title)
        {
            if (this.OwnerWorkArea != null)
            {
                this.OwnerWorkArea.Text = title;
            }
        }
    }

    /// <summary>
    /// The side pane; it stacks its views by position and asks to be hidden when none is visible.
    /// </summary>
    public class PaneWorkArea : UserControl
    {
        private readonly SortedList<int, Control> views = new SortedList<int, Control>();
        private bool hidden;

        public event EventHandler<EventArgs> HideMe;

        public event EventHandler<EventArgs> ShowMe;

        public Form OwnerWorkArea { get; set; }

        public void AddView(Control view, int position)
        {
            view.Dock = DockStyle.None;
            this.views[position] = view;
            this.Controls.Add(view);
            view.VisibleChanged += this.OnViewVisibleChanged;
            this.PerformLayout();
        }

        /// <summary>
        /// A view's Visible also reads false while this area itself is hidden, so only a shown
        /// area can tell that all of its views are hidden.
        /// </summary>
        public void UpdatePanelsVisibility()
        {
            if (!this.Visible || this.hidden)
            {
                return;
            }

            foreach (Control view in this.views.Values)
            {
                if (view.Visible)
                {
                    return;
                }
            }

            this.hidden = true;
            this.Raise(this.HideMe);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            List<Control> shown = new List<Control>();
            foreach (Control view in this.views.Values)
            {
                if (view.Visible)
                {
                    shown.Add(view);
                }
            }

            int top = 0;
            for (int i = 0; i < shown.Count; i++)
            {
                int height = (this.ClientSize.Height - top) / (shown.Count - i);
                shown[i].SetBounds(0, top, this.ClientSize.Width, height);
                top += height;
            }
        }

        /// <summary>
        /// While the area is hidden every view is hidden, so a change there means a view is shown again.
        /// </summary>
        private void OnViewVisibleChanged(object sender, EventArgs e)
        {
            if (this.hidden)
            {
                this.hidden = false;
                this.Raise(this.ShowMe);
            }
            else
            {
                this.UpdatePanelsVisibility();
            }

            this.PerformLayout();
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
