/*
 * Builds one of four small dialogs from a Style value: adding or editing a device address, naming
 * a new address book, or choosing which connection types a book shows. The constructor creates
 * only the controls that style uses. The other control fields stay null, so a property that
 * touches them fails in the wrong style. For the address styles the caller fills ConnectionTypes,
 * ComPorts and BaudRates before setting Item or Type. Those setters then select an existing entry
 * or, for ports and rates, add a missing one. Changing the connection type swaps the serial and
 * network controls. OK and Cancel report through ButtonClicked, while painting draws the style's
 * labels into the base class bitmap before showing it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using LorvoRa;
using LorvoRa.Language;

namespace SSMHDCommunication
{
    public class AddressDlg : BaseDlgBox
	{
		/// <summary>
		/// result is true only when OK passed its check, false for Cancel.
		/// </summary>
		public delegate void OkCancelEvent( Object sender, bool result );
		public event OkCancelEvent ButtonClicked;

		#region Fields

		CALDAVIOBaseButton _okButton = null;
		CALDAVIOBaseButton _cancelButton = null;

		ComboBox _typeCombo = null;
		IncDecBox _sensorId = null;
		CALDAVIOBaseTextBox _serialNum = null;
		CALDAVIOBaseTextBox _description = null;

		ComboBox _comCombo = null;
		ComboBox _baudCombo = null;

		CALDAVIOBaseTextBox _ipBox = null;
        IncDecBox _portBox = null;

		AddressBookItem _item;

		/// <summary>
		/// Starts false and stays false unless OK is accepted, so closing through Cancel reads as
		/// not accepted.
		/// </summary>
		bool _result;
		Style _dlgStyle;
        CALDAVIOBaseLabel _typeLbl = null;
        CALDAVIOBaseLabel _idLbl = null;
        CALDAVIOBaseLabel _serialNumLbl = null;
        CALDAVIOBaseLabel _descriptionLbl = null;
        CALDAVIOBaseLabel _portLbl = null;
        CALDAVIOBaseLabel _baudLbl = null;
        CALDAVIOBaseLabel _ipAddressLbl = null;
        CALDAVIOBaseLabel _ipPortLbl = null;
		#endregion

		/// <summary>
		/// Selects both the controls built in the constructor and which labels and title are drawn.
		/// </summary>
		public enum Style
		{
			new_book = 0,
			new_address = 1,
			edit_address = 2,
			filter_book = 3,
		}

		public AddressDlg( Style style )
		{
            this.DragAbility = DragState.None;
            Width = BaseGlobals.MultiAdjust( 220 );
            Height = BaseGlobals.MultiAdjust( 240 );
            Font font = BaseGlobals.MultiAdjust( "Tahoma", 8, FontStyle.Bold );
            Font font1 = new Font("Tahoma", 8, FontStyle.Bold);
            int baseBtnWidth = BaseGlobals.MultiAdjust( 98 );
            // The filter dialog is narrower, so its buttons get a smaller maximum width.
            if( style == Style.filter_book )
                baseBtnWidth = BaseGlobals.MultiAdjust( 75 );
			_okButton = new CALDAVIOBaseButton();
			_okButton.MaxWidth = baseBtnWidth;
			_okButton.GrowDirection = CALDAVIOBaseButton.Grow.Horizontal; 
		    _okButton.Text = SSMHDLanguage.SSMHDStrings.STR("OK");
			_okButton.Font = font;
            _okButton.BackColor = Color.LightGray;
			_okButton.Click += new EventHandler( OkCancelBtnClick );
			
			_cancelButton = new CALDAVIOBaseButton();
			_cancelButton.MaxWidth = baseBtnWidth;
			_cancelButton.GrowDirection = CALDAVIOBaseButton.Grow.Left;
			_cancelButton.Text = SSMHDLanguage.SSMHDStrings.STR("Cancel");
			_cancelButton.Font = font;
            _cancelButton.BackColor = Color.LightGray;
			_cancelButton.Click += new EventHandler( OkCancelBtnClick );

			switch( style )
			{
				case Style.new_address:
				case Style.edit_address:
					_typeCombo = new ComboBox();
					_typeCombo.Bounds = BaseGlobals.MultiAdjust( 95, 24, 100, 20 );
					_typeCombo.Font = font;
					_typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
					// Only the address styles react to a type change. The filter style's combo has
					// no handler, because it has none of the controls the handler toggles.
					_typeCombo.SelectedIndexChanged += new EventHandler( TypeCombo_SelectedIndexChanged );
					Controls.Add( _typeCombo );

					// Its InputString becomes the item's SubnetID in the Item getter, and
					// AddressBookItem later splits that value on '/'.
					_sensorId = new IncDecBox( "255/65535" );
					_sensorId.Bounds = BaseGlobals.MultiAdjust( 95, 49, 86, 20 );
					_sensorId.Font = font;
					_sensorId.DisplaySIP = true;
					Controls.Add( _sensorId );

					_serialNum = new CALDAVIOBaseTextBox();
					_serialNum.Font = font;
					_serialNum.MaxLength = 16;
					_serialNum.Bounds = BaseGlobals.MultiAdjust( 95, 74, 115, 17 );
					Controls.Add( _serialNum );
					
					_description = new CALDAVIOBaseTextBox();
					_description.Font = font;
					_description.MaxLength = 100;
					_description.Bounds = BaseGlobals.MultiAdjust( 95, 99, 115, 17 );
					Controls.Add( _description );

					// The COM combo and the IP box share the row at y 124, and the baud combo and
					// port box share the row at y 149. Only one pair is made visible at a time, by
					// TypeCombo_SelectedIndexChanged.
					_comCombo = new ComboBox();
					_comCombo.Bounds = BaseGlobals.MultiAdjust( 95, 124, 100, 20 );
					_comCombo.Font = font;
					_comCombo.DropDownStyle = ComboBoxStyle.DropDownList;
					_comCombo.Visible = false;
					Controls.Add( _comCombo );
					
					_baudCombo = new ComboBox();
					_baudCombo.Bounds = BaseGlobals.MultiAdjust( 95, 149, 100, 20 );
					_baudCombo.Font = font;
					_baudCombo.DropDownStyle = ComboBoxStyle.DropDownList;
					_baudCombo.Visible = false;
					Controls.Add( _baudCombo );

					_ipBox = new CALDAVIOBaseTextBox();
					_ipBox.Bounds = BaseGlobals.MultiAdjust( 95, 124, 117, 20 );
					_ipBox.Font = font;
					_ipBox.Text = "";
					_ipBox.Visible = false;
					Controls.Add( _ipBox );

                    _portBox = new IncDecBox( "65535" );
					_portBox.Bounds = BaseGlobals.MultiAdjust( 95, 149, 100, 20 );
					_portBox.Font = font;
					// Preset port that a new network entry keeps unless the user or the Item
					// setter changes it.
					_portBox.InputString = "10001";
					_portBox.Visible = false;
                    _portBox.DisplaySIP = true;
					Controls.Add( _portBox );

					_typeLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 28, 91, 14 ) );
					_typeLbl.TextFont = font1;
					_typeLbl.TextColor = Color.Black;
					_typeLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Connection") + ":";
                    _typeLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Combo;
                    _typeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;

					_idLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 52, 91, 14 ) );
					_idLbl.TextFont = font1;
					_idLbl.TextColor = Color.Black;
					_idLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Subnet/ID") + ":";
                    _idLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.IncDec;
                    _idLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right; 

					_serialNumLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 78, 91, 14 ) );
					_serialNumLbl.TextFont = font1;
					_serialNumLbl.TextColor = Color.Black;
					_serialNumLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Serial Number") + ":";
                    _serialNumLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;
                    _serialNumLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;

					_descriptionLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 103, 91, 14 ) );
					_descriptionLbl.TextFont = font1;
					_descriptionLbl.TextColor = Color.Black;
					_descriptionLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Description") + ":";
                    _descriptionLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;
                    _descriptionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;

					_portLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 128, 91, 14 ) );
					_portLbl.TextFont = font1;
					_portLbl.TextColor = Color.Black;
					_portLbl.Text = SSMHDLanguage.SSMHDStrings.STR("COM Port") + ":";
                    _portLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Combo;
                    _portLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;

					_baudLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 153, 91, 14 ) );
					_baudLbl.TextFont = font1;
					_baudLbl.TextColor = Color.Black;
					_baudLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Baud Rate") + ":";
                    _baudLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Combo;
                    _baudLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;

					_ipAddressLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 127, 91, 14 ) );
					_ipAddressLbl.TextFont = font1;
					_ipAddressLbl.TextColor = Color.Black;
					_ipAddressLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Address") + ":";
                    _ipAddressLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;
                    _ipAddressLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;

					_ipPortLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 152, 91, 14 ) );
					_ipPortLbl.TextFont = font1;
					_ipPortLbl.TextColor = Color.Black;
					_ipPortLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Port") + ":";
                    _ipPortLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.IncDec;
                    _ipPortLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;

					_okButton.Bounds = BaseGlobals.MultiAdjust( 41, 212, 64, 17 ); 
					_cancelButton.Bounds = BaseGlobals.MultiAdjust( 115, 212, 64, 17 );

					// The labels for this style are not added to the label list here. That happens
					// when the type selection first changes.
					_sensorId.Focus();
					break;
				case Style.new_book:
					Width = BaseGlobals.MultiAdjust( 220 );
					Height = BaseGlobals.MultiAdjust( 100 );

					_description = new CALDAVIOBaseTextBox();
					_description.Bounds = BaseGlobals.MultiAdjust( 8, 38, 120, 17 );
					_description.MaxLength = 30;
					_description.Font = font;
					_description.TextChanged += new EventHandler( Description_TextChanged );
					Controls.Add( _description );

					_descriptionLbl = new CALDAVIOBaseLabel( new Rectangle( 8, 24, 170, 14 ) );
					_descriptionLbl.TextFont = font1;
					_descriptionLbl.TextColor = Color.Black;
					_descriptionLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Name") + ":";
                    _descriptionLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;
                    _descriptionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_left;
					AddLabel( _descriptionLbl );

					_okButton.Bounds = BaseGlobals.MultiAdjust( 41, 75, 64, 17 ); 
					_cancelButton.Bounds = BaseGlobals.MultiAdjust( 115, 75, 64, 17 );
					// OK stays disabled until Description_TextChanged sees a name that is not
					// blank.
					_okButton.Enabled = false;
					break;
				case Style.filter_book:
				{
					Width = BaseGlobals.MultiAdjust( 170 );
					Height = BaseGlobals.MultiAdjust( 100 );
					_typeCombo = new ComboBox();
					_typeCombo.Bounds = BaseGlobals.MultiAdjust( 26, 49, 120, 20 );
					_typeCombo.Font = font;
					_typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
					// The filter combo always starts with "All", which GetListItem treats as
					// showing every entry. ConnectionTypes appends the specific types after it.
					_typeCombo.Items.Add( SSMHDLanguage.SSMHDStrings.STR("All") );
					Controls.Add( _typeCombo );

                    _typeLbl = new CALDAVIOBaseLabel( new Rectangle( 3, 34, 162, 14 ) );
					_typeLbl.TextFont = font1;
					_typeLbl.TextColor = Color.Black;
					_typeLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Show Connection Types:");
                    _typeLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Combo;
                    _typeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.middle_center;
					AddLabel( _typeLbl );
						
					_okButton.Bounds = BaseGlobals.MultiAdjust( 16, 75, 64, 17 ); 
					_cancelButton.Bounds = BaseGlobals.MultiAdjust( 90, 75, 64, 17 );
					break;
				}
			}
			Controls.Add( _okButton ); 
			Controls.Add( _cancelButton );
			_result = false;
			_dlgStyle = style;
		}

		private void MessageDlgEventNotice( object sender, BaseDlgBox.DlgBoxResult result )
		{
			// Reports only a Cancel result, as a false ButtonClicked from this dialog. It calls
			// the event without a null check.
			if( result == BaseDlgBox.DlgBoxResult.Cancel )
				ButtonClicked( this, false );
		}

		/// <summary>
		/// Result of the dialog
		/// </summary>
		public bool Result
		{ 
			get { return _result; }
		}
		public string Description
		{
			get { return _description.Text; }
			set { _description.Text = value; }
		}

		public string Type
		{
			get { return _typeCombo.Text; }
			// An unknown value selects the first entry. On an empty combo that index is out of
			// range, so the types must be loaded before this runs.
			set
			{ if( _typeCombo.Items.Contains( value ) )
				_typeCombo.SelectedIndex = _typeCombo.Items.IndexOf( value );
			  else
				  _typeCombo.SelectedIndex = 0;
			}
		}

        public ComboBox.ObjectCollection ComPorts
		{
			set 
			{ 
				if( value != null ) 
                {
                    for ( int i = 0; i < value.Count; i++ )
                    {
                        // The translated "Search" entry is skipped, so only real ports can be
                        // chosen for a stored address.
                        if( ( string )value[i] != SSMHDLanguage.SSMHDStrings.STR("Search") )
                        {
                            _comCombo.Items.Add( value[i] );
                        }
                    }
                }
			}
		}
        public ComboBox.ObjectCollection BaudRates
		{
			set 
			{ 
				if( value != null ) 
					for( int j=0; j<value.Count; j++ )
						_baudCombo.Items.Add( value[j] ); 
			}
		}
		public string[] ConnectionTypes
		{
			set 
			{
				if( value != null )
                    for ( int i = 0; i < value.Length; i++ )
                    {
                        // "Simulator" is left out of the selectable connection types.
                        if( value[i] != "Simulator" ) { _typeCombo.Items.Add( value[i] ); }
                    }
			}
		}
		public AddressBookItem Item
		{
			get
			{
				// Writes the control values back into the same object that was passed to the
				// setter and returns it, so the caller's item is changed in place. The setter must
				// have run first, or _item is null. Type and Baud go through AddressBookItem's
				// setters, which turn the displayed text back into keys and normalized rates.
				_item.Type = _typeCombo.Text;
				_item.Description = _description.Text;
				_item.Serial = _serialNum.Text;
				_item.SubnetID = _sensorId.InputString;
				_item.IP_Address = _ipBox.Text;
				_item.IP_Port = _portBox.InputString;
				_item.COM_Port = _comCombo.Text;
				_item.Baud = _baudCombo.Text;

				return _item;
			}
			set
			{
				_item = value;
				// _item.Type is the translated name, matching the translated entries in the combo.
				// An unrecognized type selects the first entry.
				if( _typeCombo.Items.Contains( _item.Type ) )
					_typeCombo.SelectedIndex = _typeCombo.Items.IndexOf( _item.Type );
				else
					_typeCombo.SelectedIndex = 0;

				_description.Text = _item.Description;
				_serialNum.Text = _item.Serial;
				_sensorId.InputString = _item.SubnetID;

				if( _item.IP_Address != null )
					_ipBox.Text = _item.IP_Address;

				if( _item.IP_Port != null )
					_portBox.InputString = _item.IP_Port;

				if( _item.COM_Port != null )
					if( _comCombo.Items.Contains( _item.COM_Port ) )
						_comCombo.SelectedIndex = _comCombo.Items.IndexOf( _item.COM_Port );
					else
					{	
						// A stored port that is not in the current list is added and selected, so
						// an edit does not silently replace it.
						int indx = _comCombo.Items.Add( _item.COM_Port );		
						_comCombo.SelectedIndex = indx;
					}

				if( _item.Baud != null )
					if( _baudCombo.Items.Contains( _item.Baud ) )
						_baudCombo.SelectedIndex = _baudCombo.Items.IndexOf( _item.Baud );
					else
                    {
						// Baud reads back as translated text, e.g. "9600 bps" or the translated
						// "Search". A rate missing from the list is added so that the stored value
						// is still shown.
						int indx = _baudCombo.Items.Add( _item.Baud );
						_baudCombo.SelectedIndex = indx;	
					}
			}
		}

        /// <summary>
        /// Noting what style of dialog is being displayed.
        /// </summary>
        public Style DlgStyle
        {
            get { return _dlgStyle; }
        }

		protected override void OnPaint( PaintEventArgs e )
		{
			// Draws into the bitmap the base class supplies and copies it to the screen at the
			// end. The label drawing is therefore composed off-screen and shown in one step.
			Graphics graphics = Graphics.FromImage( _bitmap );

			PaintEventArgs args = new PaintEventArgs( graphics, e.ClipRectangle );

			OnPaintBackground( args );
			base.OnPaint( args );

			switch ( _dlgStyle )
			{
				case Style.new_address:
					_typeLbl.OnDraw( graphics, false );
					_idLbl.OnDraw( graphics, false );
					_serialNumLbl.OnDraw( graphics, false );
					_descriptionLbl.OnDraw( graphics, false );
					// The network or serial labels are drawn only when the combo shows that type,
					// matching the controls the type handler makes visible.
					if( _typeCombo.Text == SSMHDLanguage.SSMHDStrings.STR("Serial") )
					{
						_portLbl.OnDraw( graphics, false );
						_baudLbl.OnDraw( graphics, false );
					}
					else if( _typeCombo.Text == SSMHDLanguage.SSMHDStrings.STR("Internet") )
					{
						_ipAddressLbl.OnDraw( graphics, false );
						_ipPortLbl.OnDraw( graphics, false );
					}
				break;
				case Style.edit_address:
					_typeLbl.OnDraw( graphics, false );
					_idLbl.OnDraw( graphics, false );
					_serialNumLbl.OnDraw( graphics, false );
					_descriptionLbl.OnDraw( graphics, false );
					if( _typeCombo.Text == SSMHDLanguage.SSMHDStrings.STR("Serial") )
					{
						_portLbl.OnDraw( graphics, false );
						_baudLbl.OnDraw( graphics, false );
					}
					else if( _typeCombo.Text == SSMHDLanguage.SSMHDStrings.STR("Internet") )
					{
						_ipAddressLbl.OnDraw( graphics, false );
						_ipPortLbl.OnDraw( graphics, false );
					}
				break;
				case Style.new_book:
					_descriptionLbl.OnDraw( graphics, false );
				break;
				case Style.filter_book:
					_typeLbl.OnDraw( graphics, false );
				break;
			}
			// The finished bitmap is copied at the origin, after which the Graphics made for it is
			// disposed.
			e.Graphics.DrawImage( _bitmap, 0, 0 );

			graphics.Dispose();
		}

		protected override void OnPaintBackground( PaintEventArgs e )
		{
			// The title bar is turned on and the title is reset from the style on every background
			// paint. Whatever Title was set from outside is replaced.
			this.ShowTitleBar = true;
			switch( _dlgStyle )
			{
				case Style.new_address:
                Title = SSMHDLanguage.SSMHDStrings.STR("Add New Device");
					break;
				case Style.edit_address:
                    Title = SSMHDLanguage.SSMHDStrings.STR("Edit Device");
					break;
				case Style.new_book:
                    Title = SSMHDLanguage.SSMHDStrings.STR("New Address Book");
					break;
				case Style.filter_book:
                    Title = SSMHDLanguage.SSMHDStrings.STR("Filter Address Book");
					break;
			}
			base.OnPaintBackground( e );
		}

		#region event handling
		/// <summary>
		/// Called when a button under the dialog box is clicked to close it.
		/// </summary>
		private void OkCancelBtnClick( Object sender, EventArgs e )
		{
			if( sender == _okButton )
			{
				// FieldValues[1] is the part of the subnet/ID after the subnet. When it is 0, a
				// message is shown and the method returns without raising ButtonClicked, so the
				// dialog stays open and _result is unchanged.
				if( _sensorId != null && _sensorId.Visible && _sensorId.FieldValues[1] == 0 )
				{
					// The cast assumes the dialog is hosted in a PopupForm and throws
					// InvalidCastException otherwise.
					PopupForm parent = (PopupForm)this.Parent;
					double scale = BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor;
					// Converts the parent size back to unscaled units, rounding to nearest. For
					// example, a width of 440 at scale 2.0 gives (int)(220 + 0.5) = 220.
					int width = (int)( parent.Bounds.Width / scale + 0.5 );
					int height = (int)( parent.Bounds.Height / scale + 0.5 );
					MessageDlg msgDlg = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR("The ID must be greater than 0"), 4, true,
						new Rectangle( parent.Bounds.X, parent.Bounds.Y, width, height ), null, null );
					msgDlg.Text = SSMHDLanguage.SSMHDStrings.STR("Invalid!");
					msgDlg.Icon = parent.Icon;
					msgDlg.ShowDialog();
					return;
				}
				_result = true;
			}
			else
			{
				_result = false;
			}
			// Subscribing is optional, so the event is raised only when someone is listening.
			if( ButtonClicked != null )
				ButtonClicked( sender, _result );
		}

		private void Description_TextChanged( object sender, EventArgs e )
		{
			if( _dlgStyle == Style.new_book )
			{
				// Whitespace counts as empty, so a name of only spaces keeps OK disabled.
				if( _description.Text.Trim().Equals("") )
					_okButton.Enabled = false;
				else
					_okButton.Enabled = true;
			}
		}

		private void TypeCombo_SelectedIndexChanged( object sender, EventArgs e )
		{
			// All four connection controls are hidden first. A type other than Serial or Internet
			// therefore shows none of them.
			_comCombo.Visible = false;
			_baudCombo.Visible = false;
			_portBox.Visible = false;
			_ipBox.Visible = false;

			// The label list is rebuilt from scratch so that only the labels for the current type
			// stay registered, and switching types never leaves the other type's labels behind.
			_labels.RemoveAll();
            AddLabel( _typeLbl );
            AddLabel( _idLbl );
            AddLabel( _serialNumLbl );
            AddLabel( _descriptionLbl );
			if( _typeCombo.Text == SSMHDLanguage.SSMHDStrings.STR("Serial") )
			{
				_comCombo.Visible = true;
				_baudCombo.Visible = true; 
				AddLabel( _portLbl );
				AddLabel( _baudLbl );
			}
			else if( _typeCombo.Text == SSMHDLanguage.SSMHDStrings.STR("Internet") )
			{
				_portBox.Visible = true;
				_ipBox.Visible = true;
				AddLabel( _ipPortLbl );
				AddLabel( _ipAddressLbl );
			}
			// Forces a repaint so that OnPaint draws the label set for the new type.
			this.Refresh();
		}
        #endregion event handling
    }
}
