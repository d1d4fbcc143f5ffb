using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace SSMHDCommunication
{
	/// <summary>
	/// Asks for the password of a protected sensor. LoginResult tells what the user chose:
	/// valid (OK with a password typed), invalid (OK with nothing typed), canceled or forgot.
	/// The sensor itself judges the password when CommJob logs in with it.
	/// </summary>
	public class PasswordPopup : BaseDlgBox
	{
		#region variables
		private CALDAVIOBaseButton _okBtn;
		private CALDAVIOBaseButton _cancelBtn;
		private CALDAVIOBaseButton _forgotBtn;
		private CALDAVIOBaseTextBox _passwordBox;
		private CALDAVIOBaseLabel _passwordLabel;
		private PasswordResult _loginResult;
		#endregion // variables

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sensorPassword">the password last accepted in this session; it is not shown, the user types the password again</param>
		public PasswordPopup( string sensorPassword )
		{
			Width = BaseGlobals.MultiAdjust( 200, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Height = BaseGlobals.MultiAdjust( 127, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Title = SSMHDLanguage.SSMHDStrings.STR( "Password" );
			ShowTitleBar = false;
			DragAbility = BaseDlgBox.DragState.NoMove;
			// Closing the popup any other way than with its buttons counts as a cancel.
			_loginResult = PasswordResult.canceled;

			Font f = BaseGlobals.MultiAdjust( new Font( "Tahoma", 8, FontStyle.Bold ), PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );

			_passwordLabel = new CALDAVIOBaseLabel( new Rectangle( 5, 12, 190, 14 ), false );
			_passwordLabel.TextFont = new Font( "Tahoma", 8.0f, FontStyle.Bold );
			_passwordLabel.TextColor = Color.Black;
			_passwordLabel.Text = SSMHDLanguage.SSMHDStrings.STR( "Enter the sensor password:" );
			_passwordLabel.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			AddLabel( _passwordLabel );

			_passwordBox = new CALDAVIOBaseTextBox();
			_passwordBox.Font = f;
			_passwordBox.PasswordChar = '*';
			_passwordBox.Bounds = BaseGlobals.MultiAdjust( 25, 32, 150, 17, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Controls.Add( _passwordBox );

			_forgotBtn = new CALDAVIOBaseButton();
			_forgotBtn.MaxWidth = BaseGlobals.MultiAdjust( 180, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			_forgotBtn.GrowDirection = CALDAVIOBaseButton.Grow.Horizontal;
			_forgotBtn.Font = f;
			_forgotBtn.Text = SSMHDLanguage.SSMHDStrings.STR( "Forgot Password" );
			_forgotBtn.BackColor = Color.FromArgb( 211, 211, 211 );
			_forgotBtn.Bounds = BaseGlobals.MultiAdjust( 45, 60, 110, 18, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			_forgotBtn.Click += new EventHandler( ForgotBtnClick );
			Controls.Add( _forgotBtn );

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
		/// What the user chose
		/// </summary>
		public PasswordResult LoginResult
		{
			get { return _loginResult; }
		}

		/// <summary>
		/// The password typed
		/// </summary>
		public string Password
		{
			get { return _passwordBox.Text; }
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
			using ( Graphics graphics = Graphics.FromImage( _bitmap ) )
			{
				_passwordLabel.OnDraw( graphics, false );
			}
			base.OnPaint( e );
		}

		private void OkBtnClick( object sender, EventArgs e )
		{
			_loginResult = ( _passwordBox.Text.Length > 0 ) ? PasswordResult.valid : PasswordResult.invalid;
			Close();
		}

		private void CancelBtnClick( object sender, EventArgs e )
		{
			_loginResult = PasswordResult.canceled;
			Close();
		}

		private void ForgotBtnClick( object sender, EventArgs e )
		{
			_loginResult = PasswordResult.forgot;
			Close();
		}
	}
}
