/*
 * A data menu panel that shows a Data caption and picture, five clickable portal images down its
 * right side and five sub-panels, each paired with one portal. Pressing either half of a pair
 * highlights the other: a portal press sets the sub-panel's State to MOUSE_DOWN, so OnPaint draws
 * their connecting line gold, and a sub-panel press switches the portal image to its pressed
 * state. Clicking either half raises PortalClick with the portal's name and position, so listeners
 * handle both routes alike.
 */
using System;
using LorvoRa;
using SSMHDLanguage;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;
using HDProtocol;

namespace SSMHDJobs
{
  public class DataMenuPanel : TextImagePanel
  {
    /// <summary>
    /// Raised with a portal name and its position in the order the portals are added (Portal3 0,
    /// Portal10 1, Portal4 2, Portal5 3, Portal6 4), whether the portal image or its sub-panel was
    /// clicked.
    /// </summary>
    public event PanelImageItemEvent PortalClick;

    /// <summary>
    /// Pairing repeated in every handler and in OnPaint: definitions with Portal3, verification
    /// with Portal10, storage with Portal4, download with Portal5, push with Portal6.
    /// </summary>
    private DefinitionsPanel _definitionsPanel;
    private StoragePanel _storagePanel;
    private DownloadPanel _downloadPanel;
    private PushPanel _pushPanel;
    private IntervalDataPanel _verificationPanel;

    public DataMenuPanel()
    : base()
		{
      UseRefPt = true;
      Rect = new Rectangle(9, 6, 218, 258);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85, 85, 85);
			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.AbsoluteCenter;
			ShowBackgroundImage = true;
      Clickable = true;
      StringPanelItem stringItem = new StringPanelItem(new CALDAVIOBaseLabel{
        Text = SSMHDStrings.STR("Data"),
        TextFont = new Font("Tahoma", 8, FontStyle.Bold),
        TextRect = new Rectangle(13, 6, 80, 16),
        ShowDots = true,
        TextAlign = CALDAVIOBaseLabel.Alignment.MIDDLE_LEFT
      }, Color.White, Color.White, Color.White);
      AddString(stringItem);
      // The sub-panel handlers address the portals as Images[1] to Images[5], which relies on this
      // picture being added first and the portals following in order.
      ArrayList imgFilesS = new ArrayList();
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DataSmallS.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DataSmallM.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DataSmallL.png");
      ImagePanelItem imageItem = new ImagePanelItem("DataSmall", new CALDAVIOBaseImage(imgFilesS), new Point(14, 23));
      AddImage(imageItem);

