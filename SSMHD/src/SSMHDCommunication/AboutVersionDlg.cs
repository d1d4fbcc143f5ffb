/*
 * Shows a fixed-size, non-draggable dialog centred on its parent that draws one message string in
 * bold Tahoma onto the shared _bitmap before the base paint runs.
 */
namespace SSMHDCommunication
{
	using LorvoRa;
	using System.Drawing;
	using System.Windows.Forms;

	public class AboutVersionDlg : BaseDlgBox
	{
		private Font _font;
		private string _message;

		public AboutVersionDlg(string message, string title, int width, int height, Form parent)
		{
			_font = BaseGlobals.MultiAdjust("Tahoma", 8.0, FontStyle.Bold, true, true);
			_message = message;
			base.Title = title;
			base.ShowTitleBar = true;
			base.Width = width;
			base.Height = height;
			base.DragAbility = DragState.DragNowhere;
			// Centres within the parent's size. For example, a 240x320 parent and a 200x100 dialog
			// give (20, 110).
			base.Location = new Point((parent.Width / 2) - (base.Width / 2), (parent.Height / 2) - (base.Height / 2));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			Brush brush = new SolidBrush(Color.Black);
			// Text offsets of 8 and 0x17 (23) are scaled with Zoom so the message sits below the
			// title bar at any zoom.
			int x = BaseGlobals.Zoom(8);
			int y = BaseGlobals.Zoom(0x17);
			g.DrawString(_message, _font, brush, (float) x, (float) y);
			base.OnPaint(e);
			g.Dispose();
		}
	}
}
