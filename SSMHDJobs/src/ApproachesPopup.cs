/*
 * Edits one approach, a named group of lanes, in a fixed-size dialog with two list boxes: lanes
 * still free on the left and lanes in the approach on the right. Each list item is a lane
 * description followed by "\0\t\t" and the lane index. The arrow buttons move items between the
 * lists by reading that index back from the end of the string, and _indexes mirrors the right-hand
 * list. The name typed in the text box is echoed into the header over the right list. OK checks
 * the name and lanes together, builds a new ApproachInformation from the header text and the
 * sorted indexes, raises ButtonClicked and closes; Cancel raises it with false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using LorvoRa;
using HDProtocol;

namespace SSMHDJobs
{
    public class ApproachesPopup : BaseDlgBox
    {
        Button _okButton;
        Button _cancelButton;
        /// <summary>
        /// Fixed dialog size; OnPaintBackground restores these values whenever a repaint finds the
        /// dialog resized.
        /// </summary>
        int _WIDTH = BaseGlobals.MultiAdjust(206);
        int _HEIGHT = BaseGlobals.MultiAdjust(200);
        /// <summary>
        /// Outcome passed to ButtonClicked: true only when OK was pressed with at least one lane in
        /// the approach.
        /// </summary>
        bool          _result;
        CALDAVIOBaseLabel  _nameLbl;
        Form          _parent = null;
        public delegate void OkCancelEvent(object sender, bool result);
        /// <summary>
        /// Raised by OK or Cancel just before the dialog closes, and from OnMouseUp when the dialog
        /// is no longer visible; true means Approach holds the edited values.
        /// </summary>
        public event OkCancelEvent   ButtonClicked;

        CALDAVIOBaseTextBox _approachNameTxt;
        ListBox _approachLanes;
        ListBox _approachGroup;
        ImageButton _approachAddLane;
        ImageButton _approachRemoveLane;
        Label _approachLabel;

        /// <summary>
        /// Returned by Approach. It starts as the object passed in, or a new empty one when that is
        /// null, and is replaced by a freshly built object only on a successful OK, so after Cancel
        /// the caller gets back what it passed.
        /// </summary>
        ApproachInformation _approachInformationResult;
        /// <summary>
        /// Lane indexes currently in the right-hand list, in the order they were added; they are
        /// sorted only when OK copies them into the result.
        /// </summary>
        List<int> _indexes;

        public ApproachesPopup(ActiveLaneInformation [] laneInformation, ApproachInformation approachInformation, Form parent)
        {
            // smallFont is scaled by MultiAdjust for the display and nameFont is not; nameFont is
            // used only by the painted name label.
            Font smallFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold));
            Font nameFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
            _parent = parent;
            _approachInformationResult = (approachInformation == null) ? new ApproachInformation() : approachInformation;
            _indexes = new List<int>();

            _approachNameTxt = new CALDAVIOBaseTextBox();
            _approachNameTxt.TextAlign = HorizontalAlignment.Center;			
			_approachNameTxt.Font = smallFont;
			_approachNameTxt.Text = "";
			_approachNameTxt.Location = BaseGlobals.MultiAdjust(new Point(79, 6));
            _approachNameTxt.Width = BaseGlobals.MultiAdjust(100);			
			_approachNameTxt.TextChanged += new EventHandler(ApproachNameTextChanged);
			_approachNameTxt.GotFocus += new EventHandler(ApproachesFormGotFocus);
			_approachNameTxt.LostFocus += new EventHandler(ApproachesFormLostFocus);
			// Approach names are limited to eight characters.
			_approachNameTxt.MaxLength = 8;
			_approachNameTxt.Enabled = true;
            _approachNameTxt.DisplaySIP = true;
			this.Controls.Add(_approachNameTxt);

            _approachLanes = new ListBox();
			_approachLanes.Font = smallFont;
			_approachLanes.Location = BaseGlobals.MultiAdjust(new Point(10, 45));
            _approachLanes.Size = new Size(BaseGlobals.MultiAdjust(82), BaseGlobals.MultiAdjust(130));
            this.Controls.Add(_approachLanes);
			
			// Each list header is a gray title label over a white label one pixel larger on every
			// side, which shows as a border; BringToFront keeps the title on top.
			Label lbl = new Label();
			Label lblTitle = new Label();
			lblTitle.Font = smallFont;			
			lbl.BackColor = Color.White;
			lblTitle.ForeColor = Color.White;
			lblTitle.Text = SSMHDLanguage.SSMHDStrings.STR("Lanes");
			lblTitle.BackColor = LorvoRa.CALDAVIOColors._Obdelin60Gray;
			lblTitle.TextAlign = ContentAlignment.TopCenter;						
			lblTitle.Bounds = BaseGlobals.MultiAdjust(new Rectangle(11, 31, 80, 13));
            lbl.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 30, 82, 15));
			this.Controls.Add(lbl);
			this.Controls.Add(lblTitle);			
			lblTitle.BringToFront();			
						
			lbl = new Label();
			_approachLabel = new Label();
			_approachLabel.Font = smallFont;			
			lbl.BackColor = Color.White;
			_approachLabel.ForeColor = Color.White;
			// _approachLabel is the header of the right-hand list and always shows the current
			// name; OK reads the name from this label, not from the text box.
			_approachLabel.Text = _approachNameTxt.Text;
			_approachLabel.BackColor = LorvoRa.CALDAVIOColors._Obdelin60Gray;
			_approachLabel.TextAlign = ContentAlignment.TopCenter;
			_approachLabel.Bounds = BaseGlobals.MultiAdjust(new Rectangle(115, 31, 80, 13));
            lbl.Bounds = BaseGlobals.MultiAdjust(new Rectangle(114, 30, 82, 15));
			this.Controls.Add(lbl);
			this.Controls.Add(_approachLabel);			
			_approachLabel.BringToFront();			
		
			_approachGroup = new ListBox();
			_approachGroup.Font = smallFont;			
			_approachGroup.Location = BaseGlobals.MultiAdjust(new Point(114, 45));
            _approachGroup.Size = new Size(BaseGlobals.MultiAdjust(82), BaseGlobals.MultiAdjust(130, true, false));
            this.Controls.Add(_approachGroup);

            // The arrow icons come from embedded resources and are loaded at 20 by 20 pixels; the
            // buttons sit between the two lists, add above remove.
            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream rightFile = thisExe.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.rArrow.ico");
            Icon imageRight = new Icon(rightFile, 20, 20);
            _approachAddLane = new ImageButton(imageRight, imageRight.Height, imageRight.Height);
            _approachAddLane.Location = new Point(93, 90);
            _approachAddLane.Click += new EventHandler(AddToApproachClick);
            this.Controls.Add(_approachAddLane);
            
            System.IO.Stream leftFile = thisExe.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.lArrow.ico");
            Icon imageLeft = new Icon(leftFile, 20, 20);
            _approachRemoveLane = new ImageButton(imageLeft, imageLeft.Width, imageLeft.Height);
            _approachRemoveLane.Location = new Point(93, 112);
            _approachRemoveLane.Click += new EventHandler(RemoveFromApproachClick);
            this.Controls.Add(_approachRemoveLane);
            leftFile.Close();

            _okButton = new Button();
			_cancelButton = new Button();			
			
			_okButton.Bounds = BaseGlobals.MultiAdjust(new Rectangle(83, 175, 57, 18));
			_okButton.BackColor = Color.LightGray;
            _okButton.Text = SSMHDLanguage.SSMHDStrings.STR("OK");
			_okButton.Font = smallFont;
			_okButton.Click += new EventHandler(OkCancelButtonClick);
			this.Controls.Add(_okButton);
			
            _cancelButton.Bounds = BaseGlobals.MultiAdjust(new Rectangle(143, 175, 57, 18));
			_cancelButton.BackColor = Color.LightGray;
            _cancelButton.Text = SSMHDLanguage.SSMHDStrings.STR("Cancel");
			_cancelButton.Font = smallFont;
			_cancelButton.Click += new EventHandler(OkCancelButtonClick);
			this.Controls.Add(_cancelButton);

            _nameLbl = new CALDAVIOBaseLabel(new Rectangle(40, 8, 180, 14));
            _nameLbl.TextFont = nameFont;
            _nameLbl.TextColor = Color.Black;
            _nameLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Name");
			_nameLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;			
			this.AddLabel(_nameLbl);

            // Item text is the description, then "\0\t\t", then the lane's position in
            // laneInformation, e.g. "North\0\t\t3". The move handlers parse the index from the
            // last two characters, so it must stay at the very end.
            for (int i = 0; i < laneInformation.Length; i++)
            {
                _approachLanes.Items.Add(laneInformation[i].Description + "\0\t\t" + i);
            }

            if (approachInformation != null)
            {
                // Seeds _indexes with the stored lanes so it matches the right-hand list before
                // any button is pressed.
                foreach (int index in approachInformation.Lanes)
                {
                    _indexes.Add(index);
                }
                _approachNameTxt.Text = approachInformation.Description;
                _approachLabel.Text = _approachNameTxt.Text;
                _approachNameTxt.Enabled = true;
                for (int i = 0; i < approachInformation.Lanes.Length; i++)
                {
                    string laneName = "";
                    int lane = approachInformation.Lanes[i];

                    // A stored lane past the end of laneInformation gets a generated name, "Lane"
                    // plus its one-based number, e.g. index 7 shows as "Lane 8".
                    if (lane < laneInformation.Length)
                    {
                        laneName = laneInformation[lane].Description;
                    }
                    else
                    {
                        laneName = SSMHDLanguage.SSMHDStrings.STR("Lane") + " " + (lane + 1);
                    }

                    // Built in the same format as the left-hand items so the loop below can find
                    // and remove the identical entry; a lane with a generated name matches nothing
                    // and appears only on the right.
                    laneName = laneName + "\0\t\t" + lane;

                    // Right-hand items follow the order of approachInformation.Lanes as stored.
                    _approachGroup.Items.Add(laneName);
                    for (int x = 0; x < _approachLanes.Items.Count; x++)
                    {
                        if (_approachLanes.Items[x].ToString().CompareTo(laneName) == 0)
                        {
                            _approachLanes.Items.RemoveAt(x);
                            break;
                        }
                    }

                }
            }         

            // The dialog cannot be dragged, and its size is fixed to _WIDTH by _HEIGHT.
            DragAbility = DragState.None;
            this.Width = _WIDTH;
            this.Height = _HEIGHT;

        }

        public ApproachInformation Approach
        {
            get { return _approachInformationResult; }
        }             
		
		/// <summary>
		/// Mirrors the name into the right-hand header and clears the red background that a failed
		/// OK check leaves behind.
		/// </summary>
		private void ApproachNameTextChanged(object sender, EventArgs e)
		{			
			_approachLabel.Text = _approachNameTxt.Text;;
			_approachNameTxt.BackColor = Color.White;
			_approachLabel.Refresh();
		}

		/// <summary>
		/// Except on the full framework, the soft input panel is hidden when the name box loses
		/// focus; the handler below shows it when the box gains focus.
		/// </summary>
		private void ApproachesFormLostFocus(object sender, EventArgs e)
		{
			if(!BaseGlobals.FullFramework)
			{
				BaseDlgBox.SipShowIM((int)BaseDlgBox.SIP_ShowSIP.SIPF_OFF); 
			}
		}

		private void ApproachesFormGotFocus(object sender, EventArgs e)
		{
			if(!BaseGlobals.FullFramework)
			{
				BaseDlgBox.SipShowIM((int)BaseDlgBox.SIP_ShowSIP.SIPF_ON); 	
			}
		}
		
		/// <summary>
		/// Moves the selected free lane into the approach. It scans the right-hand list for the
		/// first item with a larger lane index and inserts before it, or appends if there is none,
		/// so a list already in ascending order stays ascending.
		/// </summary>
		private void AddToApproachClick(object sender, EventArgs e)
		{					
			int selectedIndex =  _approachLanes.SelectedIndex ;			
			if(selectedIndex>-1)
			{
				_approachNameTxt.Enabled = true;
				string selectedItem = (string)_approachLanes.Items[selectedIndex];
				bool added = false;		
				// Reads the index from the last two characters: "North\0\t\t3" ends in "\t3",
				// which trims to 3, and an item ending "\t\t12" gives 12.
				int index = Int32.Parse(selectedItem.Substring(selectedItem.Length-2).Trim());								
				for(int i = 0;i<_approachGroup.Items.Count;i++)
				{
					string iterationString = (string)_approachGroup.Items[i];
					int iteration = Int32.Parse(iterationString.Substring(iterationString.Length-2).Trim());
					if(index<iteration)
					{
						_approachGroup.Items.Insert(i,selectedItem);
						added = true;
						break;
					}
				}
				if(!added)
				{
					_approachGroup.Items.Add(selectedItem);
				}
				// _indexes follows every move so that OK can build the lane array without parsing
				// the list items again.
				_indexes.Add(index);
				_approachLanes.Items.RemoveAt(selectedIndex);
				
				// Keeps the selection at the same position, or moves it to the new last item when
				// the removed one was last, so repeated clicks move successive lanes; nothing is
				// selected once the list is empty.
				if(_approachLanes.Items.Count > selectedIndex)
				{
					_approachLanes.SelectedIndex = selectedIndex;
				}
				else if(_approachLanes.Items.Count >0) 
				{
					_approachLanes.SelectedIndex = _approachLanes.Items.Count -1;
				}
			}
		}
		
		/// <summary>
		/// Mirror of AddToApproachClick: returns the selected approach lane to the free list at its
		/// ordered position and drops its index from _indexes.
		/// </summary>
		private void RemoveFromApproachClick(object sender, EventArgs e)   
		{		
			int selectedIndex = _approachGroup.SelectedIndex;
			if(selectedIndex>-1)
			{
				string selectedItem = (string)_approachGroup.Items[selectedIndex];				
				bool added = false;
				int index = Int32.Parse(selectedItem.Substring(selectedItem.Length-2).Trim());					
				for(int i = 0;i<_approachLanes.Items.Count;i++)
				{
					
					string iterationString = (string)_approachLanes.Items[i];
					int iteration = Int32.Parse(iterationString.Substring(iterationString.Length-2).Trim());
					if(index<iteration)
					{
						_approachLanes.Items.Insert(i,selectedItem);
						added = true;
						break;
					}
				}
				if(!added)
				{
					_approachLanes.Items.Add(selectedItem);
				}
				// List.Remove drops only the first occurrence of the index.
				_indexes.Remove(index);
				_approachGroup.Items.RemoveAt(selectedIndex);
				
				if(_approachGroup.Items.Count > selectedIndex)
				{
					_approachGroup.SelectedIndex = selectedIndex;
				}
				else if(_approachGroup.Items.Count >0) 
				{
					_approachGroup.SelectedIndex = _approachGroup.Items.Count -1;
				}
			}
		}
		
        /// <summary>
        /// Draws the name label into the shared _bitmap before the base paint runs, through a
        /// Graphics that is disposed afterwards.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);            
            _nameLbl.OnDraw(g, false);
            base.OnPaint(e);
            g.Dispose();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.Width != _WIDTH || this.Height != _HEIGHT)
            {
                this.Width = _WIDTH;
                this.Height = _HEIGHT;
            }
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// A mouse-up that arrives while the dialog is hidden is reported to ButtonClicked as a
        /// cancel instead of being passed to the base class.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!this.Visible)
            {
                _result = false;
                ButtonClicked(this, _result);
            }
            else
            {
                base.OnMouseUp(e);
            }
        }

        /// <summary>
        /// Handles both buttons. OK with a name but no lanes, or with lanes but no name, shows a
        /// message and returns without closing; the lanes-but-no-name case also turns the name box
        /// red and focuses it.
        /// </summary>
        private void OkCancelButtonClick(object sender, EventArgs e)
        {
            if (sender == _okButton)
            {
				if(_approachNameTxt.Text.Trim().Length == 0 && _approachGroup.Items.Count>0)
				{
					MessageDlg messageDlg = new MessageDlg(SSMHDLanguage.SSMHDStrings.STR("Please enter a name."), 
                        (int)MessageDlg.MessageButtonsTypes.OK_ONLY, true, ((BaseForm)(object)_parent).ActualBounds);
                    messageDlg.Text = SSMHDLanguage.SSMHDStrings.STR("Invalid name!");										
					messageDlg.Icon = _parent.Icon;                  
					messageDlg.ShowDialog();                   
					_approachNameTxt.BackColor = Color.Red;
					_approachNameTxt.Focus();
					return;
				}
				if(_approachNameTxt.Text.Trim().Length != 0 && _approachGroup.Items.Count<1)
				{
					MessageDlg messageDlg = new MessageDlg(SSMHDLanguage.SSMHDStrings.STR("Please add lanes."), 
                        (int)MessageDlg.MessageButtonsTypes.OK_ONLY, true, ((BaseForm)(object)_parent).ActualBounds);
                    messageDlg.Text = SSMHDLanguage.SSMHDStrings.STR("Add lanes!");					
					messageDlg.Icon = _parent.Icon;
					messageDlg.ShowDialog();
					return;
				}

                // With neither a name nor lanes, OK acts like Cancel: _result is false and the
                // dialog still closes.
                if (_approachGroup.Items.Count<1)
				{
					_result = false;
				}
                else
				{
					_result =true;
					// A new object is built instead of editing the one passed in, so the caller's
					// original object is never changed by this dialog.
					_approachInformationResult = new ApproachInformation();
					_approachInformationResult.Description = _approachLabel.Text;					

					// Sorting here puts Lanes in ascending order whatever order the lanes were
					// added in, e.g. adding 5 and then 2 gives [2, 5].
					_indexes.Sort();					
					_approachInformationResult.Lanes = _indexes.ToArray();
				}
			}
            else
            {
                _result = false;
            }

            // Handlers receive the OK or Cancel button as the sender, not the dialog.
            if (ButtonClicked != null)
            {
                ButtonClicked(sender, _result);
            }

            Close();            
        }
    }    
}
