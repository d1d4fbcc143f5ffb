namespace SSMHD
{
	using HDProtocol;
	using LorvoRa;
	using SSMHDCommunication;
	using SSMHDLanguage;
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;

	public class AboutDlgForm : BaseForm
	{
		private CALDAVIOBaseImage _background;

		public AboutDlgForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			this.Text = SSMHDStrings.STR("About ") + "CALDAVIO HD";
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			ArrayList list = new ArrayList();
			list.Add("SSMHD.AboutSb.png");
			list.Add("SSMHD.AboutMb.png");
			list.Add("SSMHD.AboutLb.png");
			base.UseBackgroundImage = true;
			// The three embedded resource names are handed over as one list, and the resulting
			// image is drawn at the scaled origin in OnPaint.
			this._background = new CALDAVIOBaseImage(list);
			base.Icon = new Icon(executingAssembly.GetManifestResourceStream("SSMHD.ssmhd.ico"));
			// The small icon reuses the same embedded .ico stream, with both sides set to 0x10
			// (16) pixels passed through MultiAdjust.
			this._iconCE = new Icon(executingAssembly.GetManifestResourceStream("SSMHD.ssmhd.ico"), BaseGlobals.MultiAdjust(0x10, true, true), BaseGlobals.MultiAdjust(0x10, true, true));
			base.ShowTitleBar = true;
			new Font("Tahoma", 8f, FontStyle.Bold);
			base.ActualLocation = pos;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// All drawing targets the off-screen _bitmap and is copied to the screen in one step
			// at the end; the Graphics made here is disposed after that copy.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs e2 = new PaintEventArgs(g, e.ClipRectangle);
			g.Clear(this.BackColor);
			// The base background and base paint are run against the bitmap's Graphics, so they
			// land underneath the image and text instead of on the screen.
			base.OnPaintBackground(e2);
			base.OnPaint(e2);
			this._background.DrawImage(g, BaseGlobals.MultiAdjust(0, 0, true, true, true));
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			// Every line is centred on x = 120. The y values are 0xa5 (165) for the version and
			// 200, 0xd5 (213) and 0xe2 (226) for the three notice lines.
			BaseGlobals.DrawString(g, "Copyright 2006-2022.  All rights reserved.", new Font("Veranda", 6f, FontStyle.Regular), Color.White, 120, 200, format, true);
			BaseGlobals.DrawString(g, "SmartSensor, Obdelin and the Obdelin", new Font("Veranda", 6f, FontStyle.Regular), Color.White, 120, 0xd5, format, true);
			BaseGlobals.DrawString(g, "logo are trademarks of Obdelin LLC.", new Font("Veranda", 6f, FontStyle.Regular), Color.White, 120, 0xe2, format, true);
			// Only Major and Minor of the build number are shown, so a build 3.2.x.y reads
			// "Version 3.2".
			BaseGlobals.DrawString(g, "Version " + HDDriver.CALDAVIOBuildNumber.Major + "." + HDDriver.CALDAVIOBuildNumber.Minor, new Font("Veranda", 7f, FontStyle.Regular), Color.White, 120, 0xa5, format, true);
			// Copies just the clip rectangle from the bitmap to the same position on screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		/// <summary>
		/// Left empty so the screen is not painted separately; OnPaint already covers the clip area
		/// from the bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
	}
}
