using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    #region CALDAVIOCalendarButton - the small button beside a date box
    /// <summary>
    /// A small square button showing a calendar page. A click raises ButtonClicked; the form
    /// then opens its own calendar popup. ToggleState flips the pressed look, so a date box can
    /// show the button pressed while the mouse is down on the box.
    /// </summary>
    public class CALDAVIOCalendarButton : Control
    {
        public delegate void CalendarButtonEvent(object sender);
        public event CalendarButtonEvent ButtonClicked;

        private bool _pressed;

        public CALDAVIOCalendarButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.FromArgb(240, 240, 240);
            Size = new Size(BaseGlobals.MultiAdjust(18, true, true), BaseGlobals.MultiAdjust(18, true, true));
        }

        /// <summary>Flips between the pressed and released look.</summary>
        public void ToggleState()
        {
            _pressed = !_pressed;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                _pressed = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            bool wasPressed = _pressed;
            _pressed = false;
            Invalidate();
            if (wasPressed && e.Button == MouseButtons.Left && ClientRectangle.Contains(e.X, e.Y) && ButtonClicked != null)
                ButtonClicked(this);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush b = new SolidBrush(_pressed ? CALDAVIOColors._ObdelinGold : BackColor))
                g.FillRectangle(b, ClientRectangle);
            using (Pen p = new Pen(CALDAVIOColors._Obdelin60Gray))
                g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            // The calendar page: a white sheet with a coloured header band and a grid of days.
            int m = Math.Max(2, Width / 6);
            Rectangle page = new Rectangle(m, m, Width - 2 * m - 1, Height - 2 * m - 1);
            Color ink = Enabled ? Color.Black : CALDAVIOColors._Obdelin60Gray;
            using (SolidBrush b = new SolidBrush(Color.White))
                g.FillRectangle(b, page);
            int header = Math.Max(2, page.Height / 4);
            using (SolidBrush b = new SolidBrush(Enabled ? Color.FromArgb(200, 40, 40) : CALDAVIOColors._Obdelin60Gray))
                g.FillRectangle(b, page.X, page.Y, page.Width + 1, header);
            using (Pen p = new Pen(ink))
            {
                g.DrawRectangle(p, page);
                for (int i = 1; i < 3; i++)
                {
                    int y = page.Y + header + (page.Height - header) * i / 3;
                    g.DrawLine(p, page.X, y, page.Right, y);
                    int x = page.X + page.Width * i / 3;
                    g.DrawLine(p, x, page.Y + header, x, page.Bottom);
                }
            }
        }
    }
    #endregion
}
