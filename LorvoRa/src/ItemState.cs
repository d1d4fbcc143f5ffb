namespace LorvoRa
{
    /// <summary>
    /// State of a panel item. The spellings callers use are aliases of one value each.
    /// </summary>
    public enum ItemState
    {
        enabled = 0, Enabled = 0, Normal = 0, NORMAL = 0,
        disabled = 1, Disabled = 1, DISABLED = 1,
        mousedown = 2, MouseDown = 2, MOUSE_DOWN = 2,
        hidden = 3,
        Selected = 4
    }
}
