/*
 * A fixed-size popup offering one "Enabled" checkbox under a caption about wrong-way cars, with OK
 * and Cancel buttons. All sizes come from BaseGlobals.MultiAdjust with the inherited
 * PROG_WIDTH_ADJUST and PROG_HEIGHT_ADJUST factors. The buttons and checkbox are child controls.
 * The caption label is registered through AddLabel and drawn by hand in OnPaint, onto the
 * inherited _bitmap, before that bitmap is copied to the screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;


namespace SSMHDCommunication {
    public class AdvancedVirtualSettingsPopup : BaseDlgBox {

		private CALDAVIOBaseButton _okBtn;
		private CALDAVIOBaseButton _cancelBtn;

		private bool _initialized = false;

	public delegate void PasswordPopupEvent(object sender, bool result);
	CALDAVIOBaseLabel _allowWrongWayLabel;
	CALDAVIOBaseCheckBox _allowWrongWayCheckBox;
	
	public AdvancedVirtualSettingsPopup()
	{
		// The dialog is 200 by 127 base units before scaling; OnPaint checks against these same
		// two numbers, so they must change together.
		Width = BaseGlobals.MultiAdjust( 200, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
		Height = BaseGlobals.MultiAdjust( 127, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
		Title = SSMHDLanguage.SSMHDStrings.STR("Advanced Settings");
        ShowTitleBar = false;
		DragAbility = BaseDlgBox.DragState.NoMove;

		Font f = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );

		_okBtn = new CALDAVIOBaseButton();
		_okBtn.MaxWidth = BaseGlobals.MultiAdjust( 75, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
		_okBtn.GrowDirection = CALDAVIOBaseButton.Grow.RIGHT;
		_okBtn.Font = f;
		_okBtn.Text = SSMHDLanguage.SSMHDStrings.STR("OK");
		_okBtn.BackColor = Color.FromArgb(211, 211, 211);
		// Unscaled, OK spans x 35 to 93 and Cancel (below) spans 108 to 166, leaving a 15-unit gap
		// and margins of 35 and 34 in the 200-unit width. MaxWidth caps either button at 75 units.
		_okBtn.Bounds = BaseGlobals.MultiAdjust( 35, 92, 58, 18, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST ); 
		_okBtn.Click += new EventHandler(OkBtnClick);
		Controls.Add( _okBtn );

		_cancelBtn = new CALDAVIOBaseButton();
		_cancelBtn.MaxWidth = BaseGlobals.MultiAdjust( 75, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
		_cancelBtn.GrowDirection = CALDAVIOBaseButton.Grow.LEFT;
		_cancelBtn.Font = f;
		_cancelBtn.Text = SSMHDLanguage.SSMHDStrings.STR("Cancel");
		_cancelBtn.BackColor = Color.FromArgb(211, 211, 211);
		_cancelBtn.Bounds = BaseGlobals.MultiAdjust( 108, 92, 58, 18, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST);
		_cancelBtn.Click += new EventHandler(CancelBtnClick);
		Controls.Add( _cancelBtn );

		Font ccF = new Font("Tahoma", 8.0f, FontStyle.Bold);
//label
		_allowWrongWayLabel = new CALDAVIOBaseLabel(new Rectangle(5, 21, 190, 14), false);
		_allowWrongWayLabel.TextFont = ccF;
		_allowWrongWayLabel.TextColor = Color.Black;
		_allowWrongWayLabel.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.CHECKBOX;
		_allowWrongWayLabel.Text = SSMHDLanguage.SSMHDStrings.STR("Allow occasional wrong way cars" );
		_allowWrongWayLabel.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
        AddLabel(_allowWrongWayLabel);
         

		_allowWrongWayCheckBox = new CALDAVIOBaseCheckBox(1);
		_allowWrongWayCheckBox.Text = SSMHDLanguage.SSMHDStrings.STR("Enabled");
		_allowWrongWayCheckBox.Bounds = BaseGlobals.MultiAdjust(68, 39, 120, 14, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST);
		_allowWrongWayCheckBox.TextBounds = new Rectangle(68,39,120,14);
		_allowWrongWayCheckBox.Checked = false;
		_allowWrongWayCheckBox.CheckStateChanged += new CALDAVIOBaseCheckBox.CheckBoxEvent(EnabledCheckStateChanged);
		_allowWrongWayCheckBox.Font = ccF;
		Controls.Add(_allowWrongWayCheckBox);

	}



	protected override void OnPaint(PaintEventArgs e)
	{

		if (!_initialized)
		{
				_initialized = true;
		}


		// Runs on every paint, so any resize from outside is undone and the dialog returns to the
		// scaled 200 by 127 size.
		if ( ( Width != BaseGlobals.MultiAdjust( 200, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST ) ) ||( Height != BaseGlobals.MultiAdjust( 127, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST ) ) )
		{
			Width = BaseGlobals.MultiAdjust( 200, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Height = BaseGlobals.MultiAdjust( 127, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );

		}

		//draw directly on the bitmap
		Graphics graphics = Graphics.FromImage(_bitmap);

			Color lightBrown = Color.FromArgb(175, 0, 0);

			_allowWrongWayLabel.OnDraw( graphics, false );
		
			//output the result
			e.Graphics.DrawImage( _bitmap, 0, 0 );
			// Called after the bitmap copy, so anything the base class paints lands on top of it.
			base.OnPaint( e );
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			
			base.OnMouseDown (e);
			Point mp = new System.Drawing.Point(e.X, e.Y);

		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			Point mp = new System.Drawing.Point(e.X, e.Y);

		}

		private void OkBtnClick(object sender, EventArgs e)
		{
			// OK and Cancel both only call Close, so in this class the two buttons end the dialog
			// the same way.
			Close();
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
            Close();
        }

		private void EnabledCheckStateChanged(object sender, EventArgs e)
		{
		}

	}
}
