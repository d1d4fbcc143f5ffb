/*
 * Shows a small fixed-size tool menu of six icon rows (undo, clear edit area, save to file, load
 * from file, restart auto configuration, reset alignment) and reports which one the user picked.
 * The constructor loads each icon from embedded resources at the size matching
 * BaseGlobals.ZoomFactor, builds the captions and computes the zoom-scaled row rectangles. A left
 * press over a row stores its index in _buttonPressed, and OnPaint highlights that row. The
 * release clears the index and, when it lands inside the same row, raises ToolsClicked with that
 * index and closes the dialog.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Owner-drawn dialog built on BaseDlgBox; the rows are painted by hand in OnPaint rather than
    /// being Windows Forms controls.
    /// </summary>
    public class SetupToolsDlg : LorvoRa.BaseDlgBox
    {
        /// <summary>
        /// Raised from OnMouseUp with the chosen row index, 0 to 5 from top to bottom: 0 undo, 1
        /// clear edit area, 2 save to file, 3 load from file, 4 restart auto config, 5 reset
        /// alignment. Declared with new, so it hides any ToolsClicked member of the base class.
        /// </summary>
        public new event SetupToolsDlgEvent ToolsClicked;
        public delegate void SetupToolsDlgEvent(object sender, int result);
        #region Member Variables

        /// <summary>
        /// Icons for rows 0 to 5, each loaded once in the constructor at the resource size for the
        /// current zoom.
        /// </summary>
        private Bitmap _button0;
        private Bitmap _button1;
        private Bitmap _button2;
        private Bitmap _button3;
        private Bitmap _button4;
        private Bitmap _button5;

        /// <summary>
        /// Index of the row currently held down with the left button, or -1 when none; OnPaint
        /// reads it for the highlight and OnMouseMove uses it to hold back base handling.
        /// </summary>
        private int _buttonPressed;

        /// <summary>
        /// Zoom-scaled row rectangles, used for hit testing on mouse down and up and as the
        /// highlight area in OnPaint.
        /// </summary>
        private Rectangle _button0Rect;
        private Rectangle _button1Rect;
        private Rectangle _button2Rect;
        private Rectangle _button3Rect;
        private Rectangle _button4Rect;
        private Rectangle _button5Rect;

        /// <summary>
        /// Row captions, registered through AddLabel and drawn explicitly in OnPaint; caption N
        /// sits on the same row as button N.
        /// </summary>
        private CALDAVIOBaseLabel _label0;
        private CALDAVIOBaseLabel _label1;
        private CALDAVIOBaseLabel _label2;
        private CALDAVIOBaseLabel _label3;
        private CALDAVIOBaseLabel _label4;
        private CALDAVIOBaseLabel _label5;
        #endregion

        #region Constructor

        /// <summary>
        /// Sizes the dialog to 151 by 178 before zoom scaling, then loads the icons, builds the
        /// captions and the scaled row rectangles.
        /// </summary>
        public SetupToolsDlg(bool hide)
            : base()
        {
            this.Width = BaseGlobals.MultiAdjust(151, true, true);
            this.Height = BaseGlobals.MultiAdjust(178, true, true);

            // cannot drag or resize this window
            DragAbility = DragState.None;

            // Picks the resource variant from the integer part of the zoom factor: zoom 1 gives
            // index 0 (the S file), 2 gives 1 (M), 3 gives 2 (L). Any other value indexes outside
            // the three-entry lists and the ArrayList indexer throws ArgumentOutOfRangeException.
            int imageAssembleFormat = (int)BaseGlobals.ZoomFactor - 1;

            System.Collections.ArrayList _selectionList = new System.Collections.ArrayList();
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.UndoS.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.UndoM.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.UndoL.png");
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // The list is refilled in the same S, M, L order for each icon, so imageAssembleFormat
            // selects the same size variant for all six. A manifest name that does not match a
            // resource yields a null stream, and the Bitmap constructor then throws.
            Stream myStream = myAssembly.GetManifestResourceStream((string)_selectionList[imageAssembleFormat]);
            _button0 = new Bitmap(myStream);

            _selectionList.Clear();
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.EraseEditAreaS.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.EraseEditAreaM.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.EraseEditAreaL.png");
            myStream = myAssembly.GetManifestResourceStream((string)_selectionList[imageAssembleFormat]);
            _button1 = new Bitmap(myStream);

            _selectionList.Clear();
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.SaveConfigS.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.SaveConfigM.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.SaveConfigL.png");
            myStream = myAssembly.GetManifestResourceStream((string)_selectionList[imageAssembleFormat]);
            _button2 = new Bitmap(myStream);
            
            _selectionList.Clear();
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.LoadConfigFileS.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.LoadConfigFileM.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.LoadConfigFileL.png");
            myStream = myAssembly.GetManifestResourceStream((string)_selectionList[imageAssembleFormat]);
            _button3 = new Bitmap(myStream);

            _selectionList.Clear();
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.RestartAutoConfigS.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.RestartAutoConfigM.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.RestartAutoConfigL.png");
            myStream = myAssembly.GetManifestResourceStream((string)_selectionList[imageAssembleFormat]);
            _button4 = new Bitmap(myStream);

            _selectionList.Clear();
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.RestartAlignmentS.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.RestartAlignmentM.png");
            _selectionList.Add("SSMHDJobs.LanesJob.Graphics.RestartAlignmentL.png");
            myStream = myAssembly.GetManifestResourceStream((string)_selectionList[imageAssembleFormat]);
            _button5 = new Bitmap(myStream);

            // One bold font shared by all six captions.
            Font boldFont = new Font("Tahoma", 8F, FontStyle.Bold);

            // Caption rectangles are passed as raw coordinates, whereas the row rectangles below
            // go through MultiAdjust; each caption starts at x 40, to the right of the 28-wide
            // icon box that begins at x 8.
            _label0 = new CALDAVIOBaseLabel(new Rectangle(40, 17, 106, 14));
            _label0.TextFont = boldFont;
            _label0.TextColor = Color.Black;
            _label0.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_label0);

            _label1 = new CALDAVIOBaseLabel(new Rectangle(40, 40, 106, 14));
            _label1.TextFont = boldFont;
            _label1.TextColor = Color.Black;
            _label1.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_label1);

            _label2 = new CALDAVIOBaseLabel(new Rectangle(40, 69, 106, 14));
            _label2.TextFont = boldFont;
            _label2.TextColor = Color.Black;
            _label2.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_label2);

            _label3 = new CALDAVIOBaseLabel(new Rectangle(40, 92, 106, 14));
            _label3.TextFont = boldFont;
            _label3.TextColor = Color.Black;
            _label3.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_label3);

            _label4 = new CALDAVIOBaseLabel(new Rectangle(40, 121, 106, 14));
            _label4.TextFont = boldFont;
            _label4.TextColor = Color.Black;
            _label4.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_label4);

            _label5 = new CALDAVIOBaseLabel(new Rectangle(40, 150, 106, 14));
            _label5.TextFont = boldFont;
            _label5.TextColor = Color.Black;
            _label5.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_label5);

            _label0.Text = SSMHDStrings.STR("Undo Last Edit");
            _label1.Text = SSMHDStrings.STR("Clear Edit Area");

            _label2.Text = SSMHDStrings.STR("Save To File");
            _label3.Text = SSMHDStrings.STR("Load From File");

            _label4.Text = SSMHDStrings.STR("Restart Auto Cfg");
            _label5.Text = SSMHDStrings.STR("Reset Alignment");

            // buttons
            _button0Rect = BaseGlobals.MultiAdjust(8, 12, 126, 20, true, true, false);
            // Each row rectangle spans from x 8 across the icon box and caption. The y values
            // match the gray boxes and icon offsets in OnPaint, so moving a row means changing it
            // here and in OnPaint together. Row 0 is 126 wide, the others 137.
            _button1Rect = BaseGlobals.MultiAdjust(8, 35, 137, 20, true, true, false);
            _button2Rect = BaseGlobals.MultiAdjust(8, 64, 137, 20, true, true, false);
            _button3Rect = BaseGlobals.MultiAdjust(8, 87, 137, 20, true, true, false);
            _button4Rect = BaseGlobals.MultiAdjust(8, 116, 137, 20, true, true, false);
            _button5Rect = BaseGlobals.MultiAdjust(8, 146, 137, 20, true, true, false);

            // No row starts out pressed, so the first paint draws no highlight.
            _buttonPressed = -1;
        }
        #endregion

        #region Events
        /// <summary>
        /// Paints in fixed layers: separator lines, gray icon boxes, the pressed row's highlight,
        /// captions, then icons. The highlight must come before captions and icons so it stays
        /// behind them.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Drawing targets the dialog's inherited _bitmap rather than e.Graphics; this Graphics
            // is disposed at the end, before base.OnPaint runs.
            Graphics g = Graphics.FromImage((Image)_bitmap);

            Color darkGold = Color.FromArgb(250, 247, 175);
            // Each separator is a gold line with a gray line one pixel below it. The three pairs
            // split the rows into groups: undo and clear, save and load, restart auto config,
            // reset alignment.
            BaseGlobals.DrawLine(g, darkGold, 5, 58, 146, 58, false);
            BaseGlobals.DrawLine(g, darkGold, 5, 110, 146, 110, false);
            BaseGlobals.DrawLine(g, darkGold, 5, 139, 146, 139, false);

            Color palerGray = Color.FromArgb(192, 192, 192);
            BaseGlobals.DrawLine(g, palerGray, 5, 59, 146, 59, false);
            BaseGlobals.DrawLine(g, palerGray, 5, 111, 146, 111, false);
            BaseGlobals.DrawLine(g, palerGray, 5, 140, 146, 140, false);

            Brush graybrush = new SolidBrush(Color.FromArgb(226, 226, 226));

            // One 28 by 20 box per row at x 8, moved down by setting only Y; each Y equals the top
            // of the matching row rectangle so the box lines up with its row.
            Rectangle boxRect = BaseGlobals.MultiAdjust(8, 12, 28, 20, true, true, false);
            g.FillRectangle(graybrush, boxRect);
            boxRect.Y = BaseGlobals.MultiAdjust(35, true, true);
            g.FillRectangle(graybrush, boxRect);
            boxRect.Y = BaseGlobals.MultiAdjust(64, true, true);
            g.FillRectangle(graybrush, boxRect);
            boxRect.Y = BaseGlobals.MultiAdjust(87, true, true);
            g.FillRectangle(graybrush, boxRect);
            boxRect.Y = BaseGlobals.MultiAdjust(116, true, true);
            g.FillRectangle(graybrush, boxRect);
            boxRect.Y = BaseGlobals.MultiAdjust(146, true, true);
            g.FillRectangle(graybrush, boxRect);

            // Empty means no highlight; it stays empty when _buttonPressed is -1 or any value
            // outside 0 to 5.
            Rectangle highlightRect = Rectangle.Empty;

            switch (_buttonPressed)
            {
                case 0:
                    highlightRect = _button0Rect;
                    break;
                case 1:
                    highlightRect = _button1Rect;
                    break;
                case 2:
                    highlightRect = _button2Rect;
                    break;
                case 3:
                    highlightRect = _button3Rect;
                    break;
                case 4:
                    highlightRect = _button4Rect;
                    break;
                case 5:
                    highlightRect = _button5Rect;
                    break;
            }

            // Fills the whole row rectangle in the same gold as the separators.
            if (highlightRect != Rectangle.Empty)
            {
                Brush drkgldBrush = new SolidBrush(Color.FromArgb(250, 247, 175));
                g.FillRectangle(drkgldBrush, highlightRect);
            }


            // CALDAVIOBaseLabels
            _label0.OnDraw(g, false);
            // Captions are drawn after the highlight so their text stays visible on top of it.
            _label1.OnDraw(g, false);
            _label2.OnDraw(g, false);
            _label3.OnDraw(g, false);
            _label4.OnDraw(g, false);
            _label5.OnDraw(g, false);

            // One rectangle is reused for all six icons at _button1's pixel size, placed 2 units
            // inside each gray box (x 10, y equal to the box top plus 2).
            Rectangle buttonRect = new Rectangle(BaseGlobals.MultiAdjust(10, true, true), BaseGlobals.MultiAdjust(14, true, true), _button1.Width, _button1.Height);

            ImageAttributes iAtt = new ImageAttributes();
            // Pixels of exactly this dark red are drawn transparent, so the gray box or the
            // highlight shows through the icon background.
            iAtt.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

            // Source and destination share the same width and height in pixels, so each icon is
            // copied unscaled from its top-left corner.
            g.DrawImage(_button0, buttonRect, 0, 0, buttonRect.Width, buttonRect.Height, GraphicsUnit.Pixel, iAtt);
            buttonRect.Y = BaseGlobals.MultiAdjust(37, true, true);
            g.DrawImage(_button1, buttonRect, 0, 0, buttonRect.Width, buttonRect.Height, GraphicsUnit.Pixel, iAtt);
            buttonRect.Y = BaseGlobals.MultiAdjust(66, true, true);
            g.DrawImage(_button2, buttonRect, 0, 0, buttonRect.Width, buttonRect.Height, GraphicsUnit.Pixel, iAtt);
            buttonRect.Y = BaseGlobals.MultiAdjust(89, true, true);
            g.DrawImage(_button3, buttonRect, 0, 0, buttonRect.Width, buttonRect.Height, GraphicsUnit.Pixel, iAtt);
            buttonRect.Y = BaseGlobals.MultiAdjust(118, true, true);
            g.DrawImage(_button4, buttonRect, 0, 0, buttonRect.Width, buttonRect.Height, GraphicsUnit.Pixel, iAtt);
            buttonRect.Y = BaseGlobals.MultiAdjust(148, true, true);
            g.DrawImage(_button5, buttonRect, 0, 0, buttonRect.Width, buttonRect.Height, GraphicsUnit.Pixel, iAtt);
            g.Dispose();
            base.OnPaint(e);
        }

        /// <summary>
        /// Runs the base handler first, then decides which row, if any, the press landed on.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Cleared first so that a press outside every row, or with another mouse button,
            // leaves no row selected.
            _buttonPressed = -1;

            // Rows are tested top to bottom and only the first match counts; only that row's area
            // is invalidated so OnPaint redraws its highlight.
            if (e.Button == MouseButtons.Left)
            {
                if (_button0Rect.Contains(e.X, e.Y))
                {
                    _buttonPressed = 0;
                    this.Invalidate(_button0Rect);
                }
                else if (_button1Rect.Contains(e.X, e.Y))
                {
                    _buttonPressed = 1;
                    this.Invalidate(_button1Rect);
                    
                }
                else if (_button2Rect.Contains(e.X, e.Y))
                {
                    _buttonPressed = 2;
                    this.Invalidate(_button2Rect);
                }
                else if (_button3Rect.Contains(e.X, e.Y))
                {
                    _buttonPressed = 3;
                    this.Invalidate(_button3Rect);
                }
                else if (_button4Rect.Contains(e.X, e.Y))
                {
                    _buttonPressed = 4;
                    this.Invalidate(_button4Rect);
                }
                else if (_button5Rect.Contains(e.X, e.Y))
                {
                    _buttonPressed = 5;
                    this.Invalidate(_button5Rect);
                }
            }
        }

        /// <summary>
        /// While a row is held, moves are not passed to the base class, so base handling never runs
        /// for a drag that began on a row.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_buttonPressed >= 0)
            {
                //do nothing, cant move this window
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        /// <summary>
        /// Completes a click only when the press and the release both fall on the same row.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            //store button pressed for event handler
            int tempButtonPressed = _buttonPressed;
            //reset buttonPressed in class
            _buttonPressed = -1;

            // The pressed index was copied and _buttonPressed reset before this point, so the
            // repaint requested below draws the row without its highlight. This 1 by 1 rectangle
            // only stays in place when no row was pressed, and the check below then skips it.
            Rectangle buttonRect = new Rectangle(0, 0, 1, 1);
            switch (tempButtonPressed)
            {
                case 0:
                    buttonRect = _button0Rect;
                    break;
                case 1:
                    buttonRect = _button1Rect;
                    break;
                case 2:
                    buttonRect = _button2Rect;
                    break;
                case 3:
                        buttonRect = _button3Rect;
                    break;
                case 4:
                    buttonRect = _button4Rect;
                    break;
                case 5:
                    buttonRect = _button5Rect;
                    break;
            }
            // -1 means the press started outside every row, so there is nothing to repaint or
            // report.
            if (tempButtonPressed != -1)
            {
                Invalidate(buttonRect);

                // Releasing outside the pressed row cancels the click: the highlight is cleared,
                // but no event fires and the dialog stays open. For example, pressing on row 2 and
                // releasing over row 3 only repaints row 2.
                if (buttonRect.Contains(e.X, e.Y))
                {
                    // Handlers run before Close, so they receive the index while the dialog is
                    // still open.
                    ToolsClicked(this, tempButtonPressed);
                    Close();
                }
            }
        }
        #endregion
    }
}
