/*
 * Shows a vertical menu of rows (Hidden, Presence, Volume, Speed and up to eight numbered Class
 * rows) in which one row is highlighted with a blue square and a white tick. Rows are indexed 0 to
 * 11: 0 to 3 are the fixed rows and 4 to 11 map to class labels 0 to 7. OnPaint renders the menu
 * into the inherited _bitmap from _curWindow. A left-button press and drag use GetMenuItem to
 * hit-test rows and SelectMenuItem to move the highlight directly on screen. Releasing the button
 * commits the highlighted row to _curWindow and raises SidebarWindowChanged with its index.
 */
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
	public class VerificationSidebarMenu : BaseDlgBox
	{
		#region Member Variables (11)

		/// <summary>
		/// Row whose highlight SelectMenuItem removes next: the committed row on a press, then the
		/// previously hovered row during a drag.
		/// </summary>
		private int _prevWindow;
		/// <summary>
		/// Row highlighted while the left button is held; it becomes _curWindow on release if it
		/// differs.
		/// </summary>
		private int _newWindow;
		/// <summary>
		/// Committed row index, 0 to 11; OnPaint highlights it and SidebarWindowChanged reports it.
		/// It starts at 2, the Volume row.
		/// </summary>
		private int _curWindow;
		/// <summary>
		/// Picks the arrow prefix on the Hidden label: "(&gt;&gt;)" when true and "(&lt;&lt;)" when
		/// false. Only OnPaint reads it.
		/// </summary>
		private bool _leftSide;
		/// <summary>
		/// True only after a left press on a valid row; it makes OnMouseMove track rows and lets
		/// OnMouseUp commit.
		/// </summary>
		private bool _mouseDown;
		/// <summary>
		/// Number of class rows shown. It sets the height and the highest accepted row index, 3 +
		/// _numClasses; with 3 classes, rows 0 to 6 respond to the mouse.
		/// </summary>
		private int _numClasses;

		private CALDAVIOBaseLabel _hiddenLbl;
		private CALDAVIOBaseLabel _presenceLbl;
		private CALDAVIOBaseLabel _volumeLbl;
		private CALDAVIOBaseLabel _speedLbl;
		/// <summary>
		/// Always holds eight labels, for rows 4 to 11; only the first _numClasses are recolored
		/// and drawn.
		/// </summary>
		private CALDAVIOBaseLabel[] _classLbl;

		#endregion Member Variables

		#region Delegates and Events (2)

		/// <summary>
		/// Raised only from OnMouseUp, when a tracked press commits a row different from the
		/// current one; the int is the new _curWindow, 0 to 11.
		/// </summary>
		public event SidebarMenuEvent SidebarWindowChanged;

		public delegate void SidebarMenuEvent(object sender, int window);

		#endregion Delegates and Events

		#region Constructors (1)

		public VerificationSidebarMenu(int numClasses)
		{
			// Rows are 14 tall on a 16-unit pitch starting at y 17, so each class row left out
			// trims 16 from the full 220: 8 classes give 220, and 5 give 220 − 3·16 = 172.
			Width = BaseGlobals.MultiAdjust(106);
			Height = BaseGlobals.MultiAdjust(220 - ((8 - numClasses) * 16));
			_prevWindow = 2;
			_newWindow = 2;
			_curWindow = 2;
			_leftSide = true;
			_mouseDown = false;
			_numClasses = numClasses;
			DragAbility = DragState.Forbidden;

			// One bold font shared by every label.
			Font ft = new Font("Tahoma", 8, FontStyle.Bold);

			// Each label spans x 21 to 101; the 15-wide strip from x 6 to 21 on its left holds the
			// highlight square and tick.
			_hiddenLbl = new CALDAVIOBaseLabel(new Rectangle(21, 17, 80, 14));
			_hiddenLbl.TextFont = ft;
			_hiddenLbl.TextColor = Color.Black;
			// This initial prefix matches _leftSide starting as true; OnPaint rewrites it on each
			// paint.
			_hiddenLbl.Text = "(>>) " + SSMHDStrings.STR("Hidden");
			_hiddenLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterHor;

			_presenceLbl = new CALDAVIOBaseLabel(new Rectangle(21, 33, 80, 14));
			_presenceLbl.TextFont = ft;
			_presenceLbl.TextColor = Color.Black;
			_presenceLbl.Text = SSMHDStrings.STR("Presence");
			_presenceLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterHor;

			_volumeLbl = new CALDAVIOBaseLabel(new Rectangle(21, 49, 80, 14));
			_volumeLbl.TextFont = ft;
			_volumeLbl.TextColor = Color.Black;
			_volumeLbl.Text = SSMHDStrings.STR("Volume");
			_volumeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterHor;

			_speedLbl = new CALDAVIOBaseLabel(new Rectangle(21, 65, 80, 14));
			_speedLbl.TextFont = ft;
			_speedLbl.TextColor = Color.Black;
			_speedLbl.Text = SSMHDStrings.STR("Speed");
			_speedLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterHor;

			// All eight class labels are built even when fewer are shown, so row index minus 4
			// always indexes a label; their y positions continue the 16-unit pitch from 81 to 193.
			_classLbl = new CALDAVIOBaseLabel[8] {
				new CALDAVIOBaseLabel(new Rectangle(21, 81, 80, 14)),
				new CALDAVIOBaseLabel(new Rectangle(21, 97, 80, 14)),
				new CALDAVIOBaseLabel(new Rectangle(21, 113, 80, 14)),
				new CALDAVIOBaseLabel(new Rectangle(21, 129, 80, 14)),
				new CALDAVIOBaseLabel(new Rectangle(21, 145, 80, 14)),
				new CALDAVIOBaseLabel(new Rectangle(21, 161, 80, 14)),
				new CALDAVIOBaseLabel(new Rectangle(21, 177, 80, 14)),
				new CALDAVIOBaseLabel(new Rectangle(21, 193, 80, 14))
			};
			for (int iter = 0; iter < 8; iter++)
			{
				_classLbl[iter].TextFont = ft;
				_classLbl[iter].TextColor = Color.Black;
				// Class rows are numbered from 1, so _classLbl[0] reads "Class 1".
				_classLbl[iter].Text = SSMHDStrings.STR("Class") + " " + (iter + 1).ToString();
				_classLbl[iter].TextAlign = CALDAVIOBaseLabel.Alignment.CenterHor;
			}
		}

		#endregion Constructors

		#region Public Properties (2)

		/// <summary>
		/// Setting it only stores the index: no event is raised and nothing redraws until the next
		/// OnPaint, which highlights this row.
		/// </summary>
		public int CurrentWindow
		{
			get
			{
				return _curWindow;
			}
			set
			{
				_curWindow = value;
			}
		}

		/// <summary>
		/// Takes effect on the next OnPaint, which rebuilds the Hidden label's text from it.
		/// </summary>
		public bool LeftSide
		{
			get
			{
				return _leftSide;
			}
			set
			{
				_leftSide = value;
			}
		}

		#endregion Public Properties

		#region Protected Methods (4)

		/// <summary>
		/// Rebuilds the menu into _bitmap from the current state on each paint. It resets every
		/// shown label to black on white, marks only _curWindow, and then draws the labels, so the
		/// labels reflect the committed row rather than any highlight left from a drag.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);

			// Change Width/Height
			if (Width != BaseGlobals.MultiAdjust(106) || Height != BaseGlobals.MultiAdjust(220 - ((8 - _numClasses) * 16)))
			{
				// If anything has resized the box, this forces it back to the constructor's size
				// so the fixed row coordinates still fit.
				Width = BaseGlobals.MultiAdjust(106);
				Height = BaseGlobals.MultiAdjust(220 - ((8 - _numClasses) * 16));
			}

			Point[] pts;

			// Colors
			Color blk = Color.Black;
			Color wht = Color.White;
			Color blu = Color.DarkBlue;

			// Change text
			if (_leftSide)
			{
				// Recomputed on every paint, so a change to LeftSide shows without any other call.
				_hiddenLbl.Text = "(>>) " + SSMHDStrings.STR("Hidden");
			}
			else
			{
				_hiddenLbl.Text = "(<<) " + SSMHDStrings.STR("Hidden");
			}

			// Adjust colors of labels
			_hiddenLbl.TextColor = blk;
			// Every shown label goes back to black on white first, so only the row picked by the
			// switch below ends up highlighted.
			_hiddenLbl.BackColor = wht;
			_presenceLbl.TextColor = blk;
			_presenceLbl.BackColor = wht;
			_volumeLbl.TextColor = blk;
			_volumeLbl.BackColor = wht;
			_speedLbl.TextColor = blk;
			_speedLbl.BackColor = wht;
			for (int iter = 0; iter < _numClasses; iter++)
			{
				_classLbl[iter].TextColor = blk;
				_classLbl[iter].BackColor = wht;
			}

			// Each case fills the blue 15×14 square at x 6 beside its row, inverts that label to
			// white on blue, and draws a white tick inside the square. The tick points are offsets
			// from the row top; for row 0 at y 17 they are y 22, 25, 28, 22, 19, 25, that is +5,
			// +8, +11, +5, +2, +8.
			switch (_curWindow)
			{
				case 0:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 22),
						new Point(9, 25),
						new Point(12, 28),
						new Point(18, 22),
						new Point(18, 19),
						new Point(12, 25)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 17, 15, 14, false);
					_hiddenLbl.BackColor = blu;
					_hiddenLbl.TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 1:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 38),
						new Point(9, 41),
						new Point(12, 44),
						new Point(18, 38),
						new Point(18, 35),
						new Point(12, 41)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 33, 15, 14, false);
					_presenceLbl.BackColor = blu;
					_presenceLbl.TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 2:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 54),
						new Point(9, 57),
						new Point(12, 60),
						new Point(18, 54),
						new Point(18, 51),
						new Point(12, 57)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 49, 15, 14, false);
					_volumeLbl.BackColor = blu;
					_volumeLbl.TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 3:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 70),
						new Point(9, 73),
						new Point(12, 76),
						new Point(18, 70),
						new Point(18, 67),
						new Point(12, 73)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 65, 15, 14, false);
					_speedLbl.BackColor = blu;
					_speedLbl.TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				// Rows 4 to 11 use _classLbl[row − 4]; row 4 is Class 1 at y 81.
				case 4:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 86),
						new Point(9, 89),
						new Point(12, 92),
						new Point(18, 86),
						new Point(18, 83),
						new Point(12, 89)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 81, 15, 14, false);
					_classLbl[0].BackColor = blu;
					_classLbl[0].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 5:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 102),
						new Point(9, 105),
						new Point(12, 108),
						new Point(18, 102),
						new Point(18, 99),
						new Point(12, 105)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 97, 15, 14, false);
					_classLbl[1].BackColor = blu;
					_classLbl[1].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 6:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 118),
						new Point(9, 121),
						new Point(12, 124),
						new Point(18, 118),
						new Point(18, 115),
						new Point(12, 121)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 113, 15, 14, false);
					_classLbl[2].BackColor = blu;
					_classLbl[2].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 7:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 134),
						new Point(9, 137),
						new Point(12, 140),
						new Point(18, 134),
						new Point(18, 131),
						new Point(12, 137)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 129, 15, 14, false);
					_classLbl[3].BackColor = blu;
					_classLbl[3].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 8:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 150),
						new Point(9, 153),
						new Point(12, 156),
						new Point(18, 150),
						new Point(18, 147),
						new Point(12, 153)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 145, 15, 14, false);
					_classLbl[4].BackColor = blu;
					_classLbl[4].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 9:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 166),
						new Point(9, 169),
						new Point(12, 172),
						new Point(18, 166),
						new Point(18, 163),
						new Point(12, 169)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 161, 15, 14, false);
					_classLbl[5].BackColor = blu;
					_classLbl[5].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 10:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 182),
						new Point(9, 185),
						new Point(12, 188),
						new Point(18, 182),
						new Point(18, 179),
						new Point(12, 185)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 177, 15, 14, false);
					_classLbl[6].BackColor = blu;
					_classLbl[6].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 11:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
							new Point(9, 198),
							new Point(9, 201),
							new Point(12, 204),
							new Point(18, 198),
							new Point(18, 195),
							new Point(12, 201)
						};
					BaseGlobals.FillRectangle(g, blu, 6, 193, 15, 14, false);
					_classLbl[7].BackColor = blu;
					_classLbl[7].TextColor = wht;
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				// Any other index, including negatives, leaves every row unhighlighted.
				default:
					break;
			}

			// Draw labels
			_hiddenLbl.OnDraw(g, false);
			_presenceLbl.OnDraw(g, false);
			_volumeLbl.OnDraw(g, false);
			_speedLbl.OnDraw(g, false);
			// Only the first _numClasses class labels are drawn, matching the ones recolored
			// above.
			for (int iter = 0; iter < _numClasses; iter++)
			{
				_classLbl[iter].OnDraw(g, false);
			}

			// Draw bitmap to window
			base.OnPaint(e);

			// Graphics
			g.Dispose();
		}

		/// <summary>
		/// Starts a selection: a left press on a valid row records the committed row as _prevWindow
		/// and the pressed row as _newWindow, then moves the on-screen highlight at once. The
		/// commit waits for OnMouseUp.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
				int newWnd = GetMenuItem(e.X, e.Y);
				// GetMenuItem can return up to 11 whatever _numClasses is, so rows past the last
				// shown class are filtered out here. A press on a gap or a hidden row leaves
				// _mouseDown false, and the release then does nothing.
				if (newWnd < 0 || newWnd > (3 + _numClasses))
				{
					return;
				}

				_mouseDown = true;
				_prevWindow = _curWindow;
				_newWindow = newWnd;

				// If nothing to draw, return
				if (_prevWindow == _newWindow)
				{
					return;
				}

				// Select the menu item
				SelectMenuItem(_prevWindow, _newWindow);
			}
		}

		/// <summary>
		/// While a press is tracked, the highlight follows the pointer row by row and base handling
		/// is skipped. The base handler runs only when no press is being tracked.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Mouse is down, so we are moving to other menu items
			if (_mouseDown)
			{
				int newWnd = GetMenuItem(e.X, e.Y);
				// Positions over gaps or hidden rows are ignored, so _newWindow keeps the last
				// valid row.
				if (newWnd < 0 || newWnd > (3 + _numClasses))
				{
					return;
				}

				// The row just highlighted becomes the one to clear, so exactly one row stays
				// highlighted during the drag.
				_prevWindow = _newWindow;
				_newWindow = newWnd;

				// If nothing to draw, return
				if (_prevWindow == _newWindow)
				{
					return;
				}

				// Select the menu item
				SelectMenuItem(_prevWindow, _newWindow);
			}
			else
			{
				base.OnMouseMove(e);
			}
		}

		/// <summary>
		/// Commits only when a tracked left-button press ends on a row other than the committed
		/// one. The release position is not hit-tested, so the last valid hovered row is the one
		/// committed, even if the pointer has left the rows.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if ((e.Button == MouseButtons.Left) && _mouseDown && (_newWindow != _curWindow))
			{
				_curWindow = _newWindow;

				// Since a menu item has been selected, redraw the window
				if (SidebarWindowChanged != null)
				{
					// Example: with _curWindow 2, pressing on Speed and releasing sets _curWindow
					// to 3 and passes 3 to subscribers.
					SidebarWindowChanged(this, _curWindow);
				}
			}

			// Cleared on every release of any button, so later moves without a new press do not
			// drag the highlight.
			_mouseDown = false;
		}

		#endregion Protected Methods

		#region Private Methods (2)

		/// <summary>
		/// Maps a point to a row index 0 to 11, or -1. x must lie within MultiAdjust(4) of both
		/// edges, and y must fall strictly inside one row's band, so band edges and the gaps
		/// between bands give -1. If MultiAdjust leaves values unchanged, y = 40 lies in (33, 47)
		/// and yields 1 (Presence), while y = 32 matches no band and yields -1.
		/// </summary>
		private int GetMenuItem(int x, int y)
		{
			// Change the menu window accordingly
			if ((x < BaseGlobals.MultiAdjust(4)) || (x > (Width - BaseGlobals.MultiAdjust(4))))
			{
				return -1;
			}

			// Every bound here passes through BaseGlobals.MultiAdjust, and the bands are tested in
			// order from the top row down.
			if ((y > BaseGlobals.MultiAdjust(17)) && (y < BaseGlobals.MultiAdjust(31)))
			{
				return 0;
			}
			else if ((y > BaseGlobals.MultiAdjust(33)) && (y < BaseGlobals.MultiAdjust(47)))
			{
				return 1;
			}
			else if ((y > BaseGlobals.MultiAdjust(49)) && (y < BaseGlobals.MultiAdjust(63)))
			{
				return 2;
			}
			else if ((y > BaseGlobals.MultiAdjust(65)) && (y < BaseGlobals.MultiAdjust(79)))
			{
				return 3;
			}
			else if ((y > BaseGlobals.MultiAdjust(81)) && (y < BaseGlobals.MultiAdjust(93)))
			{
				return 4;
			}
			else if ((y > BaseGlobals.MultiAdjust(95)) && (y < BaseGlobals.MultiAdjust(109)))
			{
				return 5;
			}
			else if ((y > BaseGlobals.MultiAdjust(111)) && (y < BaseGlobals.MultiAdjust(125)))
			{
				return 6;
			}
			else if ((y > BaseGlobals.MultiAdjust(127)) && (y < BaseGlobals.MultiAdjust(141)))
			{
				return 7;
			}
			else if ((y > BaseGlobals.MultiAdjust(143)) && (y < BaseGlobals.MultiAdjust(157)))
			{
				return 8;
			}
			else if ((y > BaseGlobals.MultiAdjust(159)) && (y < BaseGlobals.MultiAdjust(173)))
			{
				return 9;
			}
			else if ((y > BaseGlobals.MultiAdjust(175)) && (y < BaseGlobals.MultiAdjust(189)))
			{
				return 10;
			}
			else if ((y > BaseGlobals.MultiAdjust(191)) && (y < BaseGlobals.MultiAdjust(205)))
			{
				return 11;
			}

			return -1;
		}

		/// <summary>
		/// Moves the highlight on the control's screen surface through CreateGraphics rather than
		/// into _bitmap. It first restores prevWnd's square to white and its label to black on
		/// white. It then paints newWnd's blue square, white-on-blue label and white tick with the
		/// same geometry OnPaint uses. An index outside 0 to 11 skips its half.
		/// </summary>
		private void SelectMenuItem(int prevWnd, int newWnd)
		{
			// Both callers check this too; the guard keeps a same-row call from clearing and then
			// repainting the same row.
			if (prevWnd == newWnd)
				return;

			// Colors
			Color blk = Color.Black;
			Color wht = Color.White;
			Color blu = Color.DarkBlue;

			Point[] pts;
			Graphics g = CreateGraphics();

			// White out the previous window's shortcut item
			switch (prevWnd)
			{
				// The white fill covers the whole 15×14 square, which also erases the old tick, so
				// no polygon is needed to unhighlight.
				case 0:
					// Delete the previous window shortcut item color in the menu
					BaseGlobals.FillRectangle(g, wht, 6, 17, 15, 14, false);
					_hiddenLbl.BackColor = wht;
					_hiddenLbl.TextColor = blk;
					_hiddenLbl.OnDraw(g, false);
					break;
				case 1:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 33, 15, 14, false);
					_presenceLbl.BackColor = wht;
					_presenceLbl.TextColor = blk;
					_presenceLbl.OnDraw(g, false);
					break;
				case 2:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 49, 15, 14, false);
					_volumeLbl.BackColor = wht;
					_volumeLbl.TextColor = blk;
					_volumeLbl.OnDraw(g, false);
					break;
				case 3:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 65, 15, 14, false);
					_speedLbl.BackColor = wht;
					_speedLbl.TextColor = blk;
					_speedLbl.OnDraw(g, false);
					break;
				case 4:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 81, 15, 14, false);
					_classLbl[0].BackColor = wht;
					_classLbl[0].TextColor = blk;
					_classLbl[0].OnDraw(g, false);
					break;
				case 5:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 97, 15, 14, false);
					_classLbl[1].BackColor = wht;
					_classLbl[1].TextColor = blk;
					_classLbl[1].OnDraw(g, false);
					break;
				case 6:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 113, 15, 14, false);
					_classLbl[2].BackColor = wht;
					_classLbl[2].TextColor = blk;
					_classLbl[2].OnDraw(g, false);
					break;
				case 7:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 129, 15, 14, false);
					_classLbl[3].BackColor = wht;
					_classLbl[3].TextColor = blk;
					_classLbl[3].OnDraw(g, false);
					break;
				case 8:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 145, 15, 14, false);
					_classLbl[4].BackColor = wht;
					_classLbl[4].TextColor = blk;
					_classLbl[4].OnDraw(g, false);
					break;
				case 9:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 161, 15, 14, false);
					_classLbl[5].BackColor = wht;
					_classLbl[5].TextColor = blk;
					_classLbl[5].OnDraw(g, false);
					break;
				case 10:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 177, 15, 14, false);
					_classLbl[6].BackColor = wht;
					_classLbl[6].TextColor = blk;
					_classLbl[6].OnDraw(g, false);
					break;
				case 11:
					// White it out
					BaseGlobals.FillRectangle(g, wht, 6, 193, 15, 14, false);
					_classLbl[7].BackColor = wht;
					_classLbl[7].TextColor = blk;
					_classLbl[7].OnDraw(g, false);
					break;
				default:
					break;
			}

			// Set the colors on the newly selected menu item
			switch (newWnd)
			{
				// Here the label is drawn before the tick; the two do not overlap, since the tick
				// lies within x 9 to 18 and the label starts at x 21.
				case 0:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 22),
						new Point(9, 25),
						new Point(12, 28),
						new Point(18, 22),
						new Point(18, 19),
						new Point(12, 25)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 17, 15, 14, false);
					_hiddenLbl.BackColor = blu;
					_hiddenLbl.TextColor = wht;
					_hiddenLbl.OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 1:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 38),
						new Point(9, 41),
						new Point(12, 44),
						new Point(18, 38),
						new Point(18, 35),
						new Point(12, 41)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 33, 15, 14, false);
					_presenceLbl.BackColor = blu;
					_presenceLbl.TextColor = wht;
					_presenceLbl.OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 2:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 54),
						new Point(9, 57),
						new Point(12, 60),
						new Point(18, 54),
						new Point(18, 51),
						new Point(12, 57)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 49, 15, 14, false);
					_volumeLbl.BackColor = blu;
					_volumeLbl.TextColor = wht;
					_volumeLbl.OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 3:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 70),
						new Point(9, 73),
						new Point(12, 76),
						new Point(18, 70),
						new Point(18, 67),
						new Point(12, 73)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 65, 15, 14, false);
					_speedLbl.BackColor = blu;
					_speedLbl.TextColor = wht;
					_speedLbl.OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 4:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 86),
						new Point(9, 89),
						new Point(12, 92),
						new Point(18, 86),
						new Point(18, 83),
						new Point(12, 89)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 81, 15, 14, false);
					_classLbl[0].BackColor = blu;
					_classLbl[0].TextColor = wht;
					_classLbl[0].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 5:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 102),
						new Point(9, 105),
						new Point(12, 108),
						new Point(18, 102),
						new Point(18, 99),
						new Point(12, 105)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 97, 15, 14, false);
					_classLbl[1].BackColor = blu;
					_classLbl[1].TextColor = wht;
					_classLbl[1].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 6:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 118),
						new Point(9, 121),
						new Point(12, 124),
						new Point(18, 118),
						new Point(18, 115),
						new Point(12, 121)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 113, 15, 14, false);
					_classLbl[2].BackColor = blu;
					_classLbl[2].TextColor = wht;
					_classLbl[2].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 7:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 134),
						new Point(9, 137),
						new Point(12, 140),
						new Point(18, 134),
						new Point(18, 131),
						new Point(12, 137)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 129, 15, 14, false);
					_classLbl[3].BackColor = blu;
					_classLbl[3].TextColor = wht;
					_classLbl[3].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 8:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 150),
						new Point(9, 153),
						new Point(12, 156),
						new Point(18, 150),
						new Point(18, 147),
						new Point(12, 153)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 145, 15, 14, false);
					_classLbl[4].BackColor = blu;
					_classLbl[4].TextColor = wht;
					_classLbl[4].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 9:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 166),
						new Point(9, 169),
						new Point(12, 172),
						new Point(18, 166),
						new Point(18, 163),
						new Point(12, 169)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 161, 15, 14, false);
					_classLbl[5].BackColor = blu;
					_classLbl[5].TextColor = wht;
					_classLbl[5].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 10:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 182),
						new Point(9, 185),
						new Point(12, 188),
						new Point(18, 182),
						new Point(18, 179),
						new Point(12, 185)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 177, 15, 14, false);
					_classLbl[6].BackColor = blu;
					_classLbl[6].TextColor = wht;
					_classLbl[6].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				case 11:
					// Set the new window shortcut item colors in the menu
					pts = new Point[6] {
						new Point(9, 198),
						new Point(9, 201),
						new Point(12, 204),
						new Point(18, 198),
						new Point(18, 195),
						new Point(12, 201)
					};
					BaseGlobals.FillRectangle(g, blu, 6, 193, 15, 14, false);
					_classLbl[7].BackColor = blu;
					_classLbl[7].TextColor = wht;
					_classLbl[7].OnDraw(g, false);
					BaseGlobals.FillPolygon(g, wht, pts, false);
					break;
				default:
					break;
			}

			// Releases the Graphics from CreateGraphics; what it drew stays on screen until the
			// control is next repainted.
			g.Dispose();
		}

		#endregion Private Methods
	}
}
