/*
 * Holds an item's name, unscaled location, state and flags together with its image set. The
 * drawing code and the hit-rectangle code both turn State into a slot index and then shift it by
 * the whole part of BaseGlobals.ZoomFactor, so both follow the same slot rules.
 */
using System.Drawing;
namespace LorvoRa
{
    /// <summary>
    /// Entry in an image panel whose picture is chosen by State and zoom from a multi-image
    /// CALDAVIOBaseImage.
    /// </summary>
    public class ImagePanelItem
    {
        /// <summary>
        /// Leaves ItemImage unset, so it must be assigned before drawing, measuring or Dispose.
        /// </summary>
        public ImagePanelItem()
        {
            Initialize();
        }
        public ImagePanelItem(string name, CALDAVIOBaseImage image, Point location)
        {
            Initialize();
            if (name != null)
                Name = name;
            Location = location;
            ItemImage = image;
            // Only this constructor sets a mouse-down colour; the parameterless one keeps the
            // default.
            this.MouseDownRectColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// Disposes the image set along with the item.
        /// </summary>
        public void Dispose()
        {
            ItemImage.Dispose();
        }

        public string Name { get; set; }
        public Point Location { get; set; }
        public bool Clickable { get; set; }
        public bool Override { get; set; }
        public CALDAVIOBaseImage ItemImage { get; set; }
        public Color MouseDownRectColor { get; set; }
        public ItemState State { get; set; }
        public bool ShowClickRect { get; set; }

        public void Initialize()
        {
            Name = "TEXT";
            Location = new Point(4, 4);
        }

        /// <summary>
        /// Slots 0, 3 and 6 serve enabled, disabled and mousedown, and a slot past MaxIndex falls
        /// back to 0. Adding (int)ZoomFactor - 1 picks the zoom variant: disabled at zoom 2 gives
        /// slot 4, while zoom 1.5 truncates to an offset of 0.
        /// </summary>
        public void DrawImage(Graphics g)
        {
            int index = 0;
            switch (State)
            {
                case ItemState.enabled:
                    index = 0;
                    break;
                case ItemState.disabled:
                    index = 3;
                    break;
                case ItemState.mousedown:
                    index = 6;
                    break;
                case ItemState.hidden:
                    return;// dont draw it
            }
            if (index > ItemImage.MaxIndex)
                index = 0;
            index += (int)BaseGlobals.ZoomFactor - 1;
            Point loc = BaseGlobals.MultiAdjust(Location, true, true, false);
            ItemImage.DrawImage(index, g, loc);
        }

        public void DrawRectangle(Graphics g, Color color)
        {
            g.DrawRectangle(new Pen(color), this.GetImageRect());
        }

        /// <summary>
        /// Repeats DrawImage's index choice, but a hidden item is measured at slot 0 instead of
        /// being skipped. Each coordinate is scaled by MultiAdjust, and the size comes from the
        /// chosen image.
        /// </summary>
        public Rectangle GetImageRect()
        {
            int index = 0;
            
            switch (State)
            {
                case ItemState.enabled:
                    index = 0;
                    break;
                case ItemState.disabled:
                    index = 3;
                    break;
                case ItemState.mousedown:
                    index = 6;
                    break;
            }
            if (index > ItemImage.MaxIndex)
                index = 0;
            index += (int)BaseGlobals.ZoomFactor - 1;
            return new Rectangle(BaseGlobals.MultiAdjust(Location.X, true, true), BaseGlobals.MultiAdjust(Location.Y, true, true), ItemImage.GetImageSize(index).Width, ItemImage.GetImageSize(index).Height);
        }


    }
}
