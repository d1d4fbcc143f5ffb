using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    #region ProgressCtrl - a progress bar
    /// <summary>
    /// A progress bar drawn in the library's style: a dark trough filled in gold from the left up
    /// to Percentage (0-100) of its width. The owner prints the percentage itself.
    /// </summary>
    public class ProgressCtrl : Control
    {
        private int _percentage;

        public ProgressCtrl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = CALDAVIOColors._Obdelin80Gray;
            Size = new Size(BaseGlobals.MultiAdjust(200, true, true), BaseGlobals.MultiAdjust(20, true, true));
        }

        /// <summary>How far the work is, 0 to 100; values outside are held at the ends.</summary>
        public int Percentage
        {
            get { return _percentage; }
            set { _percentage = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush b = new SolidBrush(BackColor))
                g.FillRectangle(b, ClientRectangle);
            int border = Math.Max(1, BaseGlobals.MultiAdjust(2, true, true));
            Rectangle inner = new Rectangle(border, border, Math.Max(0, Width - 2 * border), Math.Max(0, Height - 2 * border));
            int filled = inner.Width * _percentage / 100;
            if (filled > 0)
                using (SolidBrush b = new SolidBrush(CALDAVIOColors._ObdelinGold))
                    g.FillRectangle(b, inner.X, inner.Y, filled, inner.Height);
            using (Pen p = new Pen(CALDAVIOColors._Obdelin60Gray))
                g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
    }
    #endregion
}
