/*
 * Draws a fixed menu of up to seven window choices and lets the user choose one with a left-button
 * press, drag and release, then reports the choice through SidebarWindowChanged. OnPaint renders
 * the whole menu into the inherited _bitmap from _curWindow, while SelectMenuItem repaints only
 * the two rows that change during a press, drawing straight onto the control. The three mouse
 * handlers share _mouseDown, _prevWindow and _newWindow: a press starts tracking, each move shifts
 * the highlight, and only the release copies _newWindow into _curWindow and raises the event. Row
 * positions come from FIRST_ITEM_Y and Y_OFFSET, which GetMenuItem scales with
 * BaseGlobals.MultiAdjust for hit-testing. The last row is drawn and can be hit only when
 * License.Instance.FullBeamwidthAllowed is false.
 */
using System;
using System.Drawing;

using LorvoRa;

using SSMHDLanguage;
using SSMHDCommunication;

namespace SSMHDJobs
{
    /// <summary>
    /// Dialog box shows the list of the different windows
    /// </summary>
    public class SidebarMenu : BaseDlgBox
    {
        /// <summary>
        /// Row highlighted just before _newWindow while a press is active. SelectMenuItem uses it
        /// to know which row to turn back to black on white.
        /// </summary>
        private int _prevWindow;
        /// <summary>
        /// Row highlighted now during a press. OnMouseUp commits it to _curWindow only if it
        /// differs from the committed row.
        /// </summary>
        private int _newWindow;
        /// <summary>
        /// Committed selection that OnPaint highlights. Any value outside 0 to 6 leaves every row
        /// unhighlighted.
        /// </summary>
        private int _curWindow;
        /// <summary>
        /// Vertical pitch between rows in unscaled units. Row n starts at FIRST_ITEM_Y + n *
        /// Y_OFFSET, giving 17, 30, 43, 56, 69, 82 and 95.
        /// </summary>
        private const int Y_OFFSET = 13;
        /// <summary>
        /// Top of row 0 in unscaled units. Both the drawing code and GetMenuItem offset every row
        /// from it.
        /// </summary>
        private const int FIRST_ITEM_Y = 17;
        /// <summary>
        /// Selects the "(&gt;&gt;)" or "(&lt;&lt;)" prefix that OnPaint puts on the first row's
        /// text.
        /// </summary>
        private bool _leftSide;
        /// <summary>
        /// True from a left press on a row until the next button release. While it is set,
        /// OnMouseMove tracks the pointer and does not pass the move to the base class.
        /// </summary>
        private bool _mouseDown;

        /// <summary>
        /// One label per row, in row order 0 to 6. Each sits at x 21, is 90 wide and 14 high, to
        /// the right of a 15-wide shortcut box at x 6.
        /// </summary>
        private CALDAVIOBaseLabel _hiddenLbl;
        private CALDAVIOBaseLabel _autoLbl;
        private CALDAVIOBaseLabel _savedLbl;
        private CALDAVIOBaseLabel _scaleLbl;
        private CALDAVIOBaseLabel _centersLbl;
        private CALDAVIOBaseLabel _tracksLbl;
        private CALDAVIOBaseLabel _sliderLbl;

        /// <summary>
        /// Handler signature for SidebarWindowChanged; window is the newly committed row index from
        /// 0 to 6.
        /// </summary>
        public delegate void SidebarMenuEvent(object sender, int window);

        /// <summary>
        /// Raised only from OnMouseUp, and only when the released row differs from the previously
        /// committed one.
        /// </summary>
        public event SidebarMenuEvent SidebarWindowChanged;

