/*
 * Holds password-protection settings and login state: an enabled flag, the password, whether a
 * user is logged in, a fixed temporary password and an inactivity timeout defaulting to 60. It
 * only stores these values and makes no checks of its own.
 */
namespace HDProtocol
{
	public class PasswordProtection
	{
		private bool _enabled;
		private string _password;
		private bool _loggedIn;
		private string _tempPassword = "TEMP_PASSWORD_PLACEHOLDER";
		private int _inactivityTimeout = 60;

		public PasswordProtection()
		{
		}

		public bool Enabled
		{
			set{_enabled = value;}
			get{return _enabled;}
		}
		public bool LoggedIn
		{
			set{_loggedIn = value;}
			get{return _loggedIn;}
		}
		public string Password
		{
			set{_password = value;}
			get{return _password;}
		}

		public string TempPassword { get{ return _tempPassword; } }

		public int InactivityTimeout
		{
			get
			{
				return _inactivityTimeout;
			}
			set
			{
				_inactivityTimeout = value;
			}
		}

	}
}
