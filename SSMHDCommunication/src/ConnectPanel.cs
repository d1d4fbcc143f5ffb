/*
 * Builds the connect panel: a bordered box with three clickable connection-type buttons, a status
 * label and a large ConnectAnimationPanel as a child control. Clicking a button sets
 * ConnectionType and raises the matching event. ConnectionState is passed to the animation panel,
 * whose status text is copied into the label, and the buttons are enabled or disabled from the
 * state and type. Mouse presses on the child are re-sent to this panel, and OnPaint highlights the
 * button of the current type behind the item images.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using HDProtocol;
using SSMHDLanguage;

namespace SSMHDCommunication
{
	public class ConnectPanel : TextImagePanel
	{
		ConnectAnimationPanel _animationPanel;
		
		public event PanelImageItemEvent LightningClick;
		/// <summary>
		/// SerialClick, CloudClick and VirtualClick are raised from ConnectImageItemClicked after
		/// ConnectionType has been set for the clicked item.
		/// </summary>
		public event PanelImageItemEvent SerialClick;
		public event PanelImageItemEvent CloudClick;
		public event PanelImageItemEvent VirtualClick;
		
		public ConnectPanel ()
		{
			UseRefPt = true;
			this.Rect = new Rectangle(9, 6, 99, 104);

			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85, 85, 85);
			BorderColorDisabled = Color.FromArgb(79, 79, 79);
			
			BackgroundFillEnabled = Color.Black;
			BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);

			BackgroundImageEnabled = BackgroundImageType.HD;
			BackgroundImageDisabled = BackgroundImageType.HD;
			ShowBackgroundImage = true;
			CropBackgroundImage = true;
			ShowBackgroundImage = true;
			
			ImageItemsIgnorePanelMouseDown = true;

			// The ConnectionState setter rewrites Strings[0] with the status text; this label is
			// the only string added here, placed in the bottom strip (y 82, height 16).
			StringPanelItem text = new StringPanelItem (new CALDAVIOBaseLabel ()
			{
				Text = SSMHDStrings.STR("Connect"),
				TextFont = new Font("Tahoma", 9, FontStyle.Bold),
				TextRect = new System.Drawing.Rectangle(0, 82, 99, 16),
				ShowDots = true,
				TextAlign = CALDAVIOBaseLabel.Alignment.middlecenter
			},
									  Color.White,
									  Color.FromArgb(153, 153, 153),
									  Color.Black);
			
			AddString (text);
			
			// Six paths per button: three plain ones followed by three named Disabled.
			ArrayList serialImages = new ArrayList();
			serialImages.Add("SSMHDCommunication.graphics.SerialS.png");
			serialImages.Add("SSMHDCommunication.graphics.SerialM.png");
			serialImages.Add("SSMHDCommunication.graphics.SerialL.png");

			serialImages.Add("SSMHDCommunication.graphics.SerialDisabledS.png");
			serialImages.Add("SSMHDCommunication.graphics.SerialDisabledM.png");
			serialImages.Add("SSMHDCommunication.graphics.SerialDisabledL.png");

			// Buttons sit 30 pixels apart at y 4 (x 5, 35, 65). ConnectionState, OnMouseDown,
			// OnPaint and the click handler all match on these Name strings, so they must stay
			// identical.
			ImagePanelItem serialImage = new ImagePanelItem ("Serial", new CALDAVIOBaseImage (serialImages), new Point(5, 4));
			serialImage.Clickable = true;
			serialImage.ShowClickRect = true;
			serialImage.MouseDownRectColor = Color.Gold;
			AddImage (serialImage);

			ArrayList cloudImages = new ArrayList();
			cloudImages.Add("SSMHDCommunication.graphics.CloudS.png");
			cloudImages.Add("SSMHDCommunication.graphics.CloudM.png");
			cloudImages.Add("SSMHDCommunication.graphics.CloudL.png");

			cloudImages.Add("SSMHDCommunication.graphics.CloudDisabledS.png");
			cloudImages.Add("SSMHDCommunication.graphics.CloudDisabledM.png");
			cloudImages.Add("SSMHDCommunication.graphics.CloudDisabledL.png");

			ImagePanelItem cloudImage = new ImagePanelItem ("Cloud", new CALDAVIOBaseImage (cloudImages), new Point(35, 4));
			cloudImage.Clickable = true;
			cloudImage.ShowClickRect = true;
			cloudImage.MouseDownRectColor = Color.Gold;
			AddImage (cloudImage);

			ArrayList virtualImages = new ArrayList();
			virtualImages.Add("SSMHDCommunication.graphics.VirtualS.png");
			virtualImages.Add("SSMHDCommunication.graphics.VirtualM.png");
			virtualImages.Add("SSMHDCommunication.graphics.VirtualL.png");

			virtualImages.Add("SSMHDCommunication.graphics.VirtualDisabledS.png");
			virtualImages.Add("SSMHDCommunication.graphics.VirtualDisabledM.png");
			virtualImages.Add("SSMHDCommunication.graphics.VirtualDisabledL.png");

			ImagePanelItem virtualImage = new ImagePanelItem ("Virtual", new CALDAVIOBaseImage (virtualImages), new Point(65, 4));
			virtualImage.Clickable = true;
			virtualImage.ShowClickRect = true;
			virtualImage.MouseDownRectColor = Color.Gold;
			AddImage (virtualImage);

			// Created in its large form and added as a child control, so it gets its own mouse
			// events; the two handlers below forward them to this panel.
			_animationPanel = new ConnectAnimationPanel (false);
			this._animationPanel.MouseDown += new MouseEventHandler (AnimationPanelMouseDown);
			this._animationPanel.MouseUp += new MouseEventHandler (AnimationPanelMouseUp);
			this.Controls.Add (_animationPanel);
			
			PanelImageItemClick += new PanelImageItemEvent (ConnectImageItemClicked);
		}

		/// <summary>
		/// Maps to the panel State rather than the control's Enabled flag, which the setter always
		/// leaves true, so the control keeps receiving mouse input while marked disabled. Disabling
		/// marks at most the first three image items disabled, while enabling marks every image
		/// item enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				if (State == PanelState.disabled)
				{
					return false;
				}
				else
				{
					return true;
				}
			}

			set
			{
				if (value == false)
				{
					// Acts only from the enabled state, so a panel whose State is mousedown is not
					// switched to disabled.
					if (State == PanelState.enabled)
					{
						for (int i = 0; i < 3; ++i)
						{
							if (Images != null && Images.Count > i)
							{
								ImagePanelItem item = (ImagePanelItem)Images[i];
								item.State = ItemState.disabled;
								Images[i] = item;
							}
						}
								
						State = PanelState.disabled;
					}
				}
				else
				{
					if (State == PanelState.disabled)
					{
						for (int i = 0; i < Images.Count; ++i)
						{
							if (Images != null && Images.Count > i)
							{
								ImagePanelItem item = (ImagePanelItem)Images[i];
								item.State = ItemState.enabled;
								Images[i] = item;
							}

						}
						
						State = PanelState.enabled;
					}
				}
				((Control)this).Enabled = true;
			}
		}
		
		public WxCommunication.CommType ConnectionType { get; set; }
			
		/// <summary>
		/// The state lives in the animation panel, not here. After forwarding it, the label is
		/// refreshed only on a real change, but the button states below are recomputed on every
		/// set. Assigning the same state again after changing ConnectionType therefore still
		/// updates the buttons.
		/// </summary>
		public CommStatus ConnectionState
		{
			get
			{
				return _animationPanel.ConnectionState;
			}

			set
			{
				CommStatus previousState = _animationPanel.ConnectionState;
				_animationPanel.ConnectionState = value;
				
				if (previousState != value)
				{
					StringPanelItem item = (StringPanelItem)Strings[0];
					item.Label.Text = _animationPanel.StatusString;
					Strings[0] = item;
					Invalidate ();
				}
				
				// A button is enabled when the state is disconnected or when it matches
				// ConnectionType, and disabled otherwise. Example: type cloud and state connecting
				// gives Serial disabled, Cloud enabled and Virtual disabled; setting disconnected
				// then enables all three. These states replace whatever the Enabled setter last
				// put on the items.
				bool changed = false;
				ImagePanelItem imageItem = new ImagePanelItem ();
				for (int i = 0; i < Images.Count; ++i)
				{
					imageItem = (ImagePanelItem)Images[i];
					
					if (imageItem.Name == "Serial")
					{
						if (ConnectionState == CommStatus.disconnected || ConnectionType == WxCommunication.CommType.serial)
						{
							if (imageItem.State != ItemState.enabled)
							{
								imageItem.State = ItemState.enabled;
								changed = true;
							}
						}
						else
						{
							if (imageItem.State != ItemState.disabled)
							{
								imageItem.State = ItemState.disabled;
								changed = true;
							}
						}
					}
					else if (imageItem.Name == "Cloud")
					{
						if (ConnectionState == CommStatus.disconnected || ConnectionType == WxCommunication.CommType.cloud)
						{
							if (imageItem.State != ItemState.enabled)
							{
								imageItem.State = ItemState.enabled;
								changed = true;
							}
						}
						else
						{
							if (imageItem.State != ItemState.disabled)
							{
								imageItem.State = ItemState.disabled;
								changed = true;
							}
						}
					}
					else if (imageItem.Name == "Virtual")
					{
						if (ConnectionState == CommStatus.disconnected || ConnectionType == WxCommunication.CommType.virt)
						{
							if (imageItem.State != ItemState.enabled)
							{
								imageItem.State = ItemState.enabled;
								changed = true;
							}
						}
						else
						{
							if (imageItem.State != ItemState.disabled)
							{
								imageItem.State = ItemState.disabled;
								changed = true;
							}
						}
					}
			
					// Only changed items are written back and have their own rectangle
					// invalidated; the flag is cleared again for the next item.
					if (changed == true)
					{
						Images[i] = imageItem;
						Invalidate (((ImagePanelItem)Images[i]).GetImageRect ());
						changed = false;
					}
				}
			}
		}
		
		/// <summary>
		/// After the base handler has processed the press, the animation panel enters its pressed
		/// state only if none of the three buttons reports mousedown. This stops a button press
		/// from also showing the whole panel pressed. serialMouseDown is set by any of the three
		/// buttons.
		/// </summary>
		protected override void OnMouseDown (MouseEventArgs e)
		{
			base.OnMouseDown (e);
			
			if (e.Button == MouseButtons.Left && _animationPanel.State != PanelState.disabled)
			{
				bool serialMouseDown = false;

				ImagePanelItem item = base.GetImage ("Serial");
				if (item != null && item.State == ItemState.mousedown)
				{
					serialMouseDown = true;
				}
				
				item = base.GetImage ("Cloud");
				if (item != null && item.State == ItemState.mousedown)
				{
					serialMouseDown = true;
				}
				
				item = base.GetImage ("Virtual");
				if (item != null && item.State == ItemState.mousedown)
				{
					serialMouseDown = true;
				}

				if (!serialMouseDown)
				{
					_animationPanel.State = PanelState.mousedown;
					_animationPanel.Invalidate ();
				}
			}
		}
		
		/// <summary>
		/// Clears any pressed look on the animation panel first, whichever mouse button was
		/// released.
		/// </summary>
		protected override void OnMouseUp (MouseEventArgs e)
		{
			if (_animationPanel.State == PanelState.mousedown)
			{
				_animationPanel.State = PanelState.enabled;
				_animationPanel.Invalidate ();
			}

			base.OnMouseUp (e);
			
			Rectangle r = new Rectangle (0, 0, Bounds.Width, Bounds.Height);
			r.Contains(new Point(e.X, e.Y));
		}
		
		/// <summary>
		/// A press on the child is re-sent as a single click at this panel's centre, so the base
		/// OnMouseDown sees a press inside this panel wherever it happened on the child.
		/// </summary>
		private void AnimationPanelMouseDown (object sender, MouseEventArgs e)
		{
			this.OnMouseDown (new MouseEventArgs (e.Button, 1, this.Width / 2, this.Height /2, 0));
		}
		
		/// <summary>
		/// A release is converted to this panel's coordinates by adding the child's location; for
		/// example, a release at (10, 5) on a child at (20, 30) becomes (30, 35).
		/// </summary>
		private void AnimationPanelMouseUp (object sender, MouseEventArgs e)
		{
			Point mouse = new Point (_animationPanel.Location.X + e.X, _animationPanel.Location.Y + e.Y);
			this.OnMouseUp (new MouseEventArgs (e.Button, 1, mouse.X, mouse.Y, 0));
		}

		/// <summary>
		/// Left empty so the background is drawn only into the off-screen bitmap by OnPaint.
		/// </summary>
		protected override void OnPaintBackground (PaintEventArgs e)
		{
		}
				
		/// <summary>
		/// Builds the frame in _bitmap in this order: background, then a grey rectangle behind the
		/// button matching ConnectionType, then the base items on top so the fill stays behind
		/// them. It finally copies the clip rectangle to the screen. Serial is highlighted for any
		/// type other than cloud or virt.
		/// </summary>
		protected override void OnPaint (PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(pe);

			string type = "Serial";
			switch (ConnectionType)
			{
				case WxCommunication.CommType.cloud:
					type = "Cloud";
					break;
				case WxCommunication.CommType.virt:
					type = "Virtual";
					break;
			}
			
			for (int i = 0; i < Images.Count; ++i)
			{
				ImagePanelItem item = (ImagePanelItem)Images[i];
				// Stops at the first item with that name.
				if (item != null && item.Name == type)
				{
					g.FillRectangle (new SolidBrush (Color.FromArgb(82, 82, 82)), item.GetImageRect ());
					break;
				}
			}
			
			base.OnPaint(pe);
			e.Graphics.DrawImage(_bitmap, 
				                 e.ClipRectangle.X, e.ClipRectangle.Y, 
				                 e.ClipRectangle, 
				                 System.Drawing.GraphicsUnit.Pixel);
			
            g.Dispose();
		}
		
		/// <summary>
		/// ConnectionType is set before the event is raised, so handlers already see the clicked
		/// type. Button enabled states are not recomputed here but on the next ConnectionState
		/// assignment.
		/// </summary>
		void ConnectImageItemClicked (string name, int index)
		{
			if (name == "Lightning" && LightningClick != null)
			{
				LightningClick (name, index);
				return;
			}
			if (name == "Serial")
			{
				ConnectionType = WxCommunication.CommType.serial;
				if (SerialClick != null)
				{
					SerialClick (name, index);
				}
				return;
			}
			if (name == "Cloud")
			{
				ConnectionType = WxCommunication.CommType.cloud;
				if (CloudClick != null)
				{
					CloudClick (name, index);
				}
				return;
			}
			if (name == "Virtual")
			{
				ConnectionType = WxCommunication.CommType.virt;
				if (VirtualClick != null)
				{
					VirtualClick (name, index);
				}
				return;
			}
		}
		
		/// <summary>
		/// The animation panel is a separate child control, so it is zoomed explicitly before this
		/// panel's own zoom.
		/// </summary>
		public override void Zoom ()
		{
			_animationPanel.Zoom ();
			base.Zoom ();
		}
	}
}
