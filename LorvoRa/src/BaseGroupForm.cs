using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// A BaseForm with group boxes: GroupBoxes (u, in the client area) are filled with their
    /// GroupColors and outlined with BorderColor, as part of the background.
    /// </summary>
    public class BaseGroupForm : BaseForm
    {
        private Rectangle[] _groupBoxes = new Rectangle[0];

        public BaseGroupForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            BorderColor = Color.FromArgb(85, 85, 85);
            DefaultColor = Color.FromArgb(64, 64, 64);
            GroupColors = new Color[0];
        }

        /// <summary>Group areas in u; setting them makes a GroupColors entry of DefaultColor for each.</summary>
        public Rectangle[] GroupBoxes
        {
            get { return _groupBoxes; }
            set
            {
                _groupBoxes = value ?? new Rectangle[0];
                GroupColors = new Color[_groupBoxes.Length];
                for (int i = 0; i < GroupColors.Length; i++)
                    GroupColors[i] = DefaultColor;
                Invalidate();
            }
        }

        public Color[] GroupColors { get; set; }
        public Color BorderColor { get; set; }
        /// <summary>The fill of the group areas.</summary>
        public Color DefaultColor { get; set; }
        /// <summary>Draw the library's background inside the group areas too.</summary>
        public bool UseBackgroundImageInBoxes { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Graphics g = e.Graphics;
            for (int i = 0; i < _groupBoxes.Length; i++)
            {
                Rectangle r = BaseGlobals.MultiAdjust(_groupBoxes[i], true, true, true);
                if (r.Width <= 0 || r.Height <= 0)
                    continue;
                Color c = GroupColors != null && i < GroupColors.Length ? GroupColors[i] : DefaultColor;
                using (SolidBrush b = new SolidBrush(c))
                    g.FillRectangle(b, r);
                if (UseBackgroundImageInBoxes)
                    using (LinearGradientBrush lb = new LinearGradientBrush(r, Color.FromArgb(40, Color.White), Color.FromArgb(0, Color.White), LinearGradientMode.Vertical))
                        g.FillRectangle(lb, r);
                using (Pen p = new Pen(BorderColor))
                    g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            }
        }
    }
}
