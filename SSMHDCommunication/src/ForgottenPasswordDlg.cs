/*
 * Shows a fixed-size dialog with an instruction label, a label holding the supplied temporary
 * password, and a Close button. The constructor builds the labels and button, and each OnPaint
 * draws both labels into the inherited bitmap before the base paint runs.
 */
using LorvoRa;
using System;
using System.Drawing;
using System.Windows.Forms;
using SSMHDLanguage;

namespace SSMHDCommunication
{
    /// <summary>
    /// dialog box telling the user how to acquire a temporary password
    /// </summary>
    public class ForgottenPasswordDlg : BaseDlgBox
    {
        private CALDAVIOBaseButton _closeBtn;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tempPassword"></param>
        public ForgottenPasswordDlg( string tempPassword )
        {
            // store off password
            _tempPassword = tempPassword;

            // Both dimensions go through MultiAdjust; OnPaint compares against these same values
            // and restores them.
            Width = 212.MultiAdjust();
            Height = 200.MultiAdjust();

            ShowTitleBar = true;
            Text = Title = SSMHDStrings.STR( "Forgotten Password" );

            // overriding to DragState.Disabled since it is a requirement
            DragAbility = DragState.Disabled;

            // One bold Tahoma font serves both labels directly, while the button gets it through
            // MultiAdjust.
            _font = new Font( "Tahoma", 8.0F, FontStyle.Bold );

            // create the button
            _closeBtn = new CALDAVIOBaseButton();
            _closeBtn.MaxWidth = 190.MultiAdjust(); // this is to support huge fonts for the 800 resolution
            _closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.Horizontal; // just in case max width breaks something and text can't fit
            _closeBtn.Click += new EventHandler( CloseBtnClick );
            // Every vertical coordinate here and on the labels carries the same +15 offset, so the
            // button's y is 157 + 15 = 172 before MultiAdjust; changing one offset alone shifts
            // elements relative to each other.
            _closeBtn.Bounds = new Rectangle( 12, 157 + 15, 54, 18 ).MultiAdjust();
            _closeBtn.Text = SSMHDStrings.STR( "Close" );
            _closeBtn.Font = _font.MultiAdjust();
            _closeBtn.BackColor = Color.LightGray;

            _text = new CALDAVIOBaseLabel( new Rectangle( 17, 12 + 15, 178, 84 ), true );
            _text.TextFont = _font;
            _text.TextAlign = CALDAVIOBaseLabel.Alignment.CenterCenter;
            _text.Text = SSMHDStrings.STR( "To acquire a temporary password please call Obdelin technical support and give the technician the following information:" );
            AddLabel( _text );

            _passwordText = new CALDAVIOBaseLabel( new Rectangle( 14, 103 + 15, 188, 25 ), true );
            _passwordText.TextFont = _font;
            // The label shows the constructor argument exactly as passed.
            _passwordText.Text = tempPassword;
            AddLabel( _passwordText );

            Controls.Add( _closeBtn );
        }

        protected override void OnPaint( PaintEventArgs e )
        {
            // Any size change is undone on the next paint, so the dialog keeps its fixed size.
            if ( Width != 212.MultiAdjust() || Height != 200.MultiAdjust() )
            {
                Width = 212.MultiAdjust();
                Height = 200.MultiAdjust();
            }
            using ( Graphics g = Graphics.FromImage( _bitmap ) )
            {
                // Colour and alignment are reassigned on every paint, just before the labels are
                // drawn.
                _passwordText.TextColor = _text.TextColor = Color.Black;
                _passwordText.TextAlign = _text.TextAlign = CALDAVIOBaseLabel.Alignment.CenterCenter;
                _text.OnDraw( g, false );
                // Both labels are drawn before base.OnPaint runs.
                _passwordText.OnDraw( g, false );
            }
            base.OnPaint( e );
        }

        /// <summary>
        /// closes the dialog
        /// </summary>
        private void CloseBtnClick( object sender, EventArgs e )
        {
            Close();
        }

        #region variables
        private CALDAVIOBaseLabel _passwordText;
        /// <summary>
        /// Within this class the field is only assigned, in the constructor.
        /// </summary>
        private string _tempPassword;
        public delegate void OkCancelEvent( object sender, bool result );
        private Font _font;
        private CALDAVIOBaseLabel _text;
        #endregion // variables
    }
}
