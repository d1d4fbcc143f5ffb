using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    #region CALDAVIOBaseTabPage - a tab page that keeps labels
    /// <summary>
    /// A tab page with the label collection forms and dialogs have: the owner draws the labels in
    /// the page's Paint event and forwards label mouse events here, which mark the labels with
    /// that UID pressed until the mouse goes up.
    /// </summary>
    public class CALDAVIOBaseTabPage : TabPage
    {
        protected CALDAVIOBaseLabelCollection _labels = new CALDAVIOBaseLabelCollection();

        public CALDAVIOBaseTabPage()
        {
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public void AddLabel(CALDAVIOBaseLabel label)
        {
            _labels.Add(label);
        }

        public void RemoveAllLabels()
        {
            _labels.RemoveAll();
        }

        public void LabelMouseDown(MouseEventArgs e, int uID)
        {
            _labels.LabelMouseDown(e, uID);
            Invalidate();
        }

        public void LabelMouseUp(MouseEventArgs e, int uID)
        {
            _labels.LabelMouseUp(e, uID);
            Invalidate();
        }
    }
    #endregion
}
