/*
 * Draws a sidebar window that shows, for each lane, either a presence LED image (window 1) or a
 * number (other windows), placed at vertical lane centers supplied by the caller. LaneCentersArr
 * must be set first: it sizes the previous-value arrays and resets them. The DataArr and
 * PresenceArr setters copy the incoming values and keep the last ones as previous. OnPaint renders
 * the lanes into _contentBmp and then hands off to base painting.
 */
#region ***********  Using  **********
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;
using System.Collections;
using System.Reflection;
using LorvoRa;
#endregion

namespace SSMHDJobs
{
  /// <summary>
  /// Sidebar showing lane presence LEDs or per-lane measurement values.
  /// </summary>
  public class VerificationSidebar : SideBarCtrl
  {
    #region Private Variables
    private int[] _laneCentersArr;
    private int[] _dataArr;
    private int[] _prevDataArr;
    private byte[] _presenceArr;
    private byte[] _prevPresenceArr;



    private Bitmap _redLED;
    private Bitmap _grayLED;
    #endregion

    #region OnInits
    /// <summary>
    /// ZoomFactor selects the S, M or L image, with 1, 2 and 3 mapping to list index 0, 1 and 2.
    /// The zoom must stay in that range to index the three-entry lists.
    /// </summary>
    public VerificationSidebar(int numWindows, string[] labels) :
      base(numWindows, labels)
    {
      for (int i = 0; i < numWindows; i++)
      {
        BackColors[i] = Color.White;
      }

      NumWindows = numWindows;
      int bmpIndex = (int)BaseGlobals.ZoomFactor - 1;
      
      ArrayList bmpArr = new ArrayList();
      Assembly assemb = Assembly.GetExecutingAssembly();

      #region Logo and LEDs
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.GrayLEDS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.GrayLEDM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.GrayLEDL.png");
      Stream resStream = assemb.GetManifestResourceStream((string)bmpArr[bmpIndex]);
      _redLED = new Bitmap(resStream);

      bmpArr.Clear();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RedLEDS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RedLEDM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RedLEDL.png");
      resStream = assemb.GetManifestResourceStream((string)bmpArr[bmpIndex]);
      _grayLED = new Bitmap(resStream);

      this.Font = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);
      #endregion

      
    }

    #endregion

    #region Properties
    /// <summary>
    /// The getter never returns null and reads an unset value as an empty array. The setter copies
    /// the input and resets the previous arrays to -1 for data and 0xFF for presence. Null or empty
    /// input leaves all three arrays null, which stops UpdateSidebarDisplay from drawing anything,
    /// while _dataArr and _presenceArr are kept.
    /// </summary>
    public int[] LaneCentersArr
    {
      get
      {
        if (_laneCentersArr == null)
        {
          _laneCentersArr = new int[0];
        }
        return _laneCentersArr;
      }
      set
      {
        _laneCentersArr = null;
        _prevDataArr = null;
        _prevPresenceArr = null;
        if (value != null && value.Length > 0)
        {
          _laneCentersArr = new int[value.Length];
          _prevDataArr = new int[value.Length];
          _prevPresenceArr = new byte[value.Length];

          for (int i = 0; i < value.Length; i++)
          {
            _laneCentersArr[i] = value[i];
            _prevDataArr[i] = -1;
            _prevPresenceArr[i] = 0xFF;
          }
        }
      }
    }

    public int[] DataArr
    {
      get
      {
        return _dataArr;
      }
      // Copies value; the old data, if any, becomes _prevDataArr.
      set
      {
        if (_dataArr != null)
        {
          _prevDataArr = new int[_dataArr.Length];
          _dataArr.CopyTo(_prevDataArr, 0);
        }
        _dataArr = new int[value.Length];
        value.CopyTo(_dataArr, 0);
      }

    }

