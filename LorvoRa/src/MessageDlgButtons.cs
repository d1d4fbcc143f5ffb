namespace LorvoRa
{
    /// <summary>
    /// The button sets of a MessageDlg, as the int style its constructors take.
    /// </summary>
    public static class MessageDlgButtons
    {
        public const int Ok = MessageCtrl.STYLE_OK;
        public const int OK = MessageCtrl.STYLE_OK;
        public const int ok = MessageCtrl.STYLE_OK;
        public const int YesNo = MessageCtrl.STYLE_YESNO;
        public const int yesno = MessageCtrl.STYLE_YESNO;
        public const int OKCancel = MessageCtrl.STYLE_OKCANCEL;
        public const int ConfirmDeny = MessageCtrl.STYLE_CONFIRMDENY;
        public const int NoButtons = MessageCtrl.STYLE_NONE;
        public const int none = MessageCtrl.STYLE_NONE;
    }
}
