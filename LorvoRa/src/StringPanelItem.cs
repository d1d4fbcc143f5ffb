using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// A text on a TextImagePanel, drawn by its label in the colour of its state.
    /// </summary>
    public class StringPanelItem
    {
        public StringPanelItem()
        {
            Label = new CALDAVIOBaseLabel();
            EnabledColor = Color.White;
            SelectedColor = Color.Gray;
            MouseDownColor = Color.Black;
            State = ItemState.enabled;
        }

        public StringPanelItem(CALDAVIOBaseLabel label, Color enabled, Color selected, Color mouseDown)
        {
            Label = label;
            EnabledColor = enabled;
            SelectedColor = selected;
            MouseDownColor = mouseDown;
            State = ItemState.enabled;
        }

        public CALDAVIOBaseLabel Label { get; set; }
        public string Text { get { return Label.Text; } set { Label.Text = value; } }
        public Rectangle TextRect { get { return Label.TextRect; } set { Label.TextRect = value; } }
        public ItemState State { get; set; }
        public Color EnabledColor { get; set; }
        /// <summary>Colour of a text shown but not changeable (Selected), e.g. while connected.</summary>
        public Color SelectedColor { get; set; }
        public Color MouseDownColor { get; set; }
        /// <summary>Outline the text rectangle while pressed.</summary>
        public bool ShowClickRect { get; set; }

        /// <summary>Pixel rectangle of the text area (relative to the panel).</summary>
        public Rectangle GetTextRect()
        {
            return BaseGlobals.MultiAdjust(Label.TextRect, true, true, false);
        }

        public void Draw(Graphics g)
        {
            switch (State)
            {
                case ItemState.hidden:
                case ItemState.disabled:
                    // Texts of other pages share their places (ConnectMenuPanel), so a disabled
                    // text is not drawn.
                    return;
                case ItemState.Selected:
                    Label.TextColor = SelectedColor;
                    break;
                case ItemState.mousedown:
                    Label.TextColor = MouseDownColor;
                    break;
                default:
                    Label.TextColor = EnabledColor;
                    break;
            }
            Label.OnDraw(g, false);
            if (ShowClickRect && State == ItemState.mousedown)
                using (Pen p = new Pen(MouseDownColor))
                {
                    Rectangle r = GetTextRect();
                    g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
        }
    }
}
