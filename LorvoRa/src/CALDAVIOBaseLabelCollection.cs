using System.Collections;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// The labels a form, dialog or tab page registered with AddLabel. Label mouse events
    /// forwarded here mark the labels with that UID pressed until the mouse goes up.
    /// </summary>
    public class CALDAVIOBaseLabelCollection
    {
        private ArrayList _labels = new ArrayList();

        public int Count { get { return _labels.Count; } }

        public CALDAVIOBaseLabel this[int index] { get { return (CALDAVIOBaseLabel)_labels[index]; } }

        public void Add(CALDAVIOBaseLabel label)
        {
            if (label != null && !_labels.Contains(label))
                _labels.Add(label);
        }

        public void Remove(CALDAVIOBaseLabel label)
        {
            _labels.Remove(label);
        }

        public void RemoveAll()
        {
            _labels.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _labels.GetEnumerator();
        }

        public void LabelMouseDown(MouseEventArgs e, int uID)
        {
            foreach (CALDAVIOBaseLabel l in _labels)
                if (l.UID == uID)
                    l.Pressed = true;
        }

        public void LabelMouseUp(MouseEventArgs e, int uID)
        {
            foreach (CALDAVIOBaseLabel l in _labels)
                if (l.UID == uID)
                    l.Pressed = false;
        }

        /// <summary>Draws every label; fix adds ReferencePt.</summary>
        public void OnDraw(System.Drawing.Graphics g, bool fix)
        {
            foreach (CALDAVIOBaseLabel l in _labels)
                l.OnDraw(g, fix);
        }
    }
}
