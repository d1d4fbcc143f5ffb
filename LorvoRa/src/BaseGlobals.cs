using System;
using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// Settings shared by every window of the library, and the scaling helpers.
    /// Coordinates in callers are design units (u) of the 240x320 base window;
    /// device pixels (px) = u x ZoomFactor x DpiFactor. With borderScaling the
    /// ReferencePt (the frame's side border and title bar) is added to x,y before scaling.
    /// The MultiAdjust forms are also extension methods (212.MultiAdjust(), rect.MultiAdjust(...)).
    /// </summary>
    public static class BaseGlobals
    {
        #region Properties
        /// <summary>Zoom chosen by the user: 1, 2 or 3 (S/M/L images use (int)ZoomFactor - 1).</summary>
        public static double ZoomFactor { get; set; } = 1;
        /// <summary>Screen DPI / 96.</summary>
        public static double DpiFactor { get; set; } = 1;
        /// <summary>True on the desktop framework, false on the compact framework.</summary>
        public static bool FullFramework { get; set; } = true;
        /// <summary>Offset (u) of a BaseForm's client origin inside its self-drawn frame: X = side border, Y = title bar.</summary>
        public static Point ReferencePt { get; set; } = new Point(2, 18);
        #endregion

        /// <summary>Reads the screen DPI. Called once before any scaling.</summary>
        public static void InitBaseGlobals()
        {
            FullFramework = Environment.OSVersion.Platform != PlatformID.WinCE;
            try
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    DpiFactor = g.DpiX > 0 ? g.DpiX / 96.0 : 1.0;
                }
            }
            catch (Exception)
            {
                DpiFactor = 1.0;
            }
            if (ZoomFactor < 1)
                ZoomFactor = 1;
        }

        #region Scaling
        private static double Factor(bool clientRes, bool graphicsScaling)
        {
            double f = 1.0;
            if (clientRes) f *= DpiFactor;
            if (graphicsScaling) f *= ZoomFactor;
            return f;
        }

        private static int Scale(double v, bool clientRes, bool graphicsScaling)
        {
            return (int)Math.Round(v * Factor(clientRes, graphicsScaling), MidpointRounding.AwayFromZero);
        }

        public static int MultiAdjust(this int v, bool clientRes = true, bool graphicsScaling = true)
        {
            return Scale(v, clientRes, graphicsScaling);
        }

        public static Point MultiAdjust(int x, int y, bool clientRes = true, bool graphicsScaling = true, bool borderScaling = false)
        {
            if (borderScaling)
            {
                x += ReferencePt.X;
                y += ReferencePt.Y;
            }
            return new Point(Scale(x, clientRes, graphicsScaling), Scale(y, clientRes, graphicsScaling));
        }

        public static Point MultiAdjust(this Point p, bool clientRes = true, bool graphicsScaling = true, bool borderScaling = false)
        {
            return MultiAdjust(p.X, p.Y, clientRes, graphicsScaling, borderScaling);
        }

        public static Rectangle MultiAdjust(int x, int y, int width, int height, bool clientRes = true, bool graphicsScaling = true, bool borderScaling = false)
        {
            Point p = MultiAdjust(x, y, clientRes, graphicsScaling, borderScaling);
            return new Rectangle(p.X, p.Y, Scale(width, clientRes, graphicsScaling), Scale(height, clientRes, graphicsScaling));
        }

        public static Rectangle MultiAdjust(this Rectangle r, bool clientRes = true, bool graphicsScaling = true, bool borderScaling = false)
        {
            return MultiAdjust(r.X, r.Y, r.Width, r.Height, clientRes, graphicsScaling, borderScaling);
        }

        public static Font MultiAdjust(this Font font, bool clientRes = true, bool graphicsScaling = true)
        {
            return new Font(font.FontFamily, (float)(font.Size * Factor(clientRes, graphicsScaling)), font.Style, font.Unit);
        }

        public static Font MultiAdjust(string family, double size, FontStyle style, bool clientRes = true, bool graphicsScaling = true)
        {
            return new Font(family, (float)(size * Factor(clientRes, graphicsScaling)), style);
        }

        /// <summary>Device-pixel form of a u value at the current zoom (same factor as MultiAdjust(v,true,true)).</summary>
        public static int Zoom(int v)
        {
            return MultiAdjust(v, true, true);
        }

        public static Point Zoom(Point p)
        {
            return MultiAdjust(p.X, p.Y, true, true, false);
        }

        public static Rectangle Zoom(int x, int y, int width, int height)
        {
            return MultiAdjust(x, y, width, height, true, true, false);
        }

        /// <summary>Location (u, with ReferencePt added) of a control placed at x,y (u) in a form's client area; IconButton.Location zooms it.</summary>
        public static Point RefPtAdjust(int x, int y)
        {
            return MultiAdjust(x, y, false, false, true);
        }
        #endregion

        #region Drawing (coordinates in u, scaled here; the last bool adds ReferencePt)
        private static Font ScaledFont(Font font)
        {
            return new Font(font.FontFamily, (float)(font.Size * Factor(true, true)), font.Style, font.Unit);
        }

        public static void DrawString(Graphics g, string s, Font font, Color color, int x, int y, bool graphicsScaling)
        {
            Point p = MultiAdjust(x, y, true, true, graphicsScaling);
            using (Font f = ScaledFont(font))
            using (SolidBrush b = new SolidBrush(color))
                g.DrawString(s, f, b, p.X, p.Y);
        }

        public static void DrawString(Graphics g, string s, Font font, Color color, int x, int y, StringFormat format, bool graphicsScaling)
        {
            Point p = MultiAdjust(x, y, true, true, graphicsScaling);
            using (Font f = ScaledFont(font))
            using (SolidBrush b = new SolidBrush(color))
                g.DrawString(s, f, b, p.X, p.Y, format);
        }

        public static void DrawString(Graphics g, string s, float size, Color color, int x, int y, bool graphicsScaling)
        {
            using (Font font = new Font("Tahoma", size, FontStyle.Regular))
                DrawString(g, s, font, color, x, y, graphicsScaling);
        }

        public static void FillRectangle(Graphics g, Color color, int x, int y, int width, int height, bool graphicsScaling = false)
        {
            using (SolidBrush b = new SolidBrush(color))
                g.FillRectangle(b, MultiAdjust(x, y, width, height, true, true, graphicsScaling));
        }

        public static void FillRectangle(Graphics g, Color color, Rectangle r, bool graphicsScaling = false)
        {
            FillRectangle(g, color, r.X, r.Y, r.Width, r.Height, graphicsScaling);
        }

        public static void DrawRectangle(Graphics g, Color color, int x, int y, int width, int height, bool graphicsScaling = false)
        {
            using (Pen pen = new Pen(color))
                g.DrawRectangle(pen, MultiAdjust(x, y, width, height, true, true, graphicsScaling));
        }

        public static void DrawRectangle(Graphics g, Color color, Rectangle r, bool graphicsScaling = false)
        {
            DrawRectangle(g, color, r.X, r.Y, r.Width, r.Height, graphicsScaling);
        }

        public static void DrawLine(Graphics g, Color color, int x1, int y1, int x2, int y2, bool graphicsScaling = false)
        {
            using (Pen pen = new Pen(color))
                g.DrawLine(pen, MultiAdjust(x1, y1, true, true, graphicsScaling), MultiAdjust(x2, y2, true, true, graphicsScaling));
        }

        public static void DrawLine(Graphics g, Color color, Line line, bool clientRes, bool graphicsScaling, bool borderScaling = false)
        {
            using (Pen pen = new Pen(color))
                g.DrawLine(pen, MultiAdjust(line.Start.X, line.Start.Y, clientRes, graphicsScaling, borderScaling),
                    MultiAdjust(line.End.X, line.End.Y, clientRes, graphicsScaling, borderScaling));
        }

        public static void FillPolygon(Graphics g, Color color, Point[] points, bool graphicsScaling = false)
        {
            Point[] pts = new Point[points.Length];
            for (int i = 0; i < points.Length; i++)
                pts[i] = MultiAdjust(points[i].X, points[i].Y, true, true, graphicsScaling);
            using (SolidBrush b = new SolidBrush(color))
                g.FillPolygon(b, pts);
        }

        /// <summary>Draws an icon at x,y (u). scaleIcon stretches it by the zoom; false draws it at its own size.</summary>
        public static void DrawIcon(Graphics g, Icon icon, int x, int y, bool refPt, bool scaleIcon)
        {
            if (icon == null)
                return;
            Point p = MultiAdjust(x, y, true, true, refPt);
            if (scaleIcon)
                g.DrawIcon(icon, new Rectangle(p.X, p.Y, MultiAdjust(icon.Width, true, true), MultiAdjust(icon.Height, true, true)));
            else
                g.DrawIcon(icon, p.X, p.Y);
        }

        /// <summary>Draws a bitmap at x,y (u), at its own pixel size.</summary>
        public static void DrawImage(Graphics g, Bitmap image, int x, int y, bool refPt)
        {
            if (image == null)
                return;
            Point p = MultiAdjust(x, y, true, true, refPt);
            g.DrawImage(image, p.X, p.Y, image.Width, image.Height);
        }
        #endregion
    }
}