      // All five portals share one nine-name list and stand at x 200, 16 pixels apart from y 175
      // to y 239.
      imgFilesS = new ArrayList();
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalS.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalM.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalL.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalS.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalM.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalL.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");
      ImagePanelItem item = new ImagePanelItem("Portal3", new CALDAVIOBaseImage(imgFilesS), new Point(200, 175));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal10", new CALDAVIOBaseImage(imgFilesS), new Point(200, 191));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal4", new CALDAVIOBaseImage(imgFilesS), new Point(200, 207));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal5", new CALDAVIOBaseImage(imgFilesS), new Point(200, 223));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal6", new CALDAVIOBaseImage(imgFilesS), new Point(200, 239));
      item.Clickable = true;
      AddImage(item);

      // Mouse down and up from every sub-panel go to shared handlers that tell them apart by
      // sender; each PanelClick goes to its own handler, which supplies the portal name and index.
      _definitionsPanel = new DefinitionsPanel();
      _definitionsPanel.MouseDown +=new MouseEventHandler(SubPanelMouseDown);
      _definitionsPanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
      _definitionsPanel.PanelClick += new PanelEvent(DefinitionsPanelClick);
      Controls.Add(_definitionsPanel);
      _storagePanel = new StoragePanel();
      _storagePanel.MouseDown += new MouseEventHandler(SubPanelMouseDown);
      _storagePanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
      _storagePanel.PanelClick += new PanelEvent(StoragePanelClick);
      Controls.Add(_storagePanel);
      _downloadPanel = new DownloadPanel();
      _downloadPanel.MouseDown += new MouseEventHandler(SubPanelMouseDown);
      _downloadPanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
      _downloadPanel.PanelClick += new PanelEvent(DownloadPanelClick);
      Controls.Add(_downloadPanel);
      _pushPanel = new PushPanel();
      _pushPanel.MouseDown += new MouseEventHandler(SubPanelMouseDown);
      _pushPanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
      _pushPanel.PanelClick += new PanelEvent(PushPanelClick);
      Controls.Add(_pushPanel);
      _verificationPanel = new IntervalDataPanel();
      _verificationPanel.MouseDown += new MouseEventHandler(SubPanelMouseDown);
      _verificationPanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
      _verificationPanel.PanelClick += new PanelEvent(VerificationPanelClick);
      Controls.Add(_verificationPanel);
      // Portal images drive the pairing from the other side: press and release set sub-panel
      // states, and a click is forwarded as PortalClick.
      PanelImageItemMouseDown += new PanelImageItemEvent(DataImageItemMouseDown);
      PanelImageItemMouseUp += new PanelImageItemEvent(DataImageItemMouseUp);
      PanelImageItemClick += new PanelImageItemEvent(DataImageItemClicked);
		}
		/// <summary>
		/// Empty so nothing is painted directly on screen; the background is painted into the
		/// bitmap in OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// ******** create bitmap
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs new_e = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(new_e);
			base.OnPaint(new_e);
      // Each line runs from a sub-panel to its portal and is gold only while that sub-panel is
      // MOUSE_DOWN; the vertical line at x 204 ends at y 174, just above Portal3 at y 175.
      Color c = Color.Gray;
      if (_definitionsPanel.State == PanelState.MOUSE_DOWN)
        c = Color.Gold;
      BaseGlobals.DrawLine(g, c, new Line(new FPoint(204, 53), new FPoint(204, 174)), true, true);
      c = Color.Gray;
      // The verification line has two segments, down x 175 and then diagonally to (201, 192),
      // beside Portal10 at y 191; both share one colour.
      if (_verificationPanel.State == PanelState.MOUSE_DOWN)
        c = Color.Gold;
      BaseGlobals.DrawLine(g, c, new Line(new FPoint(175, 100), new FPoint(175, 165)), true, true);
      BaseGlobals.DrawLine(g, c, new Line(new FPoint(175, 166), new FPoint(201, 192)), true, true);
      c = Color.Gray;
      // The storage line ends at (201, 209), beside Portal4 at y 207.
      if (_storagePanel.State == PanelState.MOUSE_DOWN)
        c = Color.Gold;
      BaseGlobals.DrawLine(g, c, new Line(new FPoint(135, 143), new FPoint(201, 209)), true, true);
      c = Color.Gray;
      // The download line runs flat along y 185, then diagonally to (201, 224), beside Portal5 at
      // y 223.
      if (_downloadPanel.State == PanelState.MOUSE_DOWN)
        c = Color.Gold;
      // 132,185 ... 162,185
      BaseGlobals.DrawLine(g, c, new Line(new FPoint(132, 185), new FPoint(162, 185)), true, true);
      BaseGlobals.DrawLine(g, c, new Line(new FPoint(162, 185), new FPoint(201, 224)), true, true);
      // The push line is horizontal at y 243 and stops at x 199, beside Portal6 at y 239.
      c = Color.Gray;
      if (_pushPanel.State == PanelState.MOUSE_DOWN)
        c = Color.Gold;
      BaseGlobals.DrawLine(g, c, new Line(new FPoint(167, 243), new FPoint(199, 243)), true, true);
			// ******** devolver
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
				e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
			g.Dispose();
		}
    /// <summary>
    /// Each of the five sub-panels is zoomed before the panel's own base zoom; a new sub-panel
    /// needs its own call here.
    /// </summary>
    public override void Zoom()
    {
      _definitionsPanel.Zoom();
      _storagePanel.Zoom();
      _downloadPanel.Zoom();
      _pushPanel.Zoom();
      _verificationPanel.Zoom();
      base.Zoom();
    }
    /// <summary>
    /// Marks the paired sub-panel MOUSE_DOWN and repaints at once with Refresh, so the line is gold
    /// while the button is held; names without "Portal", such as "DataSmall", cause no repaint.
    /// </summary>
    private void DataImageItemMouseDown(string name, int index)
    {
      bool redraw = false;
      if (name.IndexOf("Portal") >= 0)
      {
        if (name == "Portal3")
        {
          redraw = true;
          _definitionsPanel.State = PanelState.MOUSE_DOWN;
        }
        if (name == "Portal4")
        {
          redraw = true;
          _storagePanel.State = PanelState.MOUSE_DOWN;
        }
        if (name == "Portal5")
        {
          redraw = true;
          _downloadPanel.State = PanelState.MOUSE_DOWN;
        }
        if (name == "Portal6")
        {
          redraw = true;
          _pushPanel.State = PanelState.MOUSE_DOWN;
        }
        if (name == "Portal10")
        {
          redraw = true;
          _verificationPanel.State = PanelState.MOUSE_DOWN;
        }
      }
      if (redraw)
        Refresh();
    }
    /// <summary>
    /// Returns the paired sub-panel to NORMAL and invalidates it and this panel so the line turns
    /// gray again; unlike mouse down, the repaint is queued rather than immediate.
    /// </summary>
    private void DataImageItemMouseUp(string name, int index)
    {
      if (name.IndexOf("Portal") >= 0)
      {
        if (name == "Portal3")
        {
          _definitionsPanel.State = PanelState.NORMAL;
          _definitionsPanel.Invalidate();
        }
        if (name == "Portal4")
        {
          _storagePanel.State = PanelState.NORMAL;
          _storagePanel.Invalidate();
        }
        if (name == "Portal5")
        {
          _downloadPanel.State = PanelState.NORMAL;
          _downloadPanel.Invalidate();
        }
        if (name == "Portal6")
        {
          _pushPanel.State = PanelState.NORMAL;
          _pushPanel.Invalidate();
        }
        if (name == "Portal10")
        {
          _verificationPanel.State = PanelState.NORMAL;
          _verificationPanel.Invalidate();
        }
        Invalidate();
      }
    }
		/// <summary>
		/// A null MouseEventArgs counts as a left-button release in SubPanelMouseUp, so the Portal3
		/// image is reset before PortalClick is raised with index 0.
		/// </summary>
		private void DefinitionsPanelClick(object sender, Point p)
		{
      SubPanelMouseUp(sender, null);
      DataImageItemClicked("Portal3", 0);
    }
		private void StoragePanelClick(object sender, Point p)
		{
      SubPanelMouseUp(sender, null);
      DataImageItemClicked("Portal4", 2);
		}
		private void DownloadPanelClick(object sender, Point p)
		{
      SubPanelMouseUp(sender, null);
      DataImageItemClicked("Portal5", 3);
		}
		private void PushPanelClick(object sender, Point p)
		{
      SubPanelMouseUp(sender, null);
      DataImageItemClicked("Portal6", 4);
		}
		private void VerificationPanelClick(object sender, Point p)
		{
      SubPanelMouseUp(sender, null);
      DataImageItemClicked("Portal10", 1);
		}
    /// <summary>
    /// Shared by portal image clicks and sub-panel clicks; only names containing "Portal" are
    /// forwarded, and nothing happens without a PortalClick subscriber.
    /// </summary>
    private void DataImageItemClicked(string name, int index)
    {
      if (name.IndexOf("Portal") >= 0)
      {
        if (PortalClick != null)
          PortalClick(name, index);
      }
    }
    /// <summary>
    /// A non-left press goes to this panel's base OnMouseDown and changes no image; a left press,
    /// or a null argument, switches the paired portal image to MOUSE_DOWN and repaints at once.
    /// </summary>
    private void SubPanelMouseDown(object sender, MouseEventArgs e)
    {
      if (e != null && e.Button != MouseButtons.Left)
      {
        base.OnMouseDown(e);
        return;
      }
      if (sender == _definitionsPanel)
      {
        // The storage panel maps to Images[3], Portal4, and the verification panel to Images[2],
        // Portal10, following the order the portals were added.
        ImagePanelItem item = (ImagePanelItem)Images[1];
        item.State = ItemState.MOUSE_DOWN;
        Images[1] = item;
        Refresh();
      }
      if (sender == _storagePanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[3];
        item.State = ItemState.MOUSE_DOWN;
        Images[3] = item;
        Refresh();
      }
      if (sender == _downloadPanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[4];
        item.State = ItemState.MOUSE_DOWN;
        Images[4] = item;
        Refresh();
      }
      if (sender == _pushPanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[5];
        item.State = ItemState.MOUSE_DOWN;
        Images[5] = item;
        Refresh();
      }
      if (sender == _verificationPanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[2];
        item.State = ItemState.MOUSE_DOWN;
        Images[2] = item;
        Refresh();
      }
    }
    /// <summary>
    /// Reverses SubPanelMouseDown with a queued repaint; a non-left release is ignored, while the
    /// null argument passed by the click handlers is handled as a left release.
    /// </summary>
    private void SubPanelMouseUp(object sender, MouseEventArgs e)
    {
      if (e != null && e.Button != MouseButtons.Left)
        return;
      if (sender == _definitionsPanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[1];
        item.State = ItemState.NORMAL;
        Images[1] = item;
        Invalidate();
      }
      if (sender == _storagePanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[3];
        item.State = ItemState.NORMAL;
        Images[3] = item;
        Invalidate();
      }
      if (sender == _downloadPanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[4];
        item.State = ItemState.NORMAL;
        Images[4] = item;
        Invalidate();
      }
      if (sender == _pushPanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[5];
        item.State = ItemState.NORMAL;
        Images[5] = item;
        Invalidate();
      }
      if (sender == _verificationPanel)
      {
        ImagePanelItem item = (ImagePanelItem)Images[2];
        item.State = ItemState.NORMAL;
        Images[2] = item;
        Invalidate();
      }
    }
  }
}
