using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// Base of the jobs: a job opens its window next to the parent form and closes it again.
    /// </summary>
    public class BaseJob
    {
        /// <summary>The form the job was started from (the homepage).</summary>
        protected Form _parent;

        public BaseJob(ref Form parent)
        {
            _parent = parent;
        }

        /// <summary>Shows the job's window at pos; 1 when shown, 0 when it could not be loaded.</summary>
        public virtual int StartJob(Point pos)
        {
            return 0;
        }

        /// <summary>Closes the job's window.</summary>
        public virtual void QuitJob()
        {
        }
    }
}
