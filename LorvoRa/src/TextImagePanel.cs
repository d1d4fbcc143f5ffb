/*
 * Draws a rectangular control from a list of text items and a list of image items, and turns mouse
 * input into panel and item events. Setting Rect or UseRefPt, or calling Zoom, recomputes Bounds
 * through BaseGlobals.MultiAdjust, and each real size change reallocates _bitmap to match.
 * Painting runs in two passes: OnPaintBackground draws the state's fill, an optional gradient and
 * the border, then OnPaint draws the texts and then the images over them. A left press is offered
 * first to the topmost clickable image item and remembered in _pressedImage. The matching release
 * restores the states and decides whether an item click, a panel click or neither is raised.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// A self-drawn panel of texts (StringPanelItem) and images (ImagePanelItem): the homepage
    /// tiles, menus and the portal strips. Rect is in u, relative to the parent's client area
    /// (UseRefPt adds ReferencePt); the control's bounds are Rect scaled. Subclasses draw into
    /// _bitmap: base.OnPaintBackground (fill, background, border) and base.OnPaint (items).
    /// The panel goes Hover with the mouse over it and MouseDown while pressed (when Clickable);
    /// clickable image items raise PanelImageItemMouseDown/MouseUp/Click.
    /// </summary>
    public class TextImagePanel : Control
    {
        #region Nested types
        /// <summary>Background styles; the spellings callers use are aliases of a few styles.</summary>
        public enum BackgroundImageType
        {
            /// <summary>
            /// Names with the same value compare equal, so HD == Enabled and Mouseover ==
            /// MouseDown; a check for one alias matches all of its group.
            /// </summary>
            Enabled = 0, NormalOnly = 0, HD = 0, ImageAndFill = 0,
            ImageOnly9 = 1, AbsoluteCenter = 1, RelativeCenter = 1,
            Vertical = 2, ZoomCropGray = 2, HACHURE = 2,
            MouseDown = 3, Mouseover = 3
        }

        public delegate void PanelEvent(object sender, Point p);
        public delegate void PanelImageItemEvent(string name, int index);

        public event PanelEvent PanelClick;
        public event PanelImageItemEvent PanelImageItemClick;
        public event PanelImageItemEvent PanelImageItemMouseDown;
        public event PanelImageItemEvent PanelImageItemMouseUp;
        #endregion

        /// <summary>
        /// Starts at 1x1 and is replaced in OnSizeChanged with a bitmap of the control's size; it
        /// is freed in Dispose.
        /// </summary>
        protected Bitmap _bitmap;
        /// <summary>
        /// Protected, so subclasses can reach the image items directly; the Images setter swaps
        /// null for an empty list, so the loops below never meet a null list.
        /// </summary>
        protected ArrayList _images = new ArrayList();
        private ArrayList _strings = new ArrayList();
        private Rectangle _rect;
        private PanelState _state = PanelState.Normal;
        /// <summary>
        /// Index into _images of the item taken by the last left press, or -1; OnMouseDown sets it
        /// and OnMouseUp reads and clears it.
        /// </summary>
        private int _pressedImage = -1;

        public TextImagePanel()
        {
            // With UserPaint, the control draws itself through OnPaintBackground and OnPaint;
            // AllPaintingInWmPaint runs both in the same WM_PAINT pass.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            BorderColorDisabled = Color.FromArgb(79, 79, 79);
            BackgroundFillEnabled = Color.Black;
            BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            ShowBorder = true;
            Clickable = true;
            _bitmap = new Bitmap(1, 1);
        }

        #region Properties
        /// <summary>Position and size in u within the parent's client area.</summary>
        public Rectangle Rect
        {
            get { return _rect; }
            set
            {
                // The control moves as soon as Rect is set, so Bounds never lag behind _rect.
                _rect = value;
                ApplyBounds();
            }
        }

        /// <summary>Add ReferencePt to Rect (a panel placed directly in a BaseForm).</summary>
        public bool UseRefPt
        {
            get { return _useRefPt; }
            set
            {
                _useRefPt = value;
                ApplyBounds();
            }
        }
        private bool _useRefPt;

        public ArrayList Images { get { return _images; } set { _images = value ?? new ArrayList(); } }
        public ArrayList Strings { get { return _strings; } set { _strings = value ?? new ArrayList(); } }

        public int BorderWidth { get; set; }
        public Color BorderColorEnabled { get; set; }
        public Color BorderColorDisabled { get; set; }
        public Color BackgroundFillEnabled { get; set; }
        public Color BackgroundFillDisabled { get; set; }
        public Color BackgroundFillMouseDown { get; set; }
        public BackgroundImageType BackgroundImageEnabled { get; set; }
        public BackgroundImageType BackgroundImageDisabled { get; set; }
        public BackgroundImageType BackgroundImageMouseDown { get; set; }
        public bool ShowBackgroundImage { get; set; }
        public bool CropBackgroundImage { get; set; }
        /// <summary>Keep the enabled background whatever the state.</summary>
        public bool ConstantBackground { get; set; }
        public bool ShowBorder { get; set; }
        /// <summary>The whole panel takes clicks (raises PanelClick).</summary>
        public bool Clickable { get; set; }
        /// <summary>A press on a clickable image item does not put the panel in MouseDown.</summary>
        public bool ImageItemsIgnorePanelMouseDown { get; set; }

        public PanelState State
        {
            get { return _state; }
            set
            {
                // Repaints only on a real change; the mouse handlers write _state directly and
                // call Invalidate themselves.
                if (_state == value)
                    return;
                _state = value;
                Invalidate();
            }
        }
        #endregion

        #region Items
        public void AddImage(ImagePanelItem item)
        {
            _images.Add(item);
            Invalidate();
        }

        public void AddString(StringPanelItem item)
        {
            _strings.Add(item);
            Invalidate();
        }

        public ImagePanelItem GetImage(string name)
        {
            int i = GetImageIndex(name);
            // With duplicate names, the first match in list order is returned; an unknown name
            // gives null.
            return i < 0 ? null : (ImagePanelItem)_images[i];
        }

        public int GetImageIndex(string name)
        {
            for (int i = 0; i < _images.Count; i++)
                if (_images[i] != null && ((ImagePanelItem)_images[i]).Name == name)
                    return i;
            return -1;
        }

        public StringPanelItem GetString(string text)
        {
            int i = GetStringIndex(text);
            return i < 0 ? null : (StringPanelItem)_strings[i];
        }

        public int GetStringIndex(string text)
        {
            // Compares each item's Text, which is read from its Label, so changing a label's text
            // changes which item this finds.
            for (int i = 0; i < _strings.Count; i++)
                if (_strings[i] != null && ((StringPanelItem)_strings[i]).Text == text)
                    return i;
            return -1;
        }
        #endregion

        #region Zoom and size
        private void ApplyBounds()
        {
            // UseRefPt is passed on as MultiAdjust's last flag, so changing it moves the control
            // without any change to Rect.
            Bounds = BaseGlobals.MultiAdjust(_rect, true, true, UseRefPt);
        }

        /// <summary>Rebuilds the panel for a new ZoomFactor.</summary>
        public virtual void Zoom()
        {
            // Bounds are recomputed under the new zoom, and Invalidate repaints even when the size
            // has not changed.
            ApplyBounds();
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // A zero width or height keeps the old bitmap. Disposing only after the new one is
            // assigned means _bitmap never points to a freed bitmap.
            if (Width > 0 && Height > 0 && (_bitmap == null || _bitmap.Width != Width || _bitmap.Height != Height))
            {
                Bitmap old = _bitmap;
                _bitmap = new Bitmap(Width, Height);
                if (old != null)
                    old.Dispose();
            }
        }
        #endregion

        #region Drawing
        /// <summary>Fill, background and border for the current state.</summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // ConstantBackground affects only the fill and the gradient; the border below still
            // reads _state, so a disabled panel keeps its disabled border colour.
            PanelState s = ConstantBackground ? PanelState.Normal : _state;
            // Hover and Normal share BackgroundFillEnabled. Only Disabled and MouseDown choose
            // other fills, so by default a pressed panel is filled with (234, 171, 0).
            Color fill = s == PanelState.Disabled ? BackgroundFillDisabled : s == PanelState.MouseDown ? BackgroundFillMouseDown : BackgroundFillEnabled;
            Rectangle r = new Rectangle(0, 0, Width, Height);
            using (SolidBrush b = new SolidBrush(fill))
                g.FillRectangle(b, r);
            // A LinearGradientBrush cannot be built on an empty rectangle, so tiny panels skip the
            // gradient. A pressed panel shows its plain fill.
            if (ShowBackgroundImage && s != PanelState.MouseDown && Width > 1 && Height > 1)
            {
                // The library's background: a soft light from the top over the fill.
                using (LinearGradientBrush lb = new LinearGradientBrush(r, Color.FromArgb(s == PanelState.Disabled ? 16 : 48, Color.White), Color.FromArgb(0, Color.White), LinearGradientMode.Vertical))
                    g.FillRectangle(lb, r);
            }
            if (ShowBorder && BorderWidth > 0)
            {
                // Half of the scaled border width, never below 1: a scaled width of 3 gives 1, and
                // a scaled width of 1 gives 0, which is raised to 1.
                int w = Math.Max(1, BaseGlobals.MultiAdjust(BorderWidth, true, true) / 2);
                using (Pen p = new Pen(_state == PanelState.Disabled ? BorderColorDisabled : BorderColorEnabled, w))
                {
                    // Inset keeps the whole pen inside the rectangle, and Width - 1 and Height - 1
                    // keep the right and bottom edges inside the client area.
                    p.Alignment = PenAlignment.Inset;
                    g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
                }
            }
        }

        /// <summary>Draws every text and image item by its state.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Texts go first so images draw over them; StringPanelItem.Draw itself skips hidden
            // and disabled texts.
            foreach (StringPanelItem s in _strings)
                if (s != null)
                    s.Draw(g);
            foreach (ImagePanelItem item in _images)
            {
                // Only hidden images are skipped here, so disabled images still reach DrawImage.
                if (item == null || item.ItemImage == null || item.State == ItemState.hidden)
                    continue;
                item.DrawImage(g);
                if (item.ShowClickRect && item.State == ItemState.mousedown)
                    item.DrawRectangle(g, item.MouseDownRectColor);
            }
            // The Paint event is raised after the items are drawn, so Paint handlers draw on top
            // of them.
            base.OnPaint(e);
        }
        #endregion

        #region Mouse
        private int HitImage(Point p)
        {
            // Runs from the end because later items are drawn last and lie on top, so with overlap
            // the visible item wins.
            for (int i = _images.Count - 1; i >= 0; i--)
            {
                ImagePanelItem item = _images[i] as ImagePanelItem;
                if (item == null || item.ItemImage == null || !item.Clickable)
                    continue;
                if (item.State == ItemState.hidden || item.State == ItemState.disabled)
                    continue;
                if (item.GetImageRect().Contains(p))
                    return i;
            }
            return -1;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Only Normal turns into Hover, so entering a disabled or pressed panel leaves its
            // state as it is.
            if (_state == PanelState.Normal)
                State = PanelState.Hover;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // A pressed panel stays in MouseDown when the mouse leaves; only OnMouseUp ends that
            // state.
            if (_state == PanelState.Hover)
                State = PanelState.Normal;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left press on an image item belongs to the item, which acts on its release: the
            // panel's MouseDown is raised only for presses on the panel itself (the connect menu
            // hides on it).
            bool left = e != null && _state != PanelState.Disabled && e.Button == MouseButtons.Left;
            // Right and middle presses, and presses on a disabled panel, never hit an item, so
            // they still raise the control's MouseDown event.
            int hit = left ? HitImage(new Point(e.X, e.Y)) : -1;
            if (hit < 0)
                base.OnMouseDown(e);
            if (!left)
                return;
            _pressedImage = hit;
            if (_pressedImage >= 0)
            {
                ImagePanelItem item = (ImagePanelItem)_images[_pressedImage];
                item.State = ItemState.mousedown;
                if (PanelImageItemMouseDown != null)
                    PanelImageItemMouseDown(item.Name, _pressedImage);
            }
            // For example, with Clickable true and ImageItemsIgnorePanelMouseDown false, a press
            // on image 2 marks item 2, raises PanelImageItemMouseDown(name, 2) and also presses
            // the panel, but raises no MouseDown event.
            if (Clickable && !(ImageItemsIgnorePanelMouseDown && _pressedImage >= 0))
            {
                // Set directly, with no State setter, so one Invalidate at the end covers both the
                // panel and its items.
                _state = PanelState.MouseDown;
                foreach (StringPanelItem s in _strings)
                    if (s != null && s.State == ItemState.enabled)
                        s.State = ItemState.mousedown;
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e == null)
                return;
            Point p = new Point(e.X, e.Y);
            bool inside = new Rectangle(0, 0, Width, Height).Contains(p);
            // The index is cleared before any handler runs, so a handler that starts a new press
            // is not undone here.
            int pressed = _pressedImage;
            _pressedImage = -1;
            // The bound check guards against the list having shrunk or been replaced between the
            // press and the release.
            if (pressed >= 0 && pressed < _images.Count)
            {
                ImagePanelItem item = (ImagePanelItem)_images[pressed];
                // An item whose state a handler changed during the press keeps that new state.
                if (item.State == ItemState.mousedown)
                    item.State = ItemState.enabled;
                if (PanelImageItemMouseUp != null)
                    PanelImageItemMouseUp(item.Name, pressed);
                // A click needs the release inside the item's own rectangle, while
                // PanelImageItemMouseUp is raised wherever the release happens.
                if (item.GetImageRect().Contains(p) && PanelImageItemClick != null)
                    PanelImageItemClick(item.Name, pressed);
            }
            // Each text still in mousedown is reset, even if it did not get that state from this
            // press.
            foreach (StringPanelItem s in _strings)
                if (s != null && s.State == ItemState.mousedown)
                    s.State = ItemState.enabled;
            if (_state == PanelState.MouseDown)
            {
                // A release outside the panel cancels the click and leaves it Normal, and a
                // release inside leaves it Hover, since the mouse is still over it.
                _state = inside ? PanelState.Hover : PanelState.Normal;
                Invalidate();
                // Handlers run after the state is reset, so they see the panel no longer pressed.
                if (inside && PanelClick != null)
                    PanelClick(this, p);
            }
            else
                Invalidate();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && _bitmap != null)
            {
                _bitmap.Dispose();
                // Cleared after Dispose, so a later call does not dispose the same bitmap twice.
                _bitmap = null;
            }
            base.Dispose(disposing);
        }
    }
}
