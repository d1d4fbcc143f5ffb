using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// Borderless window that hosts a popup control (usually a BaseDlgBox) for BaseForm.CreatePopup.
    /// The window takes the size of the control.
    /// </summary>
    public class PopupForm : Form
    {
        private Control _popup;

        public PopupForm(Control popup, string title, Icon icon)
        {
            _popup = popup;
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = title ?? "";
            if (icon != null)
                Icon = icon;
            popup.Location = new Point(0, 0);
            ClientSize = popup.Size;
            Controls.Add(popup);
            popup.SizeChanged += (s, e) => ClientSize = _popup.Size;
        }

        /// <summary>The hosted control.</summary>
        public Control Popup { get { return _popup; } }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The control belongs to the caller, which may read its results and dispose it.
            Controls.Remove(_popup);
            base.OnFormClosed(e);
        }
    }
}
