/*
 * Shows a fixed-size dialog with a Protection checkbox and a masked password box, both filled from
 * the constructor's arguments. The two values are kept in private fields that the read-only
 * properties expose, and only OkBtnClick overwrites them from the controls, so a caller reading
 * the properties after the dialog closes gets either the edited values or exactly what it passed
 * in. The three labels are not controls: AddLabel registers them, and OnPaint draws them into the
 * base dialog's bitmap on every paint, before the base class paints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace SSMHDCommunication
{
	/// <summary>
	/// Lets the user turn the sensor's password protection on or off and change the password.
	/// OK hands back the checkbox and the typed password; Cancel hands back what it was given.
	/// CommJob checks the length (at least 4 characters) and sends the change.
	/// </summary>
	public class PasswordSettingsPopup : BaseDlgBox
	{
		#region variables
		private CALDAVIOBaseButton _okBtn;
		private CALDAVIOBaseButton _cancelBtn;
		private CALDAVIOBaseCheckBox _enabledCheckBox;
		private CALDAVIOBaseTextBox _passwordBox;
		private CALDAVIOBaseLabel _protectionLabel;
		private CALDAVIOBaseLabel _passwordLabel;
		private CALDAVIOBaseLabel _lengthLabel;
		/// <summary>
		/// Read through ProtectionEnabled; holds the constructor argument until OK copies the
		/// checkbox state into it.
		/// </summary>
		private bool _protectionEnabled;
		/// <summary>
		/// Read through SensorPassword; holds the constructor argument until OK copies the text box
		/// into it.
		/// </summary>
		private string _sensorPassword;
		#endregion // variables

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="protectionEnabled">whether the sensor's protection is on now</param>
		/// <param name="sensorPassword">the sensor's current password</param>
		public PasswordSettingsPopup( bool protectionEnabled, string sensorPassword )
		{
			// Stored before any control exists, so any close other than OK leaves both properties
			// equal to the arguments.
			_protectionEnabled = protectionEnabled;
			_sensorPassword = sensorPassword;

			Width = BaseGlobals.MultiAdjust( 200, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Height = BaseGlobals.MultiAdjust( 127, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Title = SSMHDLanguage.SSMHDStrings.STR( "Sensor Password Protection" );
			ShowTitleBar = false;
			DragAbility = BaseDlgBox.DragState.NoMove;

			// f is scaled by MultiAdjust for the text box and buttons; ccF stays unscaled and is
			// used for the labels and the checkbox text.
			Font f = BaseGlobals.MultiAdjust( new Font( "Tahoma", 8, FontStyle.Bold ), PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Font ccF = new Font( "Tahoma", 8.0f, FontStyle.Bold );

			_protectionLabel = new CALDAVIOBaseLabel( new Rectangle( 5, 8, 90, 14 ), false );
			_protectionLabel.TextFont = ccF;
			_protectionLabel.TextColor = Color.Black;
			_protectionLabel.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.CHECKBOX;
			_protectionLabel.Text = SSMHDLanguage.SSMHDStrings.STR( "Protection" ) + ":";
			_protectionLabel.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;
			AddLabel( _protectionLabel );

			_enabledCheckBox = new CALDAVIOBaseCheckBox( 1 );
			_enabledCheckBox.Text = SSMHDLanguage.SSMHDStrings.STR( "Enabled" );
			_enabledCheckBox.Bounds = BaseGlobals.MultiAdjust( 100, 8, 90, 14, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			_enabledCheckBox.TextBounds = new Rectangle( 100, 8, 90, 14 );
			// Starts from the sensor's current state, so pressing OK without touching it keeps
			// protection as it was.
			_enabledCheckBox.Checked = protectionEnabled;
			_enabledCheckBox.Font = ccF;
			Controls.Add( _enabledCheckBox );

			_passwordLabel = new CALDAVIOBaseLabel( new Rectangle( 5, 33, 90, 14 ), false );
			_passwordLabel.TextFont = ccF;
			_passwordLabel.TextColor = Color.Black;
			_passwordLabel.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;
			_passwordLabel.Text = SSMHDLanguage.SSMHDStrings.STR( "Password" ) + ":";
			_passwordLabel.TextAlign = CALDAVIOBaseLabel.Alignment.middle_right;
			AddLabel( _passwordLabel );

			_passwordBox = new CALDAVIOBaseTextBox();
			_passwordBox.Font = f;
			_passwordBox.PasswordChar = '*';
			// Prefilled with the current password, masked, so pressing OK without editing hands
			// the same password back.
			_passwordBox.Text = sensorPassword;
			_passwordBox.Bounds = BaseGlobals.MultiAdjust( 100, 31, 90, 17, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Controls.Add( _passwordBox );

			// Only a hint on screen; nothing in this dialog checks the length.
			_lengthLabel = new CALDAVIOBaseLabel( new Rectangle( 5, 58, 190, 14 ), false );
			_lengthLabel.TextFont = ccF;
			_lengthLabel.TextColor = Color.Black;
			_lengthLabel.Text = SSMHDLanguage.SSMHDStrings.STR( "(at least 4 characters)" );
			_lengthLabel.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			AddLabel( _lengthLabel );

			_okBtn = new CALDAVIOBaseButton();
			_okBtn.MaxWidth = BaseGlobals.MultiAdjust( 75, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			_okBtn.GrowDirection = CALDAVIOBaseButton.Grow.RIGHT;
			_okBtn.Font = f;
			_okBtn.Text = SSMHDLanguage.SSMHDStrings.STR( "OK" );
			_okBtn.BackColor = Color.FromArgb( 211, 211, 211 );
			_okBtn.Bounds = BaseGlobals.MultiAdjust( 35, 92, 58, 18, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			_okBtn.Click += new EventHandler( OkBtnClick );
			Controls.Add( _okBtn );

			_cancelBtn = new CALDAVIOBaseButton();
			_cancelBtn.MaxWidth = BaseGlobals.MultiAdjust( 75, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			_cancelBtn.GrowDirection = CALDAVIOBaseButton.Grow.LEFT;
			_cancelBtn.Font = f;
			_cancelBtn.Text = SSMHDLanguage.SSMHDStrings.STR( "Cancel" );
			_cancelBtn.BackColor = Color.FromArgb( 211, 211, 211 );
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust( 108, 92, 58, 18, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			_cancelBtn.Click += new EventHandler( CancelBtnClick );
			Controls.Add( _cancelBtn );
		}

		#region Properties
		/// <summary>
		/// Whether protection is to be on
		/// </summary>
		public bool ProtectionEnabled
		{
			get { return _protectionEnabled; }
		}

		/// <summary>
		/// The password to use
		/// </summary>
		public string SensorPassword
		{
			get { return _sensorPassword; }
		}
		#endregion // Properties

		protected override void OnPaint( PaintEventArgs e )
		{
			// Fixed size, put back whenever something else resized it.
			if ( ( Width != BaseGlobals.MultiAdjust( 200, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST ) ) || ( Height != BaseGlobals.MultiAdjust( 127, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST ) ) )
			{
				Width = BaseGlobals.MultiAdjust( 200, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
				Height = BaseGlobals.MultiAdjust( 127, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			}
			// The labels are drawn into _bitmap before base.OnPaint runs; the using block disposes
			// the Graphics, not the bitmap.
			using ( Graphics graphics = Graphics.FromImage( _bitmap ) )
			{
				_protectionLabel.OnDraw( graphics, false );
				_passwordLabel.OnDraw( graphics, false );
				_lengthLabel.OnDraw( graphics, false );
			}
			base.OnPaint( e );
		}

		private void OkBtnClick( object sender, EventArgs e )
		{
			// The returned values change only here; the checkbox state and the text are copied as
			// they are, with no trimming or length check.
			_protectionEnabled = _enabledCheckBox.Checked;
			_sensorPassword = _passwordBox.Text;
			Close();
		}

		private void CancelBtnClick( object sender, EventArgs e )
		{
			// Leaves both fields exactly as the constructor set them.
			Close();
		}
	}
}
