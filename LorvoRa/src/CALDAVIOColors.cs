/*
 * Holds the palette the controls paint with as public static fields that are not read-only;
 * controls read them at paint time, so a colour reassigned here shows on the next repaint.
 */
using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// The library's colour palette.
    /// </summary>
    public static class CALDAVIOColors
    {
        public static Color _FormBackground = Color.FromArgb(64, 64, 64);
        /// <summary>
        /// Same RGB as _ObdelinGold, but a separate field, so reassigning one leaves the other as
        /// it is.
        /// </summary>
        public static Color _HomepageZoomControlSelectedFill = Color.FromArgb(234, 171, 0);
        public static Color _HomepageZoomControlUnselectedBorder = Color.FromArgb(153, 153, 153);
        public static Color _HomepageZoomControlUnselectedFill = Color.FromArgb(51, 51, 51);
        public static Color _Obdelin20Gray = Color.FromArgb(204, 204, 204);
        /// <summary>
        /// The controls use this for their borders, and for text and arrows while disabled.
        /// </summary>
        public static Color _Obdelin60Gray = Color.FromArgb(102, 102, 102);
        public static Color _Obdelin80Gray = Color.FromArgb(51, 51, 51);
        public static Color _ObdelinGold = Color.FromArgb(234, 171, 0);
    }
}