    public byte[] PresenceArr
    {
      get
      {
        return _presenceArr;
      }
      // Null clears the current presence but keeps the previous copy; UpdateSidebarDisplay then
      // rebuilds an all-zero array.
      set
      {
        if (value == null)
        {
          _presenceArr = null;
        }
        else
        {
          if (_presenceArr != null)
          {
            _prevPresenceArr = new byte[_presenceArr.Length];
            _presenceArr.CopyTo(_prevPresenceArr, 0);
          }
          _presenceArr = new byte[value.Length];
          value.CopyTo(_presenceArr, 0);
        }
      }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// The font disposed here is the one assigned in the constructor, released together with both
    /// LED bitmaps.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        base.Dispose(disposing);
        _redLED.Dispose();
        _grayLED.Dispose();
        if (Font != null) { Font.Dispose(); }
      }
    }

    /// <summary>
    /// Only windows 1 to NumWindows - 1 are rendered here, each onto a new bitmap filled with
    /// BackColors[CurrentWindow - 1] before the lanes are drawn. base.OnPaint runs for every
    /// window.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (CurrentWindow > 0 && CurrentWindow < NumWindows)
      {
        _contentBmp = new Bitmap(_sidebarWidth, _sidebarHeight);
        Graphics g = Graphics.FromImage(_contentBmp);

        BaseGlobals.FillRectangle(g, BackColors[CurrentWindow - 1], 0, 0, _contentBmp.Width, _contentBmp.Height, false);

        UpdateSidebarDisplay(g);
        g.Dispose();
      }
      base.OnPaint(e);
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Window 1 draws one LED per lane and every other window draws numbers. Nothing is drawn until
    /// LaneCentersArr holds lanes.
    /// </summary>
    public void UpdateSidebarDisplay(Graphics g)
    {
      if (_laneCentersArr != null)
      {
        if (CurrentWindow == 1)
        {
          // _presenceArr can be null, for example, where user gets to this window immediately after choosing No change on the vehicle mode menu,
          // But the vehicles are still shown.  We dont have a _presenceArr in the SData record for this stage.
          if (_presenceArr == null)
          {
            _presenceArr = new byte[_laneCentersArr.Length];
            _prevPresenceArr = new byte[_laneCentersArr.Length];
            for (int i = 0; i < _laneCentersArr.Length; i++)
            {
              _presenceArr[i] = 0;
              _prevPresenceArr[i] = 0xFF;
            }
          }

          if ((_presenceArr != null) && (_prevPresenceArr != null))
          {
            // Lanes are walked forward for position but backward for presence. With 3 lanes, i=0
            // draws at _laneCentersArr[0] using _presenceArr[2].
            int laneInverseIndex = _laneCentersArr.Length;
            for (int i = 0; i < _laneCentersArr.Length; i++)
            {
              laneInverseIndex = laneInverseIndex - 1;

              int horizontalAdjust = -1;
              if (!LeftSide) { horizontalAdjust = -2; }
              Rectangle imgBound = new Rectangle(BaseGlobals.MultiAdjust(3 + horizontalAdjust, true, true),
                                                BaseGlobals.MultiAdjust((_laneCentersArr[i] + 2), true, true),
                                                 _grayLED.Width,
                                                 _grayLED.Height);

              ImageAttributes imgAttr = new ImageAttributes();
              // Pixels of exactly RGB(128,0,0) are drawn as transparent.
              imgAttr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

              // A presence byte of 0x01 draws the _grayLED bitmap, and 0 or any other value draws
              // _redLED. The all-zero array built above therefore draws _redLED for each lane.
              if (_presenceArr[laneInverseIndex] == 0x01)
              {
                g.DrawImage(_grayLED, imgBound, 0, 0, imgBound.Width, imgBound.Height, GraphicsUnit.Pixel, imgAttr);
              }
              else
              {
                g.DrawImage(_redLED, imgBound, 0, 0, imgBound.Width, imgBound.Height, GraphicsUnit.Pixel, imgAttr);
              }
              imgAttr.Dispose();
            }
          }
        }
        else
        {
          // _prevDataArr is only checked for null, so numbers appear once DataArr has been set and
          // LaneCentersArr or an earlier DataArr has created it.
          if (_dataArr != null && _prevDataArr != null)
          {
            Font reverseFont = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);

            // As with the LEDs, value i is drawn at the mirrored center
            // _laneCentersArr[laneInverseIndex], so _dataArr needs at least one entry per lane.
            // Values of zero or below are skipped.
            int laneInverseIndex = _laneCentersArr.Length;
            for (int i = 0; i < _laneCentersArr.Length; i++)
            {
              laneInverseIndex = laneInverseIndex - 1;

              if (_dataArr[i] > 0)
              {
                int tempDataVal = _dataArr[i];
                string data = tempDataVal.ToString();
                // Only the last four digits are shown: 12345 becomes "2345", and tempDataVal
                // becomes 2345.
                if (data.Length > 4)
                {
                  data = data.Substring(data.Length - 4, 4);
                  tempDataVal = Convert.ToInt32(data);
                }

                int reverseLeftMargin = (int)BaseGlobals.ZoomFactor - 2;

                // Four-digit text uses a 6 pt font and shorter text uses 8 pt; the font is
                // recreated only when the size has to change.
                if (data.Length > 3)
                {
                  if (reverseFont.Size != 6.0)
                  {
                    reverseFont.Dispose();
                    reverseFont = new System.Drawing.Font("Tahoma", 6, FontStyle.Bold);
                  }
                }
                else
                {
                  if (reverseFont.Size != 8.0)
                  {
                    reverseFont.Dispose();
                    reverseFont = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);
                  }
                }

                // On the right side, when BaseGlobals.FullFramework is false, values under 1000
                // start 2 further right than the ZoomFactor - 2 margin.
                if (!BaseGlobals.FullFramework)
                {
                  if (!LeftSide)
                  {
                    if (tempDataVal < 1000)
                    {
                      reverseLeftMargin += 2;
                    }
                  }
                }

                // On the left side the margin is measured instead, which ends the text near x=25.
                // For a measured width of 15.2, (int)(24 - 15.7) gives 8, and adding 1 gives a
                // margin of 9.
                if (LeftSide)
                {
                  //we need to measure for left side
                  SizeF reverseFontSize = g.MeasureString(data, reverseFont);
                  reverseLeftMargin = (int)(24.0 - (reverseFontSize.Width + 0.5));
                  reverseLeftMargin = 1 + reverseLeftMargin;
                }

                BaseGlobals.DrawString(g, data, reverseFont, Color.Black, reverseLeftMargin, _laneCentersArr[laneInverseIndex] + 1, false);
              }
            }

            reverseFont.Dispose();
          }
        }
      }
    }
    #endregion

  }
}
