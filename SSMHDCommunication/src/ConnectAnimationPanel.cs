/*
 * Animates a small connection indicator made of arrow images, driven by a WinForms timer. Setting
 * ConnectionState picks a status text, resets the two scroll counters and starts the timer for
 * every state except disconnected. Each tick calls Animate, which moves the arrow items for the
 * current state and invalidates the panel. Each arrow has two copies, so that as the counters wrap
 * around the panel width one copy slides in while the other slides out. OnPaint builds the frame
 * in the inherited _bitmap and copies only the clip rectangle to the screen.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using LorvoRa;
using HDProtocol;
using SSMHDLanguage;

namespace SSMHDCommunication
{
	public class ConnectAnimationPanel : TextImagePanel
	{
		/// <summary>
		/// Starts at disconnected, and the setter ignores a repeat of the current value, so
		/// assigning disconnected before any other state changes nothing and leaves _statusString
		/// null.
		/// </summary>
		CommStatus _connectionState = CommStatus.disconnected;
		
		/// <summary>
		/// Horizontal offsets added to the arrows' home X. _iterator starts at the red arrow's X (0
		/// in both sizes) and _iterator2 at minus the panel width, which keeps the two arrow copies
		/// about half a lap apart. Both wrap to -Rect.Width once they pass Rect.Width.
		/// </summary>
		int _iterator;
		int _iterator2;
		
		/// <summary>
		/// A Windows Forms timer raises Tick on the UI thread, so Animate can change items and call
		/// Invalidate directly.
		/// </summary>
		System.Windows.Forms.Timer _animationTimer = null;
			
		/// <summary>
		/// Home positions of the arrows in the small layout, relative to this panel; Animate
		/// offsets them by the counters on each tick.
		/// </summary>
		int _redSmArrowX;
		int _greenSmArrowX;
		int _redSmArrowY;
		int _greenSmArrowY;
		
		/// <summary>
		/// Home positions of the arrows in the large layout, used by Animate in the same way as the
		/// small ones.
		/// </summary>
		int _redLgArrowX;
		int _greenLgArrowX;
		int _redLgArrowY;
		int _greenLgArrowY;

		/// <summary>
		/// Set once in the constructor. It picks the layout, the arrow images, the step of 1 or 2
		/// pixels per tick and the vertical lift yMod.
		/// </summary>
		bool _small;

		string _statusString;

		/// <summary>
		/// Builds five image items in a fixed order: red, green, second red, second green, error.
		/// Animate reaches them by position 0 to 4 in _images, so both branches must keep that
		/// order.
		/// </summary>
		public ConnectAnimationPanel (bool small)
		{
			ShowBackgroundImage = true;
			CropBackgroundImage = true;

			BackgroundImageEnabled = BackgroundImageType.HD;
			BackgroundImageDisabled = BackgroundImageType.HD;
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			
			ShowBorder = false;
			
			_connectionState = CommStatus.disconnected;
			
			_small = small;
			
			if (_small == true)
			{
				// Rect also fixes the wrap range: with a width of 23, the counters run from -23 to
				// 23.
				Rect = new Rectangle(158, 6, 23, 23);
				
				ArrayList redArrowImages = new ArrayList();
				redArrowImages.Add("SSMHDCommunication.graphics.RedConnectS.png");
				redArrowImages.Add("SSMHDCommunication.graphics.RedConnectM.png");
				redArrowImages.Add("SSMHDCommunication.graphics.RedConnectL.png");
				_redSmArrowX = 0;
				_redSmArrowY = 9;
				ImagePanelItem redArrow = new ImagePanelItem ("RedConnect", new CALDAVIOBaseImage (redArrowImages), new Point(_redSmArrowX, _redSmArrowY));
				AddImage (redArrow);

				ArrayList greenArrowImages = new ArrayList();
				greenArrowImages.Add("SSMHDCommunication.graphics.GreenConnectS.png");
				greenArrowImages.Add("SSMHDCommunication.graphics.GreenConnectM.png");
				greenArrowImages.Add("SSMHDCommunication.graphics.GreenConnectL.png");
				_greenSmArrowX = 8;
				_greenSmArrowY = 0;
				ImagePanelItem greenArrow = new ImagePanelItem ("GreenConnect", new CALDAVIOBaseImage (greenArrowImages), new Point(_greenSmArrowX, _greenSmArrowY));
				AddImage (greenArrow);
				
				ArrayList redArrowImages2 = new ArrayList();
				redArrowImages2.Add("SSMHDCommunication.graphics.RedConnectS.png");
				redArrowImages2.Add("SSMHDCommunication.graphics.RedConnectM.png");
				redArrowImages2.Add("SSMHDCommunication.graphics.RedConnectL.png");
				// The second red copy starts one full width to the left, matching the starting
				// value of _iterator2, so it enters as the first copy crosses.
				redArrow = new ImagePanelItem ("RedConnect2", new CALDAVIOBaseImage (redArrowImages2), new Point(0 - Rect.Width, _redSmArrowY));
				AddImage (redArrow);

				ArrayList greenArrowImages2 = new ArrayList();
				greenArrowImages2.Add("SSMHDCommunication.graphics.GreenConnectS.png");
				greenArrowImages2.Add("SSMHDCommunication.graphics.GreenConnectM.png");
				greenArrowImages2.Add("SSMHDCommunication.graphics.GreenConnectL.png");
				// The second green copy starts one width to the right, because Animate subtracts
				// the counter from the green X and moves green arrows leftward.
				greenArrow = new ImagePanelItem ("GreenConnect2", new CALDAVIOBaseImage (greenArrowImages2), new Point(Rect.Width, _greenSmArrowY));
				AddImage (greenArrow);
				
				ArrayList errorSmallArrowImages = new ArrayList();
				errorSmallArrowImages.Add("SSMHDCommunication.graphics.ErrorSmallS.png");
				errorSmallArrowImages.Add("SSMHDCommunication.graphics.ErrorSmallM.png");
				errorSmallArrowImages.Add("SSMHDCommunication.graphics.ErrorSmallL.png");
				ImagePanelItem errorSmallArrow = new ImagePanelItem ("ErrorSmall", new CALDAVIOBaseImage (errorSmallArrowImages), new Point(2, 2));
				// Starts hidden; Animate shows this item only while the state is canceling.
				errorSmallArrow.State = ItemState.hidden;
				AddImage (errorSmallArrow);

				// Counters start in step with the positions of the two red copies.
				this._iterator = _redSmArrowX;
				this._iterator2 = 0 - Rect.Width;
			}

			if (_small == false)
			{
				// Width 47 here. With the step of 2 per tick used for this size, _iterator goes 0,
				// 2, ... 48 and then wraps to -47.
				Rect = new Rectangle(26, 41, 47, 38);

				ArrayList redArrowImages = new ArrayList();
				redArrowImages.Add("SSMHDCommunication.graphics.RedArrowS.png");
				redArrowImages.Add("SSMHDCommunication.graphics.RedArrowM.png");
				redArrowImages.Add("SSMHDCommunication.graphics.RedArrowL.png");
				_redLgArrowX = 0;
				_redLgArrowY = 16;
				ImagePanelItem redArrow = new ImagePanelItem ("RedConnect", new CALDAVIOBaseImage (redArrowImages), new Point(_redLgArrowX, _redLgArrowY));
				AddImage (redArrow);

				ArrayList greenArrowImages = new ArrayList();
				greenArrowImages.Add("SSMHDCommunication.graphics.GreenArrowS.png");
				greenArrowImages.Add("SSMHDCommunication.graphics.GreenArrowM.png");
				greenArrowImages.Add("SSMHDCommunication.graphics.GreenArrowL.png");
				_greenLgArrowX = 19;
				_greenLgArrowY = 0;
				ImagePanelItem greenArrow = new ImagePanelItem ("GreenConnect", new CALDAVIOBaseImage (greenArrowImages), new Point(_greenLgArrowX, _greenLgArrowY));
				AddImage (greenArrow);
				
				ArrayList redArrowImages2 = new ArrayList();
				redArrowImages2.Add("SSMHDCommunication.graphics.RedArrowS.png");
				redArrowImages2.Add("SSMHDCommunication.graphics.RedArrowM.png");
				redArrowImages2.Add("SSMHDCommunication.graphics.RedArrowL.png");
				redArrow = new ImagePanelItem ("RedConnect2", new CALDAVIOBaseImage (redArrowImages2), new Point(0 - Rect.Width, _redLgArrowY));
				AddImage (redArrow);

				ArrayList greenArrowImages2 = new ArrayList();
				greenArrowImages2.Add("SSMHDCommunication.graphics.GreenArrowS.png");
				greenArrowImages2.Add("SSMHDCommunication.graphics.GreenArrowM.png");
				greenArrowImages2.Add("SSMHDCommunication.graphics.GreenArrowL.png");
				greenArrow = new ImagePanelItem ("GreenConnect2", new CALDAVIOBaseImage (greenArrowImages2), new Point(Rect.Width, _greenLgArrowY));
				AddImage (greenArrow);
				
				ArrayList errorLargeArrowImages = new ArrayList();
				errorLargeArrowImages.Add("SSMHDCommunication.graphics.ErrorLargeS.png");
				errorLargeArrowImages.Add("SSMHDCommunication.graphics.ErrorLargeM.png");
				errorLargeArrowImages.Add("SSMHDCommunication.graphics.ErrorLargeL.png");
				ImagePanelItem errorLargeArrow = new ImagePanelItem ("ErrorLarge", new CALDAVIOBaseImage (errorLargeArrowImages), new Point(3, 1));
				errorLargeArrow.State = ItemState.hidden;
				AddImage (errorLargeArrow);

				this._iterator = _redLgArrowX;
				this._iterator2 = 0 - Rect.Width;
			}

			PanelImageItemMouseDown += new PanelImageItemEvent (ConnectImageItemMouseDown);
			PanelImageItemMouseUp += new PanelImageItemEvent (ConnectImageItemMouseUp);
			
			PanelImageItemClick += new PanelImageItemEvent (ConnectMenuImageItemClicked);
			
			// Created disabled; the ConnectionState setter starts it. The first tick comes after
			// 300 ms, after which Animate lowers the interval to 50 ms and never raises it again,
			// so later restarts also tick every 50 ms.
			_animationTimer = new System.Windows.Forms.Timer ();
			_animationTimer.Tick += new EventHandler (AnimationTimerTick);
			_animationTimer.Interval = 300;
			_animationTimer.Enabled = false;
		}

		public WxCommunication.CommType ConnectionType { get; set; }
			
		/// <summary>
		/// A real change updates the status text and, except for disconnected, starts the timer;
		/// the arrows only move on the next tick. Disconnected does not stop the timer here: if the
		/// timer is running, the next tick runs Animate's disconnected case, which stops it and
		/// puts the arrows back home.
		/// </summary>
		public CommStatus ConnectionState
		{
			get
			{
				return _connectionState;
			}

			set
			{
				// An unchanged value returns here, so repeated assignments of the same state
				// neither rewrite the text nor restart the arrows from their start positions.
				if (value == _connectionState)
				{
					return;
				}
				
				_connectionState = value;
				switch (_connectionState)
				{
					case CommStatus.canceling:
						_statusString = SSMHDStrings.STR("Cancelling");
						_animationTimer.Enabled = true;
						break;
					case CommStatus.connecting:
						_statusString = SSMHDStrings.STR("Connecting");
						_animationTimer.Enabled = true;
						break;
					case CommStatus.connected:
						_statusString = SSMHDStrings.STR("Connected");
						_animationTimer.Enabled = true;
						break;
					case CommStatus.disconnected:
						_statusString = SSMHDStrings.STR("Connect");
						break;
					case CommStatus.noresponse:
						_animationTimer.Enabled = true;
						_statusString = SSMHDStrings.STR("No response...");
						break;
				}
				
				// Counters are reset on every real change, so each new state's animation starts
				// from the home position. _redLgArrowX and _redSmArrowX are both 0 after the
				// constructor, so either assignment yields 0.
				_iterator = _redLgArrowX;
				this._iterator2 = 0 - Rect.Width;
				
				if (_small == true)
				{
					_iterator = _redSmArrowX;
					this._iterator2 = 0 - Rect.Width;
				}
			}
		}
		
		/// <summary>
		/// Null until the state first changes to something other than disconnected; ConnectPanel
		/// copies this text into its label.
		/// </summary>
		public string StatusString
		{
			get
			{
				return _statusString;
			}
		}
		
		/// <summary>
		/// Left empty so the background is drawn only into the off-screen bitmap by OnPaint, never
		/// straight onto the screen.
		/// </summary>
		protected override void OnPaintBackground (PaintEventArgs e)
		{
		}
				
		/// <summary>
		/// Draws background and items into _bitmap, then copies the clip rectangle of that bitmap
		/// to the screen. Source and destination use the same coordinates, so each bitmap pixel
		/// lands on the same client position.
		/// </summary>
		protected override void OnPaint (PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage (_bitmap);
			PaintEventArgs pe = new PaintEventArgs (g, e.ClipRectangle);
			base.OnPaintBackground (pe);

			base.OnPaint (pe);

			e.Graphics.DrawImage (_bitmap, 
				                  e.ClipRectangle.X, e.ClipRectangle.Y, 
				                  e.ClipRectangle, 
				                  System.Drawing.GraphicsUnit.Pixel);
			
			// Only the Graphics wrapper is disposed; _bitmap stays for the next paint.
			g.Dispose ();
		}
		
		void ConnectImageItemMouseDown (string name, int index)
		{
		}
		
		void ConnectImageItemMouseUp (string name, int index)
		{
		}
		
		void ConnectMenuImageItemClicked (string name, int index)
		{
		}
		
		/// <summary>
		/// Runs once per timer tick. It picks home positions and lift for the current size, then
		/// for each moving state advances both counters (by 1 when small, 2 when large), wraps them
		/// and places items 0 to 3. Example, small and connected: red home X is 0 and green home X
		/// is 8. After 5 ticks _iterator is 5, so the first red arrow sits at X 5 and the first
		/// green at X 3, moving in opposite directions.
		/// </summary>
		private void Animate ()
		{
			// The error item shows only while canceling and is hidden in every other state,
			// including on the first tick after leaving canceling.
			if (ConnectionState == CommStatus.canceling)
			{
				((ImagePanelItem)_images[4]).State = ItemState.enabled;
			}
			else
			{
				((ImagePanelItem)_images[4]).State = ItemState.hidden;
			}
			
			int redArrowX = _redSmArrowX;
			int redArrowY = _redSmArrowY;

			int greenArrowX = _greenSmArrowX;
			int greenArrowY = _greenSmArrowY;
			
			// yMod lifts the red arrows while canceling or connecting: 3 pixels small, 7 large.
			// For example, the large red home Y of 16 becomes 9.
			int yMod = 3;
			if (_small == false)
			{
				redArrowX = _redLgArrowX;
				redArrowY = _redLgArrowY;
				
				greenArrowX = _greenLgArrowX;
				greenArrowY = _greenLgArrowY;
				
				yMod = 7;
			}
			
			switch (ConnectionState)
			{
				case CommStatus.canceling:
					_statusString = SSMHDStrings.STR("Cancelling");
					// Set only when it differs, so the interval changes once from the initial 300
					// and then stays at 50.
					if (_animationTimer.Interval != 50)
					{
						_animationTimer.Interval = 50;
					}

					
					// The large layout advances 2 pixels per tick instead of 1, so both sizes
					// cross their width in a similar number of ticks (23 small versus 24 large).
					_iterator++;
					_iterator2++;
					if (_small == false)
					{
						_iterator++;
						_iterator2++;
					}
					
					// Wrapping to minus the width rather than zero restarts the copy one width
					// left of its home, so it slides back in.
					if (_iterator > Rect.Width)
					{
						_iterator = 0 - Rect.Width;
					}
					if (_iterator2 > Rect.Width)
					{
						_iterator2 = 0 - Rect.Width;
					}

					((ImagePanelItem)_images[0]).Location = new Point(redArrowX + _iterator, redArrowY - yMod);
					((ImagePanelItem)_images[0]).State = ItemState.enabled;
					((ImagePanelItem)_images[1]).State = ItemState.hidden;
					
					((ImagePanelItem)_images[2]).Location = new Point(redArrowX + _iterator2, redArrowY - yMod);
					((ImagePanelItem)_images[2]).State = ItemState.enabled;
					((ImagePanelItem)_images[3]).State = ItemState.hidden;
					
					break;
				// Same motion as canceling, but the status text stays as the setter wrote it and
				// the error item stays hidden.
				case CommStatus.connecting:
					if (_animationTimer.Interval != 50)
					{
						_animationTimer.Interval = 50;
					}

					
					_iterator++;
					_iterator2++;
					if (_small == false)
					{
						_iterator++;
						_iterator2++;
					}
					
					if (_iterator > Rect.Width)
					{
						_iterator = 0 - Rect.Width;
					}
					if (_iterator2 > Rect.Width)
					{
						_iterator2 = 0 - Rect.Width;
					}

					((ImagePanelItem)_images[0]).Location = new Point(redArrowX + _iterator, redArrowY - yMod);
					((ImagePanelItem)_images[0]).State = ItemState.enabled;
					((ImagePanelItem)_images[1]).State = ItemState.hidden;
					((ImagePanelItem)_images[2]).Location = new Point(redArrowX + _iterator2, redArrowY - yMod);
					((ImagePanelItem)_images[2]).State = ItemState.enabled;
					((ImagePanelItem)_images[3]).State = ItemState.hidden;
					break;
				// The only state that shows the green arrows. Red copies move right by the
				// counters and green copies move left by the same amounts, both at their home Y
				// without lift.
				case CommStatus.connected:
					if (_animationTimer.Interval != 50)
					{
						_animationTimer.Interval = 50;
					}

					_iterator++;
					_iterator2++;
					if (_small == false)
					{
						_iterator++;
						_iterator2++;
					}

					if (_iterator > Rect.Width)
					{
						_iterator = 0 - Rect.Width;
					}
					if (_iterator2 > Rect.Width)
					{
						_iterator2 = 0 - Rect.Width;
					}

					((ImagePanelItem)_images[0]).Location = new Point(redArrowX + _iterator, redArrowY);
					((ImagePanelItem)_images[0]).State = ItemState.enabled;
					((ImagePanelItem)_images[1]).Location = new Point(greenArrowX - _iterator, greenArrowY);
					((ImagePanelItem)_images[1]).State = ItemState.enabled;
					((ImagePanelItem)_images[2]).Location = new Point(redArrowX + _iterator2, redArrowY);
					((ImagePanelItem)_images[2]).State = ItemState.enabled;
					((ImagePanelItem)_images[3]).Location = new Point(greenArrowX - _iterator2, greenArrowY);
					((ImagePanelItem)_images[3]).State = ItemState.enabled;
					break;
				// Stops the timer and sets all four arrows at their home positions, where both
				// copies of each colour overlap. The counters are not touched here; the setter
				// resets them on the next change.
				case CommStatus.disconnected:
					_animationTimer.Enabled = false;
					
					((ImagePanelItem)_images[0]).Location = new Point(redArrowX, redArrowY);
					((ImagePanelItem)_images[0]).State = ItemState.enabled;
					((ImagePanelItem)_images[1]).Location = new Point(greenArrowX, greenArrowY);
					((ImagePanelItem)_images[1]).State = ItemState.enabled;
					((ImagePanelItem)_images[2]).Location = new Point(redArrowX, redArrowY);
					((ImagePanelItem)_images[2]).State = ItemState.enabled;
					((ImagePanelItem)_images[3]).Location = new Point(greenArrowX, greenArrowY);
					((ImagePanelItem)_images[3]).State = ItemState.enabled;
					break;
				// Red arrows are lifted by a fixed 4 pixels in both sizes, not by yMod; green
				// arrows are hidden.
				case CommStatus.noresponse:
					if (_animationTimer.Interval != 50)
					{
						_animationTimer.Interval = 50;
					}
					
					_iterator++;
					_iterator2++;
					if (_small == false)
					{
						_iterator++;
						_iterator2++;
					}
					
					if (_iterator > Rect.Width)
					{
						_iterator = 0 - Rect.Width;
					}
					if (_iterator2 > Rect.Width)
					{
						_iterator2 = 0 - Rect.Width;
					}

					((ImagePanelItem)_images[0]).Location = new Point(redArrowX + _iterator, redArrowY - 4);
					((ImagePanelItem)_images[0]).State = ItemState.enabled;
					((ImagePanelItem)_images[1]).State = ItemState.hidden;
					((ImagePanelItem)_images[2]).Location = new Point(redArrowX + _iterator2, redArrowY - 4);
					((ImagePanelItem)_images[2]).State = ItemState.enabled;
					((ImagePanelItem)_images[3]).State = ItemState.hidden;
					break;
				// Nothing moves, but the Invalidate below still repaints.
				case CommStatus.undefined:
					break;
			}
			
			// Only schedules a repaint; OnPaint then draws the items in their new places.
			Invalidate ();
		}
		
		/// <summary>
		/// Each tick runs one animation step.
		/// </summary>
		private void AnimationTimerTick (object sender, System.EventArgs e)
		{
			Animate ();
		}
	}	
}
