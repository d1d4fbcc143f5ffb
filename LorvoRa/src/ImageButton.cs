/*
 * A pressable control that centres a bitmap, an icon or both on a solid background, turning a
 * light cyan while the mouse is held. Width, Height and Location store the caller's unscaled
 * values and pass BaseGlobals.MultiAdjust versions to the base control. The Actual* members
 * instead take pixel values and derive the unscaled ones by dividing by ZoomFactor times
 * DpiFactor. Painting goes through an off-screen bitmap, and each size change rebuilds it at the
 * pixel size.
 */
using LorvoRa;
using System.Drawing;
using System.Windows.Forms;


namespace LorvoRa
{
    public class ImageButton : Control
    {
        private Bitmap _bitmap;
        private Bitmap _image;
        private Icon _icon;
        private int _imageWidth;
        private int _imageHeight;
        private bool _pressed;

        private int _width;
        /// <summary>
        /// Keeps the unscaled width. The pixel width and height are each forced up to 10 when not
        /// positive, and the bitmap is rebuilt at the pixel size.
        /// </summary>
        public new int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                base.Width = BaseGlobals.MultiAdjust(value, true, true);
                if (base.Width <= 0)
                    base.Width = 10;
                if (base.Height <= 0)
                    base.Height = 10;
                _bitmap = new Bitmap(base.Width, base.Height);
            }
        }

        private int _height;
        public new int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                base.Height = BaseGlobals.MultiAdjust(value, true, true);
                if (base.Width <= 0)
                    base.Width = 10;
                if (base.Height <= 0)
                    base.Height = 10;
                _bitmap = new Bitmap(base.Width, base.Height);
            }
        }

        public new Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Derived from the unscaled Width and Height minus BaseGlobals.ReferencePt offsets: X
        /// twice from the width, X and Y once each from the height.
        /// </summary>
        public new Size ClientSize
        {
            get
            {
                return new Size(Width - BaseGlobals.ReferencePt.X * 2, Height - BaseGlobals.ReferencePt.X - BaseGlobals.ReferencePt.Y);
            }
        }

        private Point _location;
        public new Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                base.Location = BaseGlobals.MultiAdjust(value, true, true, false);

            }
        }

        /// <summary>
        /// Places the control in pixels and works back to Location by truncating division: 60
        /// pixels at a combined factor of 1.5 gives 40.
        /// </summary>
        public Point ActualLocation
        {
            get
            {
                return base.Location;
            }
            set
            {
                base.Location = value;
                _location = new Point((int)(value.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)), (int)(value.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)));
            }
        }


        /// <summary>
        /// Uses the same truncating conversion as ActualLocation for all four values after
        /// assigning base.Bounds directly.
        /// </summary>
        public Rectangle ActualBounds
        {
            get
            {
                return base.Bounds;
            }
            set
            {
                base.Bounds = value;
                _location = new Point((int)(value.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)), (int)(value.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)));
                _width = (int)(value.Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                _height = (int)(value.Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
            }
        }

        /// <summary>
        /// Reports unscaled values; setting it scales each part through Location, Width and Height.
        /// </summary>
        public new Rectangle Bounds
        {
            get
            {
                return new Rectangle(Location.X, Location.Y, Width, Height);
            }
            set
            {
                Location = value.Location;
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Write-only; the new icon appears on the next paint.
        /// </summary>
        public Icon ChangeIcon
        {
            set
            {
                _icon = value;
                this.Invalidate();
            }
        }
        public Bitmap ChangeBitmap
        {
            set
            {
                _image = value;
                this.Invalidate();
            }
        }



        //constructors
        public ImageButton(Bitmap bmp, int width, int height)
        {
            // Records the source image size; the Width and Height setters then scale the size and
            // replace the bitmap created here.
            _pressed = false;
            _image = bmp;
            _bitmap = new Bitmap(width, height);
            _imageWidth = bmp.Width;
            _imageHeight = bmp.Height;
            Width = width;
            Height = height;
        }

        public ImageButton(Icon icon, int width, int height)
        {
            _pressed = false;
            _icon = icon;
            _bitmap = new Bitmap(width, height);
            _imageWidth = icon.Width;
            _imageHeight = icon.Height;
            Width = width;
            Height = height;
        }


        protected override void OnPaintBackground(PaintEventArgs e)
        { }
        /// <summary>
        /// Both images may be drawn, the icon over the bitmap. Centring uses the unscaled Width and
        /// Height, so an 8-pixel image in a 24-wide button starts at x = 8.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            Color color = SystemColors.Control;
            if (_pressed)
                color = Color.FromArgb(128, 255, 255);
            g.Clear(color);
            if (_image != null)
            {
                int x = (Width - _image.Width) / 2;
                int y = (Height - _image.Height) / 2;
                BaseGlobals.DrawImage(g, _image, x, y, false);
            }
            if (_icon != null)
            {
                int x = (Width - _icon.Width) / 2;
                int y = (Height - _icon.Height) / 2;
                BaseGlobals.DrawIcon(g, _icon, x, y, false, true);
            }
            e.Graphics.DrawImage(_bitmap, 0, 0);
            g.Dispose();
        }

        /// <summary>
        /// Invalidate schedules the pressed look, while OnMouseUp repaints at once with Refresh;
        /// neither checks where the pointer is.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _pressed = true;
            base.OnMouseDown(e);
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _pressed = false;
            Refresh();
            base.OnMouseUp(e);
        }

    }

}
