/*
 * Shows five toggle rows, for auto lanes, lane names, direction, compass and alignment, each with
 * an icon and a label describing the action a click would take given the settings passed to the
 * constructor. A left press inside a row records its index 0–4 and highlights that row. Releasing
 * inside the same row raises OptionsClicked with that index and closes the dialog, while releasing
 * elsewhere only removes the highlight. The dialog never flips its own flags, so icons and labels
 * are chosen once, in the constructor, and a changed setting needs a new dialog built with the new
 * values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SSMHDLanguage;
using LorvoRa;

namespace SSMHDJobs
{
    public class OptionsDlg : BaseDlgBox
    //************************************************************************
    {
        /// <summary>
        /// Icons for rows 0 to 4 in top-to-bottom order; each is loaded once in the constructor at
        /// the size matching the zoom factor.
        /// </summary>
        private Bitmap _button0;
        private Bitmap _button1;
        private Bitmap _button2;
        private Bitmap _button3;
        private Bitmap _button4;
        /// <summary>
        /// Index 0–4 of the row currently held down, or -1 when none is; OnPaint highlights the row
        /// it names, and OnMouseUp reads and resets it.
        /// </summary>
        private int _buttonPressed;
        /// <summary>
        /// Unlike the other four flags, this one is true when auto lanes are hidden, so its row
        /// shows the Show image and text when it is true.
        /// </summary>
        private bool _hideAutoLanes;
        private bool _showCompass;
        private bool _showNames;
        private bool _showDirection;
        private bool _showAlignment;

        /// <summary>
        /// Hit areas for the rows, also used as the highlight areas; each spans the icon cell and
        /// the label.
        /// </summary>
        private Rectangle _button0Rect;
        private Rectangle _button1Rect;
        private Rectangle _button2Rect;
        private Rectangle _button3Rect;
        private Rectangle _button4Rect;

        private CALDAVIOBaseLabel _label0;
        private CALDAVIOBaseLabel _label1;
        private CALDAVIOBaseLabel _label2;
        private CALDAVIOBaseLabel _label3;
        private CALDAVIOBaseLabel _label4;

        public OptionsDlg(bool hideAutoLanes, bool showNames, 
            bool showDirection, bool showCompass, bool showAlignment)
            : base()
        //------------------------------------------------------------------------
        {
            Width = BaseGlobals.MultiAdjust(151, true, true);
            Height = BaseGlobals.MultiAdjust(159, true, true);

            DragAbility = DragState.None;

            Assembly asm = Assembly.GetExecutingAssembly();

            _hideAutoLanes = hideAutoLanes;
            _showCompass = showCompass;
            _showNames = showNames;
            _showDirection = showDirection;
            _showAlignment = showAlignment;
          
            Stream st;
            // Same selection scheme for every row: ZoomFactor 1, 2 or 3 picks entry 0, 1 or 2, the
            // S, M or L image. Any other value indexes outside the three entries and the ArrayList
            // indexer throws.
            int idx = (int)BaseGlobals.ZoomFactor - 1;
            ArrayList list = new ArrayList();
            // For auto lanes a false flag picks the Hide images; the four rows below pick Hide
            // when their flag is true.
            if (_hideAutoLanes == false)
            {
                // set up the autoLane off button
                list.Add("SSMHDJobs.LanesJob.Graphics.HideAutoS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideAutoM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideAutoL.png");
            }
            else
            {
                // set up the autoLane on button
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowAutoS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowAutoM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowAutoL.png");
            }
            st = asm.GetManifestResourceStream((string)list[idx]);
            _button0 = new Bitmap(st);

            // The list is cleared and refilled for each row so idx always indexes the three names
            // for that row.
            list.Clear();
            if (_showNames == true)
            {
                // set up the names off button
                list.Add("SSMHDJobs.LanesJob.Graphics.HideNamesS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideNamesM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideNamesL.png");
            }
            else
            {
                // set up the names on button
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowNamesS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowNamesM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowNamesL.png");
            }
            st = asm.GetManifestResourceStream((string)list[idx]);
            _button1 = new Bitmap(st);

            list.Clear();
            if (_showDirection == true)
            {
                // set up the direction off button
                list.Add("SSMHDJobs.LanesJob.Graphics.HideDirectionS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideDirectionM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideDirectionL.png");
            }
            else
            {
                // set up the direction on button
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowDirectionS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowDirectionM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowDirectionL.png");
            }
            st = asm.GetManifestResourceStream((string)list[idx]);
            _button2 = new Bitmap(st);

            list.Clear();
            if (_showCompass == true)
            {
                // set up the compass off button
                list.Add("SSMHDJobs.LanesJob.Graphics.HideCompassS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideCompassM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideCompassL.png");
            }
            else
            {
                // set up the compass on button
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowCompassS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowCompassM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowCompassL.png");
            }
            st = asm.GetManifestResourceStream((string)list[idx]);
            _button3 = new Bitmap(st);

            list.Clear();
            if (_showAlignment == true)
            {
                // set up the alignment off button
                list.Add("SSMHDJobs.LanesJob.Graphics.HideAlignmentS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideAlignmentM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.HideAlignmentL.png");
            }
            else
            {
                // set up the alignment on button
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowAlignmentS.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowAlignmentM.png");
                list.Add("SSMHDJobs.LanesJob.Graphics.ShowAlignmentL.png");
            }
            st = asm.GetManifestResourceStream((string)list[idx]);
            _button4 = new Bitmap(st);
            
            // Rows start at y 12, 41, 70, 99 and 128, 29 units apart with height 20, so in
            // unscaled units no two rows overlap and a point lies in at most one of them.
            _button0Rect = BaseGlobals.MultiAdjust(8, 12, 137, 20, true, true, false);
            _button1Rect = BaseGlobals.MultiAdjust(8, 41, 137, 20, true, true, false);
            _button2Rect = BaseGlobals.MultiAdjust(8, 70, 137, 20, true, true, false);
            _button3Rect = BaseGlobals.MultiAdjust(8, 99, 137, 20, true, true, false);
            _button4Rect = BaseGlobals.MultiAdjust(8, 128, 137, 20, true, true, false);

            Font font = new Font("Tahoma", 8f, FontStyle.Bold);

            // Label rectangles start 4 units below their row and 40 units from the left, to the
            // right of the icon cell, and are given without the MultiAdjust call the row
            // rectangles use.
            _label0 = new CALDAVIOBaseLabel(new Rectangle(40, 16, 106, 14));
            _label0.TextFont = font;
            _label0.TextColor = Color.Black;
            _label0.TextAlign = CALDAVIOBaseLabel.Alignment.Middle;

            _label1 = new CALDAVIOBaseLabel(new Rectangle(40, 45, 106, 14));
            _label1.TextFont = font;
            _label1.TextColor = Color.Black;
            _label1.TextAlign = CALDAVIOBaseLabel.Alignment.Middle;

            _label2 = new CALDAVIOBaseLabel(new Rectangle(40, 74, 106, 14));
            _label2.TextFont = font;
            _label2.TextColor = Color.Black;
            _label2.TextAlign = CALDAVIOBaseLabel.Alignment.Middle;

            _label3 = new CALDAVIOBaseLabel(new Rectangle(40, 103, 106, 14));
            _label3.TextFont = font;
            _label3.TextColor = Color.Black;
            _label3.TextAlign = CALDAVIOBaseLabel.Alignment.Middle;

            _label4 = new CALDAVIOBaseLabel(new Rectangle(40, 132, 106, 14));
            _label4.TextFont = font;
            _label4.TextColor = Color.Black;
            _label4.TextAlign = CALDAVIOBaseLabel.Alignment.Middle;

            // Must run after all five labels exist, since it sets the text of each.
            ResetStringsAndRects();

            AddLabel(_label0);
            AddLabel(_label1);
            AddLabel(_label2);
            AddLabel(_label3);
            AddLabel(_label4);

            // No row starts pressed, so the first paint draws no highlight.
            _buttonPressed = -1;
        }
        //------------------------------------------------------------------------
        public delegate void OptionsDlgEvent(object sender, int result);
        public event OptionsDlgEvent OptionsClicked;
        /// <summary>
        /// Each label gets its Show text and is then switched to Hide when the current setting
        /// means the item is visible, matching the icon chosen in the constructor.
        /// </summary>
        private void ResetStringsAndRects()
        //------------------------------------------------------------------------
        {
            _label0.Text = SSMHDStrings.STR("Show Auto Lanes");
            if (_hideAutoLanes == false)
            {
                _label0.Text = SSMHDStrings.STR("Hide Auto Lanes");               
            }

            _label1.Text = SSMHDStrings.STR("Show Lane Names");
            if (_showNames == true)
            {
                _label1.Text = SSMHDStrings.STR("Hide Lane Names");
            }

            _label2.Text = SSMHDStrings.STR("Show Direction");
            if (_showDirection == true)
            {
                _label2.Text = SSMHDStrings.STR("Hide Direction");
            }

            _label3.Text = SSMHDStrings.STR("Show Compass");
            if (_showCompass == true)
            {
                _label3.Text = SSMHDStrings.STR("Hide Compass");
            }

            _label4.Text = SSMHDStrings.STR("Show Alignment");
            if (_showAlignment == true)
            {
                _label4.Text = SSMHDStrings.STR("Hide Alignment");
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        //------------------------------------------------------------------------
        {
            Graphics g = Graphics.FromImage(_bitmap);
            Color color = Color.FromArgb(250, 247, 175);

            // Each separator is a pair of lines one unit apart, light above and grey below, lying
            // in the gap between two rows.
            BaseGlobals.DrawLine(g, color, 5, 35, 146, 35, false);
            BaseGlobals.DrawLine(g, color, 5, 64, 146, 64, false);
            BaseGlobals.DrawLine(g, color, 5, 93, 146, 93, false);
            BaseGlobals.DrawLine(g, color, 5, 122, 146, 122, false);

            color = Color.FromArgb(192, 192, 192);

            BaseGlobals.DrawLine(g, color, 5, 36, 146, 36, false);
            BaseGlobals.DrawLine(g, color, 5, 65, 146, 65, false);
            BaseGlobals.DrawLine(g, color, 5, 94, 146, 94, false);
            BaseGlobals.DrawLine(g, color, 5, 123, 146, 123, false);

            Brush brush = new SolidBrush(Color.FromArgb(226, 226, 226));
            // Grey 28-by-20 cell at the left of each row, behind its icon; the same rectangle is
            // moved to each row's y.
            Rectangle r = BaseGlobals.MultiAdjust(8, 12, 28, 20, true, true, false);
            Rectangle bmpRect;

            g.FillRectangle(brush, r);
            r.Y = BaseGlobals.MultiAdjust(41, true, true);
            g.FillRectangle(brush, r);
            r.Y = BaseGlobals.MultiAdjust(70, true, true);
            g.FillRectangle(brush, r);
            r.Y = BaseGlobals.MultiAdjust(99, true, true);
            g.FillRectangle(brush, r);
            r.Y = BaseGlobals.MultiAdjust(128, true, true);
            g.FillRectangle(brush, r);

            r = Rectangle.Empty;
            // Any value other than 0–4, including -1, leaves r empty and no highlight is drawn.
            switch (_buttonPressed)
            {
                case 0:
                    r = _button0Rect;
                    break;
                case 1:
                    r = _button1Rect;
                    break;
                case 2:
                    r = _button2Rect;
                    break;
                case 3:
                    r = _button3Rect;
                    break;
                case 4:
                    r = _button4Rect;
                    break;
            }

            if (r != Rectangle.Empty)
            {
                // Filled after the grey cells, so the highlight covers the whole pressed row
                // including its icon cell; labels and icons are drawn afterwards so they stay on
                // top.
                g.FillRectangle(new SolidBrush(Color.FromArgb(250, 247, 175)), r);
            }

            _label0.OnDraw(g, false);
            _label1.OnDraw(g, false);
            _label2.OnDraw(g, false);
            _label3.OnDraw(g, false);
            _label4.OnDraw(g, false);

            // All five icons are drawn with _button1's width and height, so the images are
            // expected to share one size. Each icon sits 2 units right of and below its row's
            // top-left corner.
            bmpRect = new Rectangle(BaseGlobals.MultiAdjust(10, true, true),
                BaseGlobals.MultiAdjust(14, true, true), _button1.Width, _button1.Height);
            ImageAttributes attribs = new ImageAttributes();
            attribs.SetColorKey(Color.FromArgb(128, 0, 0),
                Color.FromArgb(128, 0, 0));
            g.DrawImage(_button0, bmpRect, 0, 0, bmpRect.Width, bmpRect.Height,
                GraphicsUnit.Pixel, attribs);

            bmpRect.Y = BaseGlobals.MultiAdjust(43, true, true);
            g.DrawImage(_button1, bmpRect, 0, 0, bmpRect.Width, bmpRect.Height,
                GraphicsUnit.Pixel, attribs);

            bmpRect.Y = BaseGlobals.MultiAdjust(72, true, true);
            g.DrawImage(_button2, bmpRect, 0, 0, bmpRect.Width, bmpRect.Height,
                GraphicsUnit.Pixel, attribs);

            bmpRect.Y = BaseGlobals.MultiAdjust(101, true, true);
            g.DrawImage(_button3, bmpRect, 0, 0, bmpRect.Width, bmpRect.Height,
                GraphicsUnit.Pixel, attribs);

            bmpRect.Y = BaseGlobals.MultiAdjust(130, true, true);
            g.DrawImage(_button4, bmpRect, 0, 0, bmpRect.Width, bmpRect.Height,
                GraphicsUnit.Pixel, attribs);

            // The Graphics created on _bitmap at the start is released before the base paint.
            g.Dispose();

            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        //------------------------------------------------------------------------
        {
            // The base handler runs first and the pressed row is reset before testing, so a right
            // click or a click outside every row leaves -1.
            base.OnMouseDown(e);

            _buttonPressed = -1;
            if (e.Button == MouseButtons.Left)
            {
                if (_button0Rect.Contains(e.X, e.Y) == true)
                {
                    _buttonPressed = 0;
                    Invalidate(_button0Rect);
                }
                else if (_button1Rect.Contains(e.X, e.Y) == true)
                {
                    _buttonPressed = 1;
                    Invalidate(_button1Rect);
                }
                else if (_button2Rect.Contains(e.X, e.Y) == true)
                {
                    _buttonPressed = 2;
                    Invalidate(_button2Rect);
                }
                else if (_button3Rect.Contains(e.X, e.Y) == true)
                {
                    _buttonPressed = 3;
                    Invalidate(_button3Rect);
                }
                else if (_button4Rect.Contains(e.X, e.Y) == true)
                {
                    _buttonPressed = 4;
                    Invalidate(_button4Rect);
                }
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        //------------------------------------------------------------------------
        {
            // While a row is held, mouse moves are not passed to the base class.
            if (_buttonPressed < 0 )
            {
                base.OnMouseMove(e);
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        //------------------------------------------------------------------------
        {
            base.OnMouseUp(e);

            // The index is copied and cleared before invalidating, so the repaint draws the row
            // without its highlight. The default rectangle is replaced for any index 0–4, and -1
            // skips the block below.
            int buttonPressed = _buttonPressed;
            _buttonPressed = -1;
            Rectangle r = new Rectangle(0, 0, 1, 1);
            switch (buttonPressed)
            {
                case 0:
                    r = _button0Rect;
                    break;
                case 1:
                    r = _button1Rect;
                    break;
                case 2:
                    r = _button2Rect;
                    break;
                case 3:
                    r = _button3Rect;
                    break;
                case 4:
                    r = _button4Rect;
                    break;
            }

            if (buttonPressed != -1)
            {
                Invalidate(r);

                // The click counts only when released over the row that was pressed; pressing one
                // row and releasing over another just clears the highlight. The event receives the
                // row index, 0 for auto lanes through 4 for alignment, before the dialog closes.
                if (r.Contains(e.X, e.Y) == true)
                {
                    OptionsClicked(this, buttonPressed);
                    Close();
                }
            }
        }
    }
}
