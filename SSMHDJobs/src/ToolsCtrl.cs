/*
 * Draws a small square button holding a tools icon taken from embedded images. The icon is chosen
 * by the current zoom factor, shown on an orange background while the left button is held, and
 * ToolsClicked is raised when the button is released inside the control.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using LorvoRa;

namespace SSMHDJobs
{
    /// <summary>
    /// Control for Tools Menu
    /// </summary>
    public class ToolsCtrl : Control
    {
        private Bitmap _tools;
        private bool _mouseDown;

        public delegate void ToolsCtrlEvent(object sender);
        public event ToolsCtrlEvent ToolsClicked;
        
        public ToolsCtrl()
        {
            // Shown only when the control is not pressed. While pressed, OnPaint first fills a
            // stronger orange over it.
            BackColor = Color.FromArgb(228, 211, 129);
            this.Width = BaseGlobals.MultiAdjust(18, true, true);
            this.Height = BaseGlobals.MultiAdjust(18, true, true);

            // The zoom factor is truncated to an int and mapped to an index: 1 picks the small
            // image, 2 the medium and 3 the large. Any other value is outside the three-entry
            // list, and the ArrayList indexer then throws.
            int graphicsIndex = (int)BaseGlobals.ZoomFactor - 1;

            ArrayList gfx = new ArrayList();

            Assembly _assem = Assembly.GetExecutingAssembly();
            gfx.Add(@"SSMHDJobs.LanesJob.Graphics.toolsMenuS.png");
            gfx.Add(@"SSMHDJobs.LanesJob.Graphics.toolsMenuM.png");
            gfx.Add(@"SSMHDJobs.LanesJob.Graphics.toolsMenuL.png");
            Stream _gfxStream = _assem.GetManifestResourceStream((string)gfx[graphicsIndex]);

            // The bitmap is created once and reused by every paint.
            _tools = new Bitmap(_gfxStream);

            //Mouse events
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ToolsCtrlMouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ToolsCtrlMouseUp);
        }

        /// <summary>
        /// Paint, this control gets its initial sized on its parent's re-size
        /// so don't set size in the paint routine 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Uses the control's current size, which its parent sets, so the drawing follows the
            // size the control has been given.
            Rectangle ourBounds = new Rectangle (0, 0, this.Bounds.Width, this.Bounds.Height);

            if (_mouseDown)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(234, 171, 0)), ourBounds);
            }

            ImageAttributes attr = new ImageAttributes();
            // Makes every pixel of this one dark red colour transparent, so the background or the
            // pressed fill shows through the icon.
            attr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

            // Copies a source area of the same size from the image's top-left corner without
            // scaling, so an image larger than the control is cropped.
            e.Graphics.DrawImage(_tools, ourBounds, 0, 0, ourBounds.Width, ourBounds.Height, GraphicsUnit.Pixel, attr);
        }

        #region Mouse handling region

        private void ToolsCtrlMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Only the left button arms the control; OnPaint reads this flag to draw the
                // pressed fill.
                _mouseDown = true;
                Invalidate();
            }
        }

        private void ToolsCtrlMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A release with no earlier left press is ignored.
            if (_mouseDown)
            {
                _mouseDown = false;
                Invalidate();

                //only show popup on up, since drag and drop will be off
                if (ClientRectangle.Contains(new Point(e.X, e.Y)))
                {
                    // A release outside the client area only clears the pressed look, so dragging
                    // off the control cancels the click.
                    if (ToolsClicked != null)
                    {
                        ToolsClicked(this);
                    }
                }
            }
        }

        #endregion Mouse handling region
    }
}
