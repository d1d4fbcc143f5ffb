/*
 * Draws a small clickable tile holding a vehicle bitmap chosen by the zoom factor, a pressed or
 * idle background colour and a mode character. It raises VehModeClicked when a left-button press
 * is released inside the tile. The mouse handlers share _mouseDown with OnPaint: pressing sets it
 * and repaints in the pressed colour. Releasing clears it, repaints, and fires the event only if
 * the pointer is still over the control.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

using System.Windows.Forms;

namespace SSMHDJobs
{
    public class VehModeCtrl : Control
    {
        #region PRIVATE MEMBER STUFF

        private char _modeChar;
        private Bitmap _vehImage;
        private bool _mouseDown;

        #endregion

        #region PUBLIC METHODS

        public VehModeCtrl(char vehChar)
        {
            this.BackColor = Color.FromArgb(213, 196, 98);
            this.Width = LorvoRa.BaseGlobals.MultiAdjust(36, true, true);
            this.Height = LorvoRa.BaseGlobals.MultiAdjust(13, true, true);

            // ZoomFactor 1, 2 or 3 picks the small, medium or large image; e.g. ZoomFactor 2 gives
            // index 1 and the VehModeM resource.
            int resIdx = ((int)LorvoRa.BaseGlobals.ZoomFactor)-1;

            ArrayList imgList = new ArrayList();

            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();

            imgList.Add("SSMHDJobs.LanesJob.Graphics.VehModeS.png");
            imgList.Add("SSMHDJobs.LanesJob.Graphics.VehModeM.png");
            imgList.Add("SSMHDJobs.LanesJob.Graphics.VehModeL.png");

            Stream vehStream = thisExe.GetManifestResourceStream((string)imgList[resIdx]);
            this._vehImage = new Bitmap(vehStream);

            this.MouseDown += new MouseEventHandler(VehModeCtrlMouseDown);
            this.MouseUp += new MouseEventHandler(VehModeCtrlMouseUp);

            this._modeChar = vehChar;
        }

        public char ModeChar
        {
            get { return this._modeChar; }
            set
            {
                this._modeChar = value;
                // Refresh repaints at once, so the new character shows without waiting for another
                // paint.
                this.Refresh();
            }
        }

        public delegate void VehModeEvent(object sender);
        public event VehModeEvent VehModeClicked;

        #endregion PUBLIC METHODS

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle modeRect = new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height);
            
            if (this._mouseDown)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(234, 171, 0)), modeRect);
            }
            else
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(0,224,214)), modeRect);
            }

            ImageAttributes imgAttr = new ImageAttributes();
            // Pixels of exactly (128, 0, 0) in the bitmap are treated as transparent, so the
            // background colour shows through them.
            imgAttr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

            // Copies the bitmap's top-left area, the size of the control, onto the tile without
            // scaling.
            e.Graphics.DrawImage(this._vehImage, modeRect, 0, 0, modeRect.Width, modeRect.Height, 
                GraphicsUnit.Pixel, imgAttr);

            // Horizontal pixel position of the mode character; it moves one pixel right, to 24,
            // when not running on the full framework.
            int arrowOffset = 23;

            if (!LorvoRa.BaseGlobals.FullFramework)
            {
                arrowOffset++;
            }

            LorvoRa.BaseGlobals.DrawString(e.Graphics, this._modeChar.ToString(),
    new Font("Tahoma", 7, FontStyle.Bold), Color.Black, arrowOffset, 1, false);
        }

        private void VehModeCtrlMouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button arms the press; other buttons leave the tile unchanged.
            if (e.Button != MouseButtons.Left)
                return;

            this._mouseDown = true;
            this.Invalidate();
        }

        private void VehModeCtrlMouseUp(object sender, MouseEventArgs e)
        {
            // Once a press is armed, any button's release clears it; releasing off the control
            // restores the idle look but cancels the click.
            if (this._mouseDown)
            {
                this._mouseDown = false;
                this.Invalidate();

                if (this.ClientRectangle.Contains(new Point(e.X, e.Y)))
                {
                    if (this.VehModeClicked != null)
                    {
                        this.VehModeClicked(this);
                    }
                }
            }
        }
    }
}