        /// <summary>
        /// Constructor of a sidebar menu
        /// </summary>
        public SidebarMenu()
        {
            // The size is given in unscaled units and passed through MultiAdjust. OnPaint
            // reapplies the same values whenever Width or Height no longer match.
            Width = BaseGlobals.MultiAdjust(116, true, true);
            Height = BaseGlobals.MultiAdjust(124, true, true);
            // All three trackers start at row 2, so the "Saved Cfg" row is highlighted until the
            // user chooses another row or CurrentWindow is set.
            _prevWindow = 2;
            _newWindow = 2;
            _curWindow = 2;
            _leftSide = true;
            _mouseDown = false;

            // A single font instance is shared by all seven labels.
            Font font = new Font("Tahoma", 7, FontStyle.Bold);

            // Row 0 uses FIRST_ITEM_Y while the other rows give literal y values. Those literals
            // equal FIRST_ITEM_Y + n * Y_OFFSET, so they must be changed together with the
            // constants.
            _hiddenLbl = new CALDAVIOBaseLabel(new Rectangle(21, FIRST_ITEM_Y, 90, 14));
            _hiddenLbl.TextFont = font;
            _hiddenLbl.TextColor = Color.Black;
            _hiddenLbl.Text = @"(>>) " + SSMHDStrings.STR("Hidden");
            _hiddenLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;

            _autoLbl = new CALDAVIOBaseLabel(new Rectangle(21, 30, 90, 14));
            _autoLbl.TextFont = font;
            _autoLbl.TextColor = Color.Black;
            _autoLbl.Text = @"(1) " + SSMHDStrings.STR("Auto Cfg");
            _autoLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;

            _savedLbl = new CALDAVIOBaseLabel(new Rectangle(21, 43, 90, 14));
            _savedLbl.TextFont = font;
            _savedLbl.TextColor = Color.Black;
            _savedLbl.Text = @"(2) " + SSMHDStrings.STR("Saved Cfg");
            _savedLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;

            _scaleLbl = new CALDAVIOBaseLabel(new Rectangle(21, 56, 90, 14));
            _scaleLbl.TextFont = font;
            _scaleLbl.TextColor = Color.Black;
            _scaleLbl.Text = @"(3) " + SSMHDStrings.STR("Scale");
            _scaleLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;

            _centersLbl = new CALDAVIOBaseLabel(new Rectangle(21, 69, 90, 14));
            _centersLbl.TextFont = font;
            _centersLbl.TextColor = Color.Black;
            _centersLbl.Text = @"(4) " + SSMHDStrings.STR("Centers");
            _centersLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;

            _tracksLbl = new CALDAVIOBaseLabel(new Rectangle(21, 82, 90, 14));
            _tracksLbl.TextFont = font;
            _tracksLbl.TextColor = Color.Black;
            _tracksLbl.Text = @"(5) " + SSMHDStrings.STR("Tracks");
            _tracksLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;

            _sliderLbl = new CALDAVIOBaseLabel(new Rectangle(21, 95, 90, 14));
            _sliderLbl.TextFont = font;
            _sliderLbl.TextColor = Color.Black;
            _sliderLbl.Text = @"(6) " + SSMHDStrings.STR("Beam");
            _sliderLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;
        }

        /// <summary>
        /// The setter only stores the index and triggers no redraw. The highlight follows the new
        /// value the next time OnPaint runs.
        /// </summary>
        public int CurrentWindow
        {
            get { return _curWindow; }
            set { _curWindow = value; }
        }

        /// <summary>
        /// Read by OnPaint only, so a change appears in the first row's arrow prefix at the next
        /// paint.
        /// </summary>
        public bool LeftSide
        {
            set { _leftSide = value; }
            get { return _leftSide; }
        }

        //paint menu. Paint every item white with black lettering. The item of the current window
        //gets a dark blue background with white lettering and a white arrow in its shortcut box.
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Drawing goes into the inherited _bitmap rather than e.Graphics. The call to
            // base.OnPaint at the end comes after all of it is drawn.
            Graphics g = Graphics.FromImage(_bitmap);

            // Puts the control back to its scaled 116 by 124 size whenever it differs, for
            // instance after the MultiAdjust result changes or another piece of code resizes it.
            if (Width != BaseGlobals.MultiAdjust(116, true,true) ||
                Height != BaseGlobals.MultiAdjust(124, true, true))
            {
                Width = BaseGlobals.MultiAdjust(116, true, true);
                Height = BaseGlobals.MultiAdjust(124, true, true);
            }

            Point[] pts;

            Color boxFGColor = Color.Black;
            Color boxBGColor = Color.White;
            Color highlightColor = Color.DarkBlue;

