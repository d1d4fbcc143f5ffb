/*
 * Builds a clickable tile with a hatched background, a right-aligned "Power" caption and a power
 * image chosen from three sizes. It is painted into an off-screen bitmap, and only the invalidated
 * area is copied to the screen.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using LorvoRa;

using SSMHDLanguage;

namespace SSMHDJobs
{
	public class PowerPanel : LorvoRa.TextImagePanel
	{
		public PowerPanel()
			: base()
		{
			Rect = new Rectangle(60, 184, 98, 54);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85, 85, 85);
			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.HACHURE;
			ShowBackgroundImage = true;
			// Fill shown while the tile is pressed.
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			Clickable = true;

			CALDAVIOBaseLabel label = new CALDAVIOBaseLabel() { Text = SSMHDStrings.STR("Power"), TextFont = new Font("Tahoma", 8, FontStyle.Bold), TextRect = new Rectangle(2, 34, 92, 16), ShowDots = true, TextAlign = CALDAVIOBaseLabel.Alignment.RIGHT_MIDDLE };
			StringPanelItem stringItem = new StringPanelItem(label, Color.White, Color.White, Color.Black);
			AddString(stringItem);

			ArrayList imgs = new ArrayList();
			imgs.Add("SSMHDJobs.ToolsJob.Graphics.PowerS.png");
			imgs.Add("SSMHDJobs.ToolsJob.Graphics.PowerM.png");
			imgs.Add("SSMHDJobs.ToolsJob.Graphics.PowerL.png");
			// Three image sizes are given so CALDAVIOBaseImage can choose one; their order is small,
			// medium, large.
			ImagePanelItem imageItem = new ImagePanelItem("Power", new CALDAVIOBaseImage(imgs), new Point(34, 2));
			AddImage(imageItem);
		}

		/// <summary>
		/// Left empty; the background is drawn into `_bitmap` by `OnPaint`.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g				=	Graphics.FromImage(_bitmap);
			PaintEventArgs pea		=	new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(pea);
			base.OnPaint(pea);
			
			// Copies only the clip rectangle, at its own position, from `_bitmap` to the screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}
	}
}
