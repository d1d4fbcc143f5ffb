namespace LorvoRa
{
    /// <summary>
    /// State of a TextImagePanel. The spellings callers use are aliases of one value each.
    /// </summary>
    public enum PanelState
    {
        Normal = 0, NORMAL = 0, Enabled = 0, enabled = 0,
        Disabled = 1, disabled = 1, DISABLED = 1,
        MouseDown = 2, MOUSE_DOWN = 2, mousedown = 2,
        Hover = 3, MouseOver = 3
    }
}
