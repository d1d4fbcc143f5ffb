using System;
using System.Windows.Forms;

namespace LorvoRa
{
    #region CALDAVIOBaseComboBox - the library's drop-down list
    /// <summary>
    /// A combo box. ReadOnly makes it a drop-down list (the text cannot be typed). Its
    /// SelectedIndexChanged and ComboBoxFocused events use the library's own delegate.
    /// </summary>
    public class CALDAVIOBaseComboBox : ComboBox
    {
        public delegate void CALDAVIOBaseComboEvent(object sender, EventArgs e);

        /// <summary>Raised when the selection changes, by the user or in code.</summary>
        public new event CALDAVIOBaseComboEvent SelectedIndexChanged;
        /// <summary>Raised when the box gets the focus.</summary>
        public event CALDAVIOBaseComboEvent ComboBoxFocused;

        public CALDAVIOBaseComboBox()
        {
            FlatStyle = FlatStyle.Flat;
        }

        /// <summary>True: pick from the list only (a drop-down list).</summary>
        public bool ReadOnly
        {
            get { return DropDownStyle == ComboBoxStyle.DropDownList; }
            set { DropDownStyle = value ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        public void AddItem(string item)
        {
            Items.Add(item);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (ComboBoxFocused != null)
                ComboBoxFocused(this, e);
        }
    }
    #endregion
}
