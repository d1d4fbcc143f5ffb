namespace LorvoRa
{
    /// <summary>
    /// Kinds of message box, cast to the int style MessageDlg takes.
    /// </summary>
    public enum BoxType
    {
        Ok = 1,
        Question = 3,
        Warning = 4,
        Error = 5,
        Notice = 6
    }
}
