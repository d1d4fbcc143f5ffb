/*
 * A small square button control that shows a compass icon, turns yellow while the left mouse
 * button is held on it and raises CompassBtnClicked when that button is released. The constructor
 * loads the icon and wires both mouse handlers, which repaint the icon straight away through
 * CreateGraphics.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using LorvoRa;
using System.Reflection;

namespace SSMHDJobs
{
  public class CompassBtnCtrl : Control
  {
    public CompassBtnCtrl()
    {
      BackColor = Color.FromArgb(213, 196, 98);
      Width = BaseGlobals.MultiAdjust(22, true, true);
      Height = BaseGlobals.MultiAdjust(22, true, true);
      // The name must match an embedded resource exactly; an unknown name makes
      // GetManifestResourceStream return null.
      System.IO.Stream imgStrm = Assembly.GetExecutingAssembly().GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.tinyCompass.ico");
      _compassIcon = new Icon(imgStrm, 20, 20);
      MouseDown += new MouseEventHandler(CompassBtnMouseDown);
      MouseUp += new MouseEventHandler(CompassBtnMouseUp);
    }
    public delegate void CompassBtnEvent(Object sender);
    public event CompassBtnEvent CompassBtnClicked;

    private Icon _compassIcon;
    protected override void OnPaint(PaintEventArgs e)
    {
      BaseGlobals.DrawIcon(e.Graphics, _compassIcon, 1, 1, false, true);
    }
    private void CompassBtnMouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        Graphics g = CreateGraphics();
        BackColor = Color.Yellow;
        BaseGlobals.DrawIcon(g, _compassIcon, 1, 1, false, true);
        g.Dispose();
      }
    }
    private void CompassBtnMouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        Graphics g = CreateGraphics();
        BackColor = Color.FromArgb(213, 196, 98);
        BaseGlobals.DrawIcon(g, _compassIcon, 1, 1, false, true);
        g.Dispose();
        // Raised after the colour is restored, on each left-button release that follows a press on
        // this button.
        if (CompassBtnClicked != null)
          CompassBtnClicked(this);
      }
    }
  }
}
