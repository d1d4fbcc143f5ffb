using System;
using System.Windows.Forms;

namespace LorvoRa
{
    #region CALDAVIOBaseTextBox - the library's text box
    /// <summary>
    /// A text box. DisplaySIP shows the compact framework's software keyboard while the box has
    /// the focus; on the desktop framework there is none, so it only records the wish.
    /// </summary>
    public class CALDAVIOBaseTextBox : TextBox
    {
        public CALDAVIOBaseTextBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>Show the software input panel while the box has the focus (compact framework).</summary>
        public bool DisplaySIP { get; set; }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (DisplaySIP && !BaseGlobals.FullFramework)
                BaseDlgBox.SipShowIM((int)BaseDlgBox.SIP_ShowSIP.SIPF_ON);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (DisplaySIP && !BaseGlobals.FullFramework)
                BaseDlgBox.SipShowIM((int)BaseDlgBox.SIP_ShowSIP.SIPF_OFF);
        }
    }
    #endregion
}
