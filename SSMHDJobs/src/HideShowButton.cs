/*
 * Draws a small square push-button showing one embedded image picked by the zoom factor, and
 * raises HideShowButtonClick when a left press is released over it. The mouse-down handler sets a
 * pressed flag and repaints, so OnPaint fills a highlight behind the image. The mouse-up handler
 * clears the flag, repaints, and fires the event only if the pointer is still inside the control,
 * so dragging off before release cancels the click.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SSMHDLanguage;
using LorvoRa;


// Appears on the CALDAVIO map to give you access to toggle the Lanes Hides Bar

namespace SSMHDJobs
{
    public class HideShowButton : Control
    //************************************************************************
    {
        private Bitmap _magnifyingGlass;
        /// <summary>
        /// True from a left-button press until the next mouse-up; OnPaint reads it to draw the
        /// pressed highlight.
        /// </summary>
        private bool _mouseDown;
        
        public HideShowButton()
        {
            BackColor = Color.FromArgb(228, 211, 129);
            Width = BaseGlobals.MultiAdjust(20, true, true);
            Height = BaseGlobals.MultiAdjust(20, true, true);

            // ZoomFactor 1, 2 or 3 gives index 0, 1 or 2, selecting the S, M or L image below; any
            // other value indexes outside the list and the ArrayList indexer throws.
            int idx = (int)BaseGlobals.ZoomFactor - 1;
            ArrayList list = new ArrayList();
            Assembly asm = Assembly.GetExecutingAssembly();
            // set up the magnifying glass
            list.Add("SSMHDJobs.LanesJob.Graphics.optionsMenuS.png");
            list.Add("SSMHDJobs.LanesJob.Graphics.optionsMenuM.png");
            list.Add("SSMHDJobs.LanesJob.Graphics.optionsMenuL.png");
            Stream st = asm.GetManifestResourceStream((string)list[idx]);
            _magnifyingGlass = new Bitmap(st);
            MouseDown += new MouseEventHandler(HideShowButtonMouseDown);
            MouseUp += new MouseEventHandler(HideShowButtonMouseUp);
        }
        //------------------------------------------------------------------------
        public delegate void HideShowButtonEvent(object sender);
        public event HideShowButtonEvent HideShowButtonClick;
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = new Rectangle(0, 0, Bounds.Width, Bounds.Height);
            if (_mouseDown == true)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(234, 171, 0)), r);
            }
            ImageAttributes attribs = new ImageAttributes();
            // Low and high keys are the same colour, so only pixels of exactly that colour are
            // left transparent.
            attribs.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));
            // Source and destination are the same size in pixels, so the image is drawn at 1:1
            // from its top-left corner.
            e.Graphics.DrawImage(_magnifyingGlass, r, 0, 0, r.Width, r.Height, GraphicsUnit.Pixel, attribs);
        }
        private void HideShowButtonMouseDown(object sender,MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left))
            {
                _mouseDown = true;
                Invalidate();
            }
        }
        private void HideShowButtonMouseUp(object sender, MouseEventArgs e)
        {
            if (_mouseDown == true)
            {
                _mouseDown = false;
                Invalidate();
                if (ClientRectangle.Contains(new Point(e.X, e.Y)) == true && HideShowButtonClick != null)
                {
                    HideShowButtonClick(this);
                }
            }
        }
    }
}