            // Rebuilt on every paint so a change to LeftSide shows up without rebuilding the
            // label.
            if (_leftSide)
            {
                _hiddenLbl.Text = @"(>>) " + SSMHDStrings.STR("Hidden");
            }
            else
            {
                _hiddenLbl.Text = @"(<<) " + SSMHDStrings.STR("Hidden");
            }
            // Every row is first reset to black on white. The branch below then inverts just the
            // current row, so no stale highlight from an earlier paint or from SelectMenuItem
            // survives.
            _hiddenLbl.BackColor = boxBGColor;
            _hiddenLbl.TextColor = boxFGColor;

            _autoLbl.BackColor = boxBGColor;
            _autoLbl.TextColor = boxFGColor;

            _savedLbl.BackColor = boxBGColor;
            _savedLbl.TextColor = boxFGColor;

            _scaleLbl.BackColor = boxBGColor;
            _scaleLbl.TextColor = boxFGColor;

            _centersLbl.BackColor = boxBGColor;
            _centersLbl.TextColor = boxFGColor;

            _tracksLbl.BackColor = boxBGColor;
            _tracksLbl.TextColor = boxFGColor;

            _sliderLbl.BackColor = boxBGColor;
            _sliderLbl.TextColor = boxFGColor;

            // Each branch fills row n's shortcut box at (6, 17 + 13n, 15 by 14) with dark blue and
            // draws a white arrow polygon inside it. For n = 1 the box covers y 30 to 44 and the
            // arrow's points lie between y 32 and 41.
            if (_curWindow == 0)
            {
                // Six-point outline of the arrow for row 0. Its y values from 19 to 28 sit inside
                // the box, which spans y 17 to 31.
                pts = new Point[6];
                pts[0] = new Point(9, 22);
                pts[1] = new Point(9, 25);
                pts[2] = new Point(12, 28);
                pts[3] = new Point(18, 22);
                pts[4] = new Point(18, 19);
                pts[5] = new Point(12, 25);

                BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y, 15, 14, false);
                _hiddenLbl.BackColor = highlightColor;
                _hiddenLbl.TextColor = boxBGColor;

                // The polygon is filled after the box so the white arrow lies on top of the dark
                // blue fill.
                BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
            }
            else if (_curWindow == 1)
            {
                // Same arrow shape as row 0, shifted down by one Y_OFFSET. Each later branch
                // shifts it by n * Y_OFFSET.
                pts = new Point[6];
                pts[0] = new Point(9, 22 + Y_OFFSET);
                pts[1] = new Point(9, 25 + Y_OFFSET);
                pts[2] = new Point(12, 28 + Y_OFFSET);
                pts[3] = new Point(18, 22 + Y_OFFSET);
                pts[4] = new Point(18, 19 + Y_OFFSET);
                pts[5] = new Point(12, 25 + Y_OFFSET);

                BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET, 15, 14, false);
                _autoLbl.TextColor = boxBGColor;
                _autoLbl.BackColor = highlightColor;

                BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
            }
            else if (_curWindow == 2)
            {
                pts = new Point[6];
                pts[0] = new Point(9, 22 + Y_OFFSET * 2);
                pts[1] = new Point(9, 25 + Y_OFFSET * 2);
                pts[2] = new Point(12, 28 + Y_OFFSET * 2);
                pts[3] = new Point(18, 22 + Y_OFFSET * 2);
                pts[4] = new Point(18, 19 + Y_OFFSET * 2);
                pts[5] = new Point(12, 25 + Y_OFFSET * 2);

                BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 2, 15, 14, false);
                _savedLbl.TextColor = boxBGColor;
                _savedLbl.BackColor = highlightColor;

                BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
            }
            else if (_curWindow == 3)
            {
                pts = new Point[6];
                pts[0] = new Point(9, 22 + Y_OFFSET * 3);
                pts[1] = new Point(9, 25 + Y_OFFSET * 3);
                pts[2] = new Point(12, 28 + Y_OFFSET * 3);
                pts[3] = new Point(18, 22 + Y_OFFSET * 3);
                pts[4] = new Point(18, 19 + Y_OFFSET * 3);
                pts[5] = new Point(12, 25 + Y_OFFSET * 3);

                BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 3, 15, 14, false);
                _scaleLbl.TextColor = boxBGColor;
                _scaleLbl.BackColor = highlightColor;

                BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
            }
            else if (_curWindow == 4)
            {
                pts = new Point[6];
                pts[0] = new Point(9, 22 + Y_OFFSET * 4);
                pts[1] = new Point(9, 25 + Y_OFFSET * 4);
                pts[2] = new Point(12, 28 + Y_OFFSET * 4);
                pts[3] = new Point(18, 22 + Y_OFFSET * 4);
                pts[4] = new Point(18, 19 + Y_OFFSET * 4);
                pts[5] = new Point(12, 25 + Y_OFFSET * 4);

                BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 4, 15, 14, false);
                _centersLbl.TextColor = boxBGColor;
                _centersLbl.BackColor = highlightColor;

                BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
            }
            else if (_curWindow == 5)
            {
                pts = new Point[6];
                pts[0] = new Point(9, 22 + Y_OFFSET * 5);
                pts[1] = new Point(9, 25 + Y_OFFSET * 5);
                pts[2] = new Point(12, 28 + Y_OFFSET * 5);
                pts[3] = new Point(18, 22 + Y_OFFSET * 5);
                pts[4] = new Point(18, 19 + Y_OFFSET * 5);
                pts[5] = new Point(12, 25 + Y_OFFSET * 5);

                BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 5, 15, 14, false);
                _tracksLbl.TextColor = boxBGColor;
                _tracksLbl.BackColor = highlightColor;

                BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
            }
            else if (_curWindow == 6)
            {
                pts = new Point[6];
                pts[0] = new Point(9, 22 + Y_OFFSET * 6);
                pts[1] = new Point(9, 25 + Y_OFFSET * 6);
                pts[2] = new Point(12, 28 + Y_OFFSET * 6);
                pts[3] = new Point(18, 22 + Y_OFFSET * 6);
                pts[4] = new Point(18, 19 + Y_OFFSET * 6);
                pts[5] = new Point(12, 25 + Y_OFFSET * 6);

                BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 6, 15, 14, false);
                _sliderLbl.TextColor = boxBGColor;
                _sliderLbl.BackColor = highlightColor;

                BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
            }

            //write text
            _hiddenLbl.OnDraw(g, false);

            // Every label is drawn after the box fills. The labels begin at x 21, where the boxes
            // end, so text and boxes do not overlap.
            _autoLbl.OnDraw(g, false);

            _savedLbl.OnDraw(g, false);

            _scaleLbl.OnDraw(g, false);

            _centersLbl.OnDraw(g, false);

            _tracksLbl.OnDraw(g, false);
            // The last row is drawn only under this condition. GetMenuItem applies the same
            // condition, so a row that is not shown can never be hit.
            if (License.Instance.FullBeamwidthAllowed == false)
            {
                _sliderLbl.OnDraw(g, false);
            }

            // The Graphics was created from _bitmap in this method, so it is released here before
            // the base paint runs.
            g.Dispose();
            base.OnPaint(e);
        }

        #region Mouse/Keyboard handling

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // The base handler always runs first, whatever button was pressed and wherever the
            // pointer is.
            base.OnMouseDown(e);

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // A press outside every row, including the gaps between rows, is ignored and does
                // not start tracking.
                int item = GetMenuItem(e.X, e.Y);
                if (item < 0)
                    return;

                // Tracking starts even when the pressed row is already current, so a drag that
                // begins on the current row can still move the highlight.
                _mouseDown = true;
                // The highlight before a press is always on the committed row, so that row becomes
                // the starting point for the change.
                _prevWindow = _curWindow;
                _newWindow = item;

                // Pressing the committed row needs no redraw because it is already highlighted.
                if (_prevWindow == _newWindow)
                    return;

                // Moves the highlight at once, before the button is released, so the user sees
                // which row a release would choose.
                SelectMenuItem(_prevWindow, _newWindow);
            }
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // Moves are tracked only between a left press on a row and the release; otherwise they
            // go to the base class.
            if (_mouseDown)
            {
                // When the pointer leaves every row, the last highlighted row stays in _newWindow,
                // so releasing off the menu still commits it.
                int item = GetMenuItem(e.X, e.Y);
                if (item < 0)
                    return;

                // The row highlighted so far becomes the one to clear. Example: with row 2
                // highlighted and the pointer entering row 4, row 2 is restored and row 4
                // highlighted.
                _prevWindow = _newWindow;
                _newWindow = item;

                // Moves within the same row cause no repaint.
                if (_prevWindow == _newWindow)
                    return;

                SelectMenuItem(_prevWindow, _newWindow);
                return;
            }
            // Reached only when no press is being tracked.
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // The base handler runs for every release before the commit check.
            base.OnMouseUp(e);

            // All three conditions must hold. A release that comes back to the committed row
            // changes nothing and raises no event.
            if ((e.Button == System.Windows.Forms.MouseButtons.Left)               // Left click
                && _mouseDown                               // Mouse down
                && _newWindow != _curWindow)                      // Other screen selected
            {
                // The commit happens before the event is raised, so handlers that read
                // CurrentWindow already see the new row.
                _curWindow = _newWindow;
                // With no subscribers the commit still happens and only the notification is
                // skipped.
                if (SidebarWindowChanged != null)
                {
                    SidebarWindowChanged(this, _curWindow);
                }
            }
            // Cleared on every release, whatever button and outcome, so the next move is not
            // tracked.
            _mouseDown = false;
        }

        #endregion Mouse/keyboard handling

        #region Utility functions

        /// <summary>
        /// Returns the menu selection based on the mouse x and y values. Returns -1 if
        /// no valid selection was chosen.
        /// </summary>
        /// <param name="x">The x coordinate of the mouse position</param>
        /// <param name="y">The y coordinate of the mouse position</param>
        /// <returns>Index of the menu option that was selected</returns>
        private int GetMenuItem(int x, int y)
        {
            // Points within a scaled 4-unit margin of the left or right edge count as outside
            // every row.
            if (x < BaseGlobals.MultiAdjust(4, true, true) || x > (Width - BaseGlobals.MultiAdjust(4, true, true)))
            {
                return -1;
            }

            // Each row accepts a y value strictly between its scaled top and its scaled top plus
            // Y_OFFSET - 2. In unscaled units row 0 accepts 17 < y < 28, so y values of exactly
            // 17, or from 28 through 30, return -1.
            if (y > BaseGlobals.MultiAdjust(FIRST_ITEM_Y, true, true) && y < BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET - 2, true, true))
            {
                return 0;
            }
            else if (y > BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET, true, true) && y < BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 2 - 2, true, true))
            {
                // In unscaled units row 1 is 30 < y < 41. The 2-unit strip below each row
                // separates rows so that a boundary value never matches two rows.
                return 1;
            }
            else if (y > BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 2, true, true) && y < BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 3 - 2, true, true))
            {
                return 2;
            }
            else if (y > BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 3, true, true) && y < BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 4 - 2, true, true))
            {
                return 3;
            }
            else if (y > BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 4, true, true) && y < BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 5 - 2, true, true))
            {
                return 4;
            }
            else if (y > BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 5, true, true) && y < BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 6 - 2, true, true))
            {
                return 5;
            }
            else if (License.Instance.FullBeamwidthAllowed == false && y > BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 6, true, true) && y < BaseGlobals.MultiAdjust(FIRST_ITEM_Y + Y_OFFSET * 7 - 2, true, true))
            {
                // The last row can be hit only under the same condition that makes OnPaint draw
                // it, so a hidden row can never be selected.
                return 6;
            }

            // Below the last row, above row 0, or in a gap between rows. Callers treat a negative
            // result as "no row".
            return -1;
        }

        /// <summary>
        /// Function to highlight a menu item
        /// </summary>
        /// <param name="prevWnd">Index of the item that loses its highlight</param>
        /// <param name="newWnd">Index of the item to highlight</param>
        private void SelectMenuItem(int prevWnd, int newWnd)
        {
            // Guards against clearing and then re-highlighting the same row. The callers already
            // check this before calling.
            if (prevWnd == newWnd)
                return;

            Color boxFGColor = Color.Black;
            Color boxBGColor = Color.White;
            Color highlightColor = Color.DarkBlue;
            Point[] pts;
            // Draws directly on the control's surface, not into _bitmap, so only the two affected
            // rows are updated during a drag.
            Graphics g = CreateGraphics();

            // Clearing comes first: the old row's box is filled white, which also removes its
            // arrow, and its label is redrawn black on white.
            switch (prevWnd)
            {
                case 0:
                    // The literal y values in the following cases equal FIRST_ITEM_Y + n *
                    // Y_OFFSET for rows 1 to 5.
                    BaseGlobals.FillRectangle(g, boxBGColor, 6, FIRST_ITEM_Y, 15, 14, false);
                    _hiddenLbl.BackColor = boxBGColor;
                    _hiddenLbl.TextColor = boxFGColor;
                    _hiddenLbl.OnDraw(g, false);
                    break;
                case 1:
                    BaseGlobals.FillRectangle(g, boxBGColor, 6, 30, 15, 14, false);
                    _autoLbl.BackColor = boxBGColor;
                    _autoLbl.TextColor = boxFGColor;
                    _autoLbl.OnDraw(g, false);
                    break;
                case 2:
                    BaseGlobals.FillRectangle(g, boxBGColor, 6, 43, 15, 14, false);
                    _savedLbl.BackColor = boxBGColor;
                    _savedLbl.TextColor = boxFGColor;
                    _savedLbl.OnDraw(g, false);
                    break;
                case 3:
                    BaseGlobals.FillRectangle(g, boxBGColor, 6, 56, 15, 14, false);
                    _scaleLbl.BackColor = boxBGColor;
                    _scaleLbl.TextColor = boxFGColor;
                    _scaleLbl.OnDraw(g, false);
                    break;
                case 4:
                    BaseGlobals.FillRectangle(g, boxBGColor, 6, 69, 15, 14, false);
                    _centersLbl.BackColor = boxBGColor;
                    _centersLbl.TextColor = boxFGColor;
                    _centersLbl.OnDraw(g, false);
                    break;
                case 5:
                    BaseGlobals.FillRectangle(g, boxBGColor, 6, 82, 15, 14, false);
                    _tracksLbl.BackColor = boxBGColor;
                    _tracksLbl.TextColor = boxFGColor;
                    _tracksLbl.OnDraw(g, false);
                    break;
                case 6:
                    BaseGlobals.FillRectangle(g, boxBGColor, 6, FIRST_ITEM_Y + Y_OFFSET * 6, 15, 14, false);
                    _sliderLbl.BackColor = boxBGColor;
                    _sliderLbl.TextColor = boxFGColor;
                    _sliderLbl.OnDraw(g, false);
                    break;
            }

            // Highlighting uses the same box, polygon and colours as OnPaint, so both paths render
            // a selected row the same way.
            switch (newWnd)
            {
                case 0:
                    pts = new Point[6];
                    pts[0] = new Point(9, 22);
                    pts[1] = new Point(9, 25);
                    pts[2] = new Point(12, 28);
                    pts[3] = new Point(18, 22);
                    pts[4] = new Point(18, 19);
                    pts[5] = new Point(12, 25);
                    
                    BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y, 15, 14, false);
                    _hiddenLbl.BackColor = highlightColor;
                    _hiddenLbl.TextColor = boxBGColor;
                    _hiddenLbl.OnDraw(g, false);
                    // Here the arrow is filled after the label is drawn, whereas OnPaint draws the
                    // labels last. The label does not cover the box, so the result is the same.
                    BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
                    break;
                case 1:
                    pts = new Point[6];
                    pts[0] = new Point(9, 22 + Y_OFFSET);
                    pts[1] = new Point(9, 25 + Y_OFFSET);
                    pts[2] = new Point(12, 28 + Y_OFFSET);
                    pts[3] = new Point(18, 22 + Y_OFFSET);
                    pts[4] = new Point(18, 19 + Y_OFFSET);
                    pts[5] = new Point(12, 25 + Y_OFFSET);

                    BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET, 15, 14, false);
                    _autoLbl.BackColor = highlightColor;
                    _autoLbl.TextColor = boxBGColor;
                    _autoLbl.OnDraw(g, false);
                    BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
                    break;
                case 2:
                    pts = new Point[6];
                    pts[0] = new Point(9, 22 + Y_OFFSET * 2);
                    pts[1] = new Point(9, 25 + Y_OFFSET * 2);
                    pts[2] = new Point(12, 28 + Y_OFFSET * 2);
                    pts[3] = new Point(18, 22 + Y_OFFSET * 2);
                    pts[4] = new Point(18, 19 + Y_OFFSET * 2);
                    pts[5] = new Point(12, 25 + Y_OFFSET * 2);

                    BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 2, 15, 14, false);
                    _savedLbl.BackColor = highlightColor;
                    _savedLbl.TextColor = boxBGColor;
                    _savedLbl.OnDraw(g, false);
                    BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
                    break;
                case 3:
                    pts = new Point[6];
                    pts[0] = new Point(9, 22 + Y_OFFSET * 3);
                    pts[1] = new Point(9, 25 + Y_OFFSET * 3);
                    pts[2] = new Point(12, 28 + Y_OFFSET * 3);
                    pts[3] = new Point(18, 22 + Y_OFFSET * 3);
                    pts[4] = new Point(18, 19 + Y_OFFSET * 3);
                    pts[5] = new Point(12, 25 + Y_OFFSET * 3);

                    BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 3, 15, 14, false);
                    _scaleLbl.BackColor = highlightColor;
                    _scaleLbl.TextColor = boxBGColor;
                    _scaleLbl.OnDraw(g, false);
                    BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
                    break;
                case 4:
                    pts = new Point[6];
                    pts[0] = new Point(9, 22 + Y_OFFSET * 4);
                    pts[1] = new Point(9, 25 + Y_OFFSET * 4);
                    pts[2] = new Point(12, 28 + Y_OFFSET * 4);
                    pts[3] = new Point(18, 22 + Y_OFFSET * 4);
                    pts[4] = new Point(18, 19 + Y_OFFSET * 4);
                    pts[5] = new Point(12, 25 + Y_OFFSET * 4);

                    BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 4, 15, 14, false);
                    _centersLbl.BackColor = highlightColor;
                    _centersLbl.TextColor = boxBGColor;
                    _centersLbl.OnDraw(g, false);
                    BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
                    break;
                case 5:
                    pts = new Point[6];
                    pts[0] = new Point(9, 22 + Y_OFFSET * 5);
                    pts[1] = new Point(9, 25 + Y_OFFSET * 5);
                    pts[2] = new Point(12, 28 + Y_OFFSET * 5);
                    pts[3] = new Point(18, 22 + Y_OFFSET * 5);
                    pts[4] = new Point(18, 19 + Y_OFFSET * 5);
                    pts[5] = new Point(12, 25 + Y_OFFSET * 5);

                    BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 5, 15, 14, false);
                    _tracksLbl.BackColor = highlightColor;
                    _tracksLbl.TextColor = boxBGColor;
                    _tracksLbl.OnDraw(g, false);
                    BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
                    break;
                case 6:
                    pts = new Point[6];
                    pts[0] = new Point(9, 22 + Y_OFFSET * 6);
                    pts[1] = new Point(9, 25 + Y_OFFSET * 6);
                    pts[2] = new Point(12, 28 + Y_OFFSET * 6);
                    pts[3] = new Point(18, 22 + Y_OFFSET * 6);
                    pts[4] = new Point(18, 19 + Y_OFFSET * 6);
                    pts[5] = new Point(12, 25 + Y_OFFSET * 6);

                    BaseGlobals.FillRectangle(g, highlightColor, 6, FIRST_ITEM_Y + Y_OFFSET * 6, 15, 14, false);
                    _sliderLbl.BackColor = highlightColor;
                    _sliderLbl.TextColor = boxBGColor;
                    _sliderLbl.OnDraw(g, false);
                    BaseGlobals.FillPolygon(g, boxBGColor, pts, false);
                    break;
            }

            // The Graphics came from CreateGraphics in this method, so it is released here.
            g.Dispose();
        }
        #endregion Utility functions
    }
}
