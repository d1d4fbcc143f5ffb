using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LorvoRa
{
    /// <summary>
    /// A list of embedded images, given by their full manifest resource names, ordered S, M, L
    /// for zoom 1, 2, 3 (and per state: enabled, disabled, mouse down). The resources are looked
    /// up in the assembly that created the image. The images are pre-rendered per zoom, so they
    /// are drawn at their own pixel size.
    /// </summary>
    public class CALDAVIOBaseImage
    {
        private Bitmap[] _images;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CALDAVIOBaseImage(ArrayList resourceNames)
        {
            Assembly caller = Assembly.GetCallingAssembly();
            _images = new Bitmap[resourceNames.Count];
            for (int i = 0; i < resourceNames.Count; i++)
                _images[i] = Load(caller, (string)resourceNames[i]);
        }

        private static Bitmap Load(Assembly caller, string name)
        {
            Stream s = caller.GetManifestResourceStream(name);
            if (s == null)
            {
                // Not in the creating assembly: try the others loaded.
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try { s = a.GetManifestResourceStream(name); } catch (Exception) { s = null; }
                    if (s != null)
                        break;
                }
            }
            if (s == null)
                return null;
            using (s)
            {
                using (Bitmap b = new Bitmap(s))
                    return new Bitmap(b);
            }
        }

        /// <summary>The highest image index.</summary>
        public int MaxIndex { get { return _images.Length - 1; } }

        /// <summary>Pixel size of the image at index (empty when it could not be loaded).</summary>
        public Size GetImageSize(int index)
        {
            Bitmap b = Get(index);
            return b == null ? Size.Empty : b.Size;
        }

        /// <summary>Draws the image at index with its upper-left corner at p (px).</summary>
        public void DrawImage(int index, Graphics g, Point p)
        {
            Bitmap b = Get(index);
            if (b != null)
                g.DrawImage(b, p.X, p.Y, b.Width, b.Height);
        }

        /// <summary>Draws the image for the current zoom at p (px).</summary>
        public void DrawImage(Graphics g, Point p)
        {
            DrawImage((int)BaseGlobals.ZoomFactor - 1, g, p);
        }

        private Bitmap Get(int index)
        {
            if (_images == null || index < 0 || index >= _images.Length)
                return null;
            return _images[index];
        }

        public void Dispose()
        {
            if (_images == null)
                return;
            foreach (Bitmap b in _images)
                if (b != null)
                    b.Dispose();
            _images = new Bitmap[0];
        }
    }
}
