// Stand-in for the CareSuite WinForms control library (Nokia.CareSuite.WinForms.Controls): the
// collapsible split container, the menu and status strip renderers, the product picture with a
// reflection, the combo box with group separators and its items, and the picture box.
namespace Nokia.CareSuite.WinForms.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    /// <summary>
    /// A split container whose splitter shows an arrow; clicking the arrow collapses or expands
    /// the chosen panel.
    /// </summary>
    public class CollapsibleSplitContainer : SplitContainer
    {
        public enum CollapsiblePanel
        {
            Panel1,
            Panel2
        }

        public CollapsiblePanel PanelToCollapse { get; set; }

        public Color SplitterBackColor { get; set; }

        public Color SplitterBorderColor { get; set; }

        public Image SplitterCollapserImageClicked { get; set; }

        public Image SplitterCollapserImageNormal { get; set; }

        public Image SplitterCollapserImageRollover { get; set; }

        public Point SplitterCollapserImageOffset { get; set; }

        private Rectangle CollapserBounds
        {
            get
            {
                Image image = this.SplitterCollapserImageNormal;
                Rectangle splitter = this.SplitterRectangle;
                Size size = image == null ? new Size(splitter.Width, splitter.Width) : image.Size;
                return new Rectangle(splitter.Location + (Size)this.SplitterCollapserImageOffset, size);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle splitter = this.SplitterRectangle;
            using (Brush back = new SolidBrush(this.SplitterBackColor))
            using (Pen border = new Pen(this.SplitterBorderColor))
            {
                e.Graphics.FillRectangle(back, splitter);
                e.Graphics.DrawRectangle(border, splitter.X, splitter.Y, splitter.Width - 1, splitter.Height - 1);
            }

            if (this.SplitterCollapserImageNormal != null)
            {
                e.Graphics.DrawImage(this.SplitterCollapserImageNormal, this.CollapserBounds);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.CollapserBounds.Contains(e.Location))
            {
                if (this.PanelToCollapse == CollapsiblePanel.Panel1)
                {
                    this.Panel1Collapsed = !this.Panel1Collapsed;
                }
                else
                {
                    this.Panel2Collapsed = !this.Panel2Collapsed;
                }
            }
        }
    }

    /// <summary>
    /// Draws the main menu strip in its own back colour.
    /// </summary>
    public class CareSuiteMenuStripRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            if (e.ToolStrip is MenuStrip)
            {
                using (Brush back = new SolidBrush(e.ToolStrip.BackColor))
                {
                    e.Graphics.FillRectangle(back, e.AffectedBounds);
                }

                return;
            }

            base.OnRenderToolStripBackground(e);
        }
    }

    /// <summary>
    /// Draws the status strip flat in its back colour.
    /// </summary>
    public class CareSuiteStatusStripRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (Brush back = new SolidBrush(e.ToolStrip.BackColor))
            {
                e.Graphics.FillRectangle(back, e.AffectedBounds);
            }
        }
    }

    /// <summary>
    /// Shows a product picture with a faded mirror image below it; animated images play.
    /// </summary>
    public class ReflectionPictureBox : Control
    {
        private Image image;

        public ReflectionPictureBox()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        public Image Image
        {
            get
            {
                return this.image;
            }

            set
            {
                if (this.image != null && ImageAnimator.CanAnimate(this.image))
                {
                    ImageAnimator.StopAnimate(this.image, this.OnFrameChanged);
                }

                this.image = value;
                if (value != null && ImageAnimator.CanAnimate(value))
                {
                    ImageAnimator.Animate(value, this.OnFrameChanged);
                }

                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.image == null)
            {
                return;
            }

            ImageAnimator.UpdateFrames(this.image);
            int height = Math.Min(this.image.Height, this.ClientSize.Height * 2 / 3);
            int width = height == 0 ? 0 : this.image.Width * height / this.image.Height;
            Rectangle picture = new Rectangle((this.ClientSize.Width - width) / 2, 0, width, height);
            e.Graphics.DrawImage(this.image, picture);

            ColorMatrix fade = new ColorMatrix { Matrix33 = 0.3f };
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(fade);
                Point[] mirrored = { new Point(picture.Left, picture.Bottom * 2), new Point(picture.Right, picture.Bottom * 2), new Point(picture.Left, picture.Bottom) };
                e.Graphics.DrawImage(this.image, mirrored, new Rectangle(Point.Empty, this.image.Size), GraphicsUnit.Pixel, attributes);
            }
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }
    }

    /// <summary>
    /// A combo box item with display text and a tag.
    /// </summary>
    public class CareSuiteComboBoxItem
    {
        private readonly string text;

        public CareSuiteComboBoxItem(string text, object tag)
        {
            this.text = text;
            this.Tag = tag;
        }

        public object Tag { get; private set; }

        public override string ToString()
        {
            return this.text;
        }
    }

    /// <summary>
    /// A combo box that draws a separator line below chosen items, grouping the list.
    /// </summary>
    public class GroupableComboBox : ComboBox
    {
        private readonly List<object> itemsWithSeparator = new List<object>();

        public GroupableComboBox()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        /// Draws a separator after the item at the index. Items removed since are forgotten.
        /// </summary>
        public void AddSeparator(int index)
        {
            this.itemsWithSeparator.RemoveAll(item => !this.Items.Contains(item));
            this.itemsWithSeparator.Add(this.Items[index]);
            this.Invalidate();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                object item = this.Items[e.Index];
                TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                if (this.itemsWithSeparator.Contains(item) && (e.State & DrawItemState.ComboBoxEdit) == 0)
                {
                    e.Graphics.DrawLine(Pens.DimGray, e.Bounds.Left, e.Bounds.Bottom - 1, e.Bounds.Right, e.Bounds.Bottom - 1);
                }
            }

            e.DrawFocusRectangle();
        }
    }

    public class CareSuitePictureBox : PictureBox
    {
    }
}
