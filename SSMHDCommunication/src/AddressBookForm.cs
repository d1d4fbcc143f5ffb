/*
 * Shows, edits and stores named address books of sensor connection entries, and lets the user pick
 * one entry whose connection settings are copied into the item the form was opened with. Three
 * parallel lists, the combo items, the book names and the per-book Hashtables, share one index,
 * and slot 0 of each is the "<< New Book >>" choice rather than a real book. A one-shot timer
 * loads the books from the registry after construction, and closing the form writes them back. The
 * book and sensor buttons are icons painted by the form itself: a mouse press marks one as
 * pressed, and the release runs its action only when it happens inside the same bounds. Add, edit,
 * filter and new-book actions go through a single AddressDlg popup whose result handler updates
 * the matching Hashtable and list view row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Collections;

using LorvoRa;
using SSMHDLanguage;
using WxCommunication;

namespace SSMHDCommunication {
	/// <summary>
	/// Entries are keyed by their Id_Tag in a Hashtable per book. Each list view row carries that
	/// key in a hidden fifth column, so Select, Edit and Remove find the entry through
	/// GetRow(...)[4].
	/// </summary>
	public class AddressBookForm : BaseGroupForm {

		#region Class Variables
		
		/// <summary>
		/// Predefined Windows handle value for HKEY_CURRENT_USER, passed to BaseRegistry and to the
		/// list view's state load and save calls.
		/// </summary>
		private const uint HKEY_CURRENT_USER = 0x80000001;

		private CALDAVIOBaseButton _selectBtn;
		private CALDAVIOBaseButton _closeBtn;
		private ComboBox _bookCombo;
		private Timer _dataTimer;
		private CALDAVIOBaseListView _addressView;
		private Icon _filterBookIcon, _filterBookDisabledIcon;
		private Icon _removeBookIcon, _removeBookDisabledIcon;
		private Icon _importBookIcon, _exportBookIcon;
		private Icon _addSensorIcon, _addSensorDisabledIcon;
		private Icon _editSensorIcon, _editSensorDisabledIcon;
		private Icon _removeSensorIcon, _removeSensorDisabledIcon;
		/// <summary>
		/// Press state of each painted icon button. A flag is set on mouse down, drawn as a sunken
		/// button by OnPaint, and cleared on mouse up.
		/// </summary>
		private bool _clickFilterBook, _clickRemoveBook, _clickImportBook, _clickExportBook;
		private bool _clickAddSensor, _clickEditSensor, _clickRemoveSensor;
		private AddressDlg _addressDlg;
		/// <summary>
		/// Book names in combo order; index 0 holds the "New" placeholder so each index matches
		/// _bookCombo.Items.
		/// </summary>
		private ArrayList _addressBookNames;
		/// <summary>
		/// One Hashtable of AddressBookItem per book, keyed by Id_Tag, in the same order as the
		/// combo. Index 0 holds an empty ArrayList placeholder, so it must never be cast to
		/// Hashtable.
		/// </summary>
		private ArrayList _addressBookInfo;
		/// <summary>
		/// Combo index in effect before the user opened the list, restored when creating a new book
		/// is cancelled or left blank.
		/// </summary>
		private int _prevSelection;

		/// <summary>
		/// Item supplied by the caller; SelectBtnClick copies the chosen entry's connection fields
		/// into it, and NewBtnClick seeds new entries from it.
		/// </summary>
		private AddressBookItem _item;
		/// <summary>
		/// Connection type passed to GetListItem when rows are built. Empty is treated as "All"
		/// wherever it is used.
		/// </summary>
		private string _typeFilter;

		private ComboBox.ObjectCollection _comPorts, _baudRates;
		private string[] _connectionTypes;

		private ContextMenu _contextMenu;
		private MenuItem _cmenuEdit, _cmenuAdd, _cmenuRemove;
		/// <summary>
		/// Set by AddressViewItemRightClick to decide whether the context menu also offers Edit and
		/// Remove.
		/// </summary>
		private bool _onItem;
		/// <summary>
		/// While true, the Select button stays disabled when a row is clicked.
		/// </summary>
		private bool _connected;

		/// <summary>
		/// Hit areas of the painted icon buttons, already scaled by MultiAdjust; the mouse handlers
		/// test clicks against them and Invalidate redraws them.
		/// </summary>
		private Rectangle _filterBookBounds;
		private Rectangle _removeBookBounds;
		private Rectangle _importBookBounds;
		private Rectangle _exportBookBounds;
		private Rectangle _addSensorBounds;
		private Rectangle _removeSensorBounds;
		private Rectangle _editSensorBounds;

		#endregion

		#region Constructors and Overrides
		
		/// <summary>
		/// Builds all controls and loads icons, but reads no address data; the books are loaded on
		/// the first timer tick.
		/// </summary>
		public AddressBookForm(ref Form parent, AddressBookItem item, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip) {
			Font dataFont = BaseGlobals.MultiAdjust("Tahoma", 8.0, FontStyle.Bold, true, true);
			Text = SSMHDStrings.STR("Address Book");
			_item = item;
			base.UseBackgroundImageInBoxes = true;
			ShowTitleBar = true;

			// Icons
			Assembly ass = Assembly.GetExecutingAssembly();
			// Each icon is read from an embedded resource of this assembly; the button icons come
			// in enabled and disabled pairs at 16x16.
			Stream imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.addrbk.ico");
			base.Icon = new Icon(imio);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.addrbkT.ico");
			base.IconCE = new Icon(imio, BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.AddressBook.ico");
			Icon mainIcon = new Icon(imio, 28, 28);

			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.RemoveAddressBook.ico");
			_removeBookIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.RemoveAddressBookDisabled.ico");
			_removeBookDisabledIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.ImportAddressBook.ico");
			_importBookIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.ExportAddressBook.ico");
			_exportBookIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.FilterAddressBook.ico");
			_filterBookIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.FilterAddressBookDisabled.ico");
			_filterBookDisabledIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.addSensor.ico");
			_addSensorIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.addSensorDisabled.ico");
			_addSensorDisabledIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.editSensor.ico");
			_editSensorIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.editSensorDisabled.ico");
			_editSensorDisabledIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.removeSensor.ico");
			_removeSensorIcon = new Icon(imio, 16, 16);
			imio = ass.GetManifestResourceStream("SSMHDCommunication.graphics.removeSensorDisabled.ico");
			_removeSensorDisabledIcon = new Icon(imio, 16, 16);

			// Colors
			BackColor = CALDAVIOColors._FormBackground;

			// Combo Box
			_bookCombo = new ComboBox();
			_bookCombo.Font = dataFont;
			// The full framework and the compact build get slightly different horizontal offsets
			// for the combo.
			if (BaseGlobals.FullFramework) {
				_bookCombo.Bounds = BaseGlobals.MultiAdjust(5, 8, 140, 17, true, true, true);
			} else {
				_bookCombo.Bounds = BaseGlobals.MultiAdjust(4, 8, 140, 17, true, true, true);
			}
			// Selecting index 0 opens the new-book dialog, and MouseDown records the prior
			// selection so that this can be undone.
			_bookCombo.SelectedIndexChanged += new EventHandler(BookComboSelectedIndexChanged);
			_bookCombo.MouseDown += new MouseEventHandler(BookCombo_MouseDown);
			Controls.Add(_bookCombo);

			// Address List View
			_addressView = new CALDAVIOBaseListView();
			_addressView.TitleFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Bold), true, true);
			_addressView.RowFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Bold), true, true);
			_addressView.RowBackColors.Add(Color.SeaShell);
			_addressView.RowBackColors.Add(Color.PowderBlue);
			// A click in the list enables or disables the Select button and redraws the sensor
			// icons.
			_addressView.DownClick += new CALDAVIOBaseListView.ListViewClickEvent(AddressViewDownClick);

			// The icon strip along the top holds filter, remove, import and export book at 20-unit
			// steps; the strip along the bottom holds add, remove and edit sensor.
			_filterBookBounds = BaseGlobals.MultiAdjust(150, 10, 18, 18, true, true, true);
			_removeBookBounds = BaseGlobals.MultiAdjust(170, 10, 18, 18, true, true, true);
			_importBookBounds = BaseGlobals.MultiAdjust(190, 10, 18, 18, true, true, true);
			_exportBookBounds = BaseGlobals.MultiAdjust(210, 10, 18, 18, true, true, true);
			_addSensorBounds = BaseGlobals.MultiAdjust(5, 212, 18, 18, true, true, true);
			_removeSensorBounds = BaseGlobals.MultiAdjust(25, 212, 18, 18, true, true, true);
			_editSensorBounds = BaseGlobals.MultiAdjust(45, 212, 18, 18, true, true, true);

			int xCompensate = 2, yCompensate = 3;
			if (BaseGlobals.ZoomFactor > 1.0) {
				xCompensate = BaseGlobals.MultiAdjust(2, true, true);
				yCompensate = BaseGlobals.MultiAdjust(3, true, true);
			}

			if (!BaseGlobals.FullFramework) {
				xCompensate += 8;
			}

			int width = 228;
			int height = 172;
			// The list view sits between the top icon strip and the bottom sensor icons.
			_addressView.Bounds = BaseGlobals.MultiAdjust(2, 33, width, height, true, true, true);
			// Columns must exist before any row is added, because AddItemToList sizes each row to
			// the column count.
			AddAddressViewColumns();
			Controls.Add(_addressView);

			// Events
			Closed += new EventHandler(FormClosed);

			// Select Button
			_selectBtn = new CALDAVIOBaseButton();
			_selectBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_selectBtn.GrowDirection = CALDAVIOBaseButton.Grow.absolute_left;
			_selectBtn.Text = SSMHDStrings.STR("Select");
			_selectBtn.Font = dataFont;
			_selectBtn.Bounds = BaseGlobals.MultiAdjust(7, 276, 70, 17, true, true, true);
			_selectBtn.BackColor = Color.LightGray;
			_selectBtn.Click += new EventHandler(SelectBtnClick);
			// Stays disabled until a row is clicked while not connected.
			_selectBtn.Enabled = false;

			// Close Button
			_closeBtn = new CALDAVIOBaseButton();
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.relative_right;
			_closeBtn.Text = SSMHDStrings.STR("Close");
			_closeBtn.Font = dataFont;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(160, 276, 70, 17, true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);
			
			Controls.Add(_selectBtn);
			Controls.Add(_closeBtn);

			_typeFilter = "";

			// A 30 ms one-shot timer defers the registry load until after construction;
			// DataTimerTick turns it off on its first tick.
			_dataTimer = new Timer();
			_dataTimer.Interval = 30;
			_dataTimer.Tick += new EventHandler(DataTimerTick);
			_dataTimer.Enabled = true;

			_clickFilterBook = false;
			_clickRemoveBook = false;
			_clickImportBook = false;
			_clickExportBook = false;
			_clickAddSensor = false;
			_clickEditSensor = false;
			_clickRemoveSensor = false;

			// Items are rebuilt on every popup, so the menu matches the current _onItem state.
			_contextMenu = new ContextMenu();
			_contextMenu.Popup += new EventHandler(ContextMenuPopup);
			_onItem = false;
		}

		/// <summary>
		/// Only forwards to the base class; the icons and timer are not disposed here.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		#endregion

		#region Properties

		public AddressBookItem FormItem {
			get { return _item; }
			set { _item = value; }
		}

		public ComboBox.ObjectCollection ComPorts {
			get { return _comPorts; }
			set { _comPorts = value; }
		}

		public ComboBox.ObjectCollection BaudRates {
			get { return _baudRates; }
			set { _baudRates = value; }
		}

		/// <summary>
		/// Copies the given array element by element. A null or empty array leaves the previous
		/// value in place.
		/// </summary>
		public string[] ConnectionTypes {
			set {
				if ((value != null) && (value.Length > 0)) {
					_connectionTypes = new string[value.Length];
					for(int i = 0; i < _connectionTypes.Length; i++) {
						_connectionTypes[i] = value[i];
					}
				}
			}
		}
		
		/// <summary>
		/// Setting true opens the Add Sensor dialog right away, with fields seeded from _item.
		/// </summary>
		public bool Connected {
			set {
				_connected = value;
				if (_connected) {
					NewBtnClick();
				}
			}
		}

		/// <summary>
		/// Writes straight into _item, so a later NewBtnClick seeds the new entry with this value.
		/// </summary>
		public string Description {
			set { _item.Description = value; }
		}

		public string SerialNumber {
			set { _item.Serial = value; }
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Handles OK or Cancel from the Add Sensor dialog; on OK the dialog's item is inserted
		/// into the current book and appended to the view.
		/// </summary>
		private void AddressDlgAddButtonClicked(object sender, bool result) {
			if (result) {
				// Just in case the data was stale, re-retrieve
				if (_dataTimer.Enabled) {
					// If the timer has not fired yet, the books were never loaded; stopping it and
					// loading now ensures the tick cannot load them again and discard this
					// addition.
					_dataTimer.Enabled = false;
					RetrieveAddressBooks();
				}

				AddressBookItem entry = _addressDlg.Item;
				// Uses the combo index directly as the index into _addressBookInfo, which holds
				// only while the two lists stay parallel.
				Hashtable addressBook = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				// Keeps bumping _idx until the entry's Id_Tag is not already a key, so Add below
				// cannot throw for a duplicate key.
				while (addressBook.ContainsKey(entry.Id_Tag)) {
					entry._idx++;
				}
				addressBook.Add(entry.Id_Tag, entry);
				AddItemToList(entry.GetListItem(SSMHDStrings.STR("All")));
				_addressView.Refresh();
			}
			_addressDlg.Close();
		}

		/// <summary>
		/// Handles OK from the Edit Sensor dialog: replaces the selected entry in the book and
		/// rewrites the selected row's cells in place.
		/// </summary>
		private void AddressDlgEditButtonClicked(object sender, bool result) {
			if (result) {
				Hashtable addressBook = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				ArrayList newItem = _addressView.GetRow(_addressView.RowSelected);
				// The hidden fifth cell of the row holds the key of the entry being edited.
				AddressBookItem entry = (AddressBookItem)addressBook[(string)newItem[4]];
				// The old key is removed first because the edited entry may produce a different
				// Id_Tag. The uniqueness loop then runs against the remaining entries only.
				addressBook.Remove(entry.Id_Tag);
				entry = _addressDlg.Item;
				while (addressBook.ContainsKey(entry.Id_Tag)) {
					entry._idx++;
				}
				addressBook.Add(entry.Id_Tag, entry);
				ListViewItem lvi = entry.GetListItem(SSMHDStrings.STR("All"));
				// Cells are matched by column title, not position. SubItems 0..4 hold ID,
				// Description, Serial #, Connection and the key, so Connection takes SubItems[3]
				// and Serial # takes SubItems[2].
				for (int j = 0; j < lvi.SubItems.Count; j++) {
					if ((j < _addressView.Columns.Length) && (_addressView.Columns[j]._title == SSMHDStrings.STR("ID"))) {
						_addressView.Columns[j]._strings[_addressView.RowSelected] = lvi.SubItems[0].Text;
					} else if ((j < _addressView.Columns.Length) && (_addressView.Columns[j]._title == SSMHDStrings.STR("Description"))) {
						_addressView.Columns[j]._strings[_addressView.RowSelected] = lvi.SubItems[1].Text;
					} else if ((j < _addressView.Columns.Length) && (_addressView.Columns[j]._title == SSMHDStrings.STR("Connection"))) {
						_addressView.Columns[j]._strings[_addressView.RowSelected] = lvi.SubItems[3].Text;
					} else if ((j < _addressView.Columns.Length) && (_addressView.Columns[j]._title == SSMHDStrings.STR("Serial #"))) {
						_addressView.Columns[j]._strings[_addressView.RowSelected] = lvi.SubItems[2].Text;
					} else if ((j < _addressView.Columns.Length) && (_addressView.Columns[j]._title == "")) {
						_addressView.Columns[j]._strings[_addressView.RowSelected] = lvi.SubItems[4].Text;
					}
				}
				_addressView.Refresh();
			}
			_addressDlg.Close();
		}

		/// <summary>
		/// On OK, stores the chosen type and rebuilds the whole view from the current book using
		/// the new filter.
		/// </summary>
		private void AddressDlgFilterButtonClicked(object sender, bool result) {
			if (result) {
				_typeFilter = _addressDlg.Type;
				_addressView.ClearAll();
				UpdateAddressView();
				_addressView.Refresh();
			}
			_addressDlg.Close();
		}

		/// <summary>
		/// Result of the new-book dialog opened when slot 0 is chosen in the combo.
		/// </summary>
		private void AddressDlgNewBookClicked(object sender, bool result) {
			if (result) {
				// A name that is blank after trimming is treated like Cancel. On a valid name the
				// book is appended to all three parallel lists at the same index.
				if (_addressDlg.Description.Trim().Length > 0) {
					int index = _bookCombo.Items.Add(_addressDlg.Description);
					_addressBookNames.Add(_addressDlg.Description);
					_addressBookInfo.Add(new Hashtable());
					_bookCombo.SelectedIndex = index;
					_addressView.ClearAll();
				} else {
					// Reverting the selection keeps the combo from staying on the "<< New Book >>"
					// slot.
					_bookCombo.SelectedIndex = _prevSelection;
				}
			} else {
				_bookCombo.SelectedIndex = _prevSelection;
			}
			_addressDlg.Close();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Runs once: turns itself off, loads the books, and then restores the list view state
		/// saved when the form last closed.
		/// </summary>
		private void DataTimerTick(object sender, EventArgs e) {
			_dataTimer.Enabled = false;
			Cursor.Current = Cursors.WaitCursor;
			RetrieveAddressBooks();
			_addressView.RetrieveListviewStateFromRegistry(HKEY_CURRENT_USER, @"Software\OBDELIN\SS125\AddressBook\AddressView");
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Left empty because OnPaint clears the offscreen bitmap and paints the background itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) {
			// do nothing...
		}

		/// <summary>
		/// Double-buffered: everything is drawn into _bitmap and copied to the screen in one
		/// DrawImage call. Book and sensor icons appear enabled only when a book is selected, and
		/// edit and remove sensor only when a row is also selected.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
			g.Clear(BackColor);
			base.OnPaintBackground(pe);
			base.OnPaint(pe);

			if (_bookCombo.SelectedIndex >= 0) {
				// Book control buttons
				if (_clickFilterBook) {
					// Pressed look: the area is filled, the icon is offset by one unit, and the
					// black bottom and right edges with white top and left edges make the button
					// appear sunken.
					BaseGlobals.FillRectangle(g, this.DefaultColor, _filterBookBounds, false);
					BaseGlobals.DrawIcon(g, _filterBookIcon, 151, 11, true, true);
					BaseGlobals.DrawLine(g, Color.Black, 150, 26, 167, 26, true);
					BaseGlobals.DrawLine(g, Color.Black, 167, 10, 167, 26, true);
					BaseGlobals.DrawLine(g, Color.White, 150, 10, 167, 10, true);
					BaseGlobals.DrawLine(g, Color.White, 150, 10, 150, 26, true);
				} else {
					BaseGlobals.DrawIcon(g, _filterBookIcon, 150, 10, true, true);
				}
				
				if (_clickRemoveBook) {
					BaseGlobals.FillRectangle(g, this.DefaultColor, _removeBookBounds, false);
					BaseGlobals.DrawIcon(g, _removeBookIcon, 171, 11, true, true);
					BaseGlobals.DrawLine(g, Color.Black, 170, 26, 187, 26, true);
					BaseGlobals.DrawLine(g, Color.Black, 187, 10, 187, 26, true);
					BaseGlobals.DrawLine(g, Color.White, 170, 10, 187, 10, true);
					BaseGlobals.DrawLine(g, Color.White, 170, 10, 170, 26, true);
				} else {
					BaseGlobals.DrawIcon(g, _removeBookIcon, 170, 10, true, true);
				}

				// Sensor control buttons
				if (_clickAddSensor) {
					BaseGlobals.FillRectangle(g, this.DefaultColor, _addSensorBounds, false);
					BaseGlobals.DrawIcon(g, _addSensorIcon, 6, 213, true, true);
					BaseGlobals.DrawLine(g, Color.Black, 5, 228, 22, 228, true);
					BaseGlobals.DrawLine(g, Color.Black, 22, 212, 22, 228, true);
					BaseGlobals.DrawLine(g, Color.White, 5, 212, 22, 212, true);
					BaseGlobals.DrawLine(g, Color.White, 5, 212, 5, 228, true);
				} else {
					BaseGlobals.DrawIcon(g, _addSensorIcon, 5, 212, true, true);
				}
				
				// Remove and edit sensor need a selected row; otherwise their disabled icons are
				// drawn.
				if (_addressView.RowSelected >= 0) {
					if (_clickRemoveSensor) {
						BaseGlobals.FillRectangle(g, this.DefaultColor, _removeSensorBounds, false);
						BaseGlobals.DrawIcon(g, _removeSensorIcon, 26, 213, true, true);
						BaseGlobals.DrawLine(g, Color.Black, 25, 228, 42, 228, true);
						BaseGlobals.DrawLine(g, Color.Black, 42, 212, 42, 228, true);
						BaseGlobals.DrawLine(g, Color.White, 25, 212, 42, 212, true);
						BaseGlobals.DrawLine(g, Color.White, 25, 212, 25, 228, true);
						_clickRemoveSensor = true;
					} else {
						BaseGlobals.DrawIcon(g, _removeSensorIcon, 25, 212, true, true);
					}

					if (_clickEditSensor) {
						BaseGlobals.FillRectangle(g, this.DefaultColor, _editSensorBounds, false);
						BaseGlobals.DrawIcon(g, _editSensorIcon, 46, 213, true, true);
						BaseGlobals.DrawLine(g, Color.Black, 45, 228, 62, 228, true);
						BaseGlobals.DrawLine(g, Color.Black, 62, 212, 62, 228, true);
						BaseGlobals.DrawLine(g, Color.White, 45, 212, 62, 212, true);
						BaseGlobals.DrawLine(g, Color.White, 45, 212, 45, 228, true);
					} else {
						BaseGlobals.DrawIcon(g, _editSensorIcon, 45, 212, true, true);
					}
				} else {
					BaseGlobals.DrawIcon(g, _removeSensorDisabledIcon, 25, 212, true, true);
					BaseGlobals.DrawIcon(g, _editSensorDisabledIcon, 45, 212, true, true);
				}
				// The list view is enabled only while some book is selected, and disabled in the
				// else branch.
				_addressView.Enabled = true;
			} else {
				// Book control buttons
				BaseGlobals.DrawIcon(g, _filterBookDisabledIcon, 150, 10, true, true);

				// Sensor control buttons
				BaseGlobals.DrawIcon(g, _addSensorDisabledIcon, 5, 212, true, true);
				
				BaseGlobals.DrawIcon(g, _removeBookDisabledIcon, 170, 10, true, true);
				BaseGlobals.DrawIcon(g, _removeSensorDisabledIcon, 25, 212, true, true);
				BaseGlobals.DrawIcon(g, _editSensorDisabledIcon, 45, 212, true, true);
				_addressView.Enabled = false;
			}
			
			// Action buttons
			if (_clickImportBook) {
				// Import and export are drawn the same way whether or not a book is selected.
				BaseGlobals.FillRectangle(g, this.DefaultColor, _importBookBounds, false);
				BaseGlobals.DrawIcon(g, _importBookIcon, 191, 11, true, true);
				BaseGlobals.DrawLine(g, Color.Black, 190, 26, 207, 26, true);
				BaseGlobals.DrawLine(g, Color.Black, 207, 10, 207, 26, true);
				BaseGlobals.DrawLine(g, Color.White, 190, 10, 207, 10, true);
				BaseGlobals.DrawLine(g, Color.White, 190, 10, 190, 26, true);
			} else {
				BaseGlobals.DrawIcon(g, _importBookIcon, 190, 10, true, true);
			}
			if (_clickExportBook) {
				BaseGlobals.FillRectangle(g, this.DefaultColor, _exportBookBounds, false);
				BaseGlobals.DrawIcon(g, _exportBookIcon, 211, 11, true, true);
				BaseGlobals.DrawLine(g, Color.Black, 210, 26, 227, 26, true);
				BaseGlobals.DrawLine(g, Color.Black, 227, 10, 227, 26, true);
				BaseGlobals.DrawLine(g, Color.White, 210, 10, 227, 10, true);
				BaseGlobals.DrawLine(g, Color.White, 210, 10, 210, 26, true);
			} else {
				BaseGlobals.DrawIcon(g, _exportBookIcon, 210, 10, true, true);
			}

			// Copies the finished frame to the screen, then releases the Graphics made from the
			// bitmap.
			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Defines the column order ID, Description, Connection, Serial # plus a hidden last
		/// column. Code that matches cells by title depends on these titles.
		/// </summary>
		private void AddAddressViewColumns() {
			CALDAVIOBaseListView.ColumnStruct col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("ID"));
			col._width = 60;
			_addressView.AddColumn(col);
			col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Description"));
			col._width = 64;
			_addressView.AddColumn(col);
			col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Connection"));
			col._width = 73;
			_addressView.AddColumn(col);
			col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Serial #"));
			col._width = 104;
			_addressView.AddColumn(col);
			// Zero-width invisible column whose title is the empty string. It stores each row's
			// Hashtable key, and GetRow(...)[4] reads it back.
			col = new CALDAVIOBaseListView.ColumnStruct("");
			col._width = 0;
			col._visible = false;
			_addressView.AddColumn(col);
		}

		/// <summary>
		/// Order on close: the open popup is closed, then the books are written to the registry,
		/// then the list view layout is saved.
		/// </summary>
		private void FormClosed(object sender, EventArgs e) {
			CloseAddressDlg();
			StoreAddressBooks();
			_addressView.SaveListviewStateToRegistry(HKEY_CURRENT_USER, @"Software\OBDELIN\SS125\AddressBook\AddressView");
		}

		/// <summary>
		/// Marks at most one icon button as pressed, using the same conditions that enable its
		/// action.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			// Clears any context menu set by a right-click on a list item, so a later right-click
			// on the form does not show it.
			this.ContextMenu = null;
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left) {
				// Book control buttons
				if (_filterBookBounds.Contains(e.X, e.Y) && (_bookCombo.SelectedIndex > 0)) {
					// Filter, remove and export book, and add sensor, need SelectedIndex > 0,
					// which is a real book and not the new-book slot. Import is always allowed.
					_clickFilterBook = true;
					this.Invalidate(_filterBookBounds);
				} else if (_removeBookBounds.Contains(e.X, e.Y) && (_bookCombo.SelectedIndex > 0)) {
					_clickRemoveBook = true;
					this.Invalidate(_removeBookBounds);
				} else if (_importBookBounds.Contains(e.X, e.Y)) {
					_clickImportBook = true;
					this.Invalidate(_importBookBounds);
				} else if (_exportBookBounds.Contains(e.X, e.Y) && (_bookCombo.SelectedIndex > 0)) {
					_clickExportBook = true;
					this.Invalidate(_exportBookBounds);
					
				// Sensor control buttons
				} else if (_addSensorBounds.Contains(e.X, e.Y) && (_bookCombo.SelectedIndex > 0)) {
					_clickAddSensor = true;
					this.Invalidate(_addSensorBounds);
				} else if (_removeSensorBounds.Contains(e.X, e.Y) && (_addressView.RowSelected > -1)) {
					_clickRemoveSensor = true;
					this.Invalidate(_removeSensorBounds);
				} else if (_editSensorBounds.Contains(e.X, e.Y) && (_addressView.RowSelected > -1)) {
					_clickEditSensor = true;
					this.Invalidate(_editSensorBounds);
				}
			}
		}

		/// <summary>
		/// Completes a click: the action runs only if the release is inside the bounds of the
		/// button that was pressed. The flag is then cleared and that area redrawn either way.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			if (e.Button == MouseButtons.Left) {
				// Book control buttons
				if (_clickFilterBook) {
					if (_filterBookBounds.Contains(e.X, e.Y)) {
						FilterBook();
					}
					_clickFilterBook = false;
					this.Invalidate(_filterBookBounds);
				} else if (_clickRemoveBook) {
					if (_removeBookBounds.Contains(e.X, e.Y)) {
						RemoveBook();
					}
					_clickRemoveBook = false;
					this.Invalidate(_removeBookBounds);
				} else if (_clickImportBook) {
					if (_importBookBounds.Contains(e.X, e.Y)) {
						ImportBook();
					}
					_clickImportBook = false;
					this.Invalidate(_importBookBounds);
				} else if (_clickExportBook) {
					if (_exportBookBounds.Contains(e.X, e.Y)) {
						ExportBook();
					}
					_clickExportBook = false;
					this.Invalidate(_exportBookBounds);

				// Sensor control buttons
				} else if (_clickAddSensor) {
					if (_addSensorBounds.Contains(e.X, e.Y)) {
						NewBtnClick();
					}
					_clickAddSensor = false;
					this.Invalidate(_addSensorBounds);
				} else if (_clickRemoveSensor) {
					if (_removeSensorBounds.Contains(e.X, e.Y)) {
						RemoveBtnClick();
					}
					_clickRemoveSensor = false;
					this.Invalidate(_removeSensorBounds);
				} else if (_clickEditSensor) {
					if (_editSensorBounds.Contains(e.X, e.Y)) {
						EditBtnClick();
					}
					_clickEditSensor = false;
					this.Invalidate(_editSensorBounds);
				}
			}			
		}

		private void CloseBtnClick(object sender, EventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Copies the connection settings of the selected entry into _item and closes the form with
		/// DialogResult.OK. With no row selected, nothing happens.
		/// </summary>
		private void SelectBtnClick(object sender, EventArgs e) {
			if (_addressView.RowSelected > -1) {
				ArrayList entry = _addressView.GetRow(_addressView.RowSelected);
				string id = (string)entry[4];
				AddressBookItem abi = (AddressBookItem)((Hashtable)_addressBookInfo[_bookCombo.SelectedIndex])[id];
				// Type and SubnetID are always copied. The COM port and baud are copied only for
				// "Serial", and the IP address and port only for "Internet"; other fields of _item
				// keep their values.
				_item.Type = abi.Type;
				_item.SubnetID = abi.SubnetID;
				if (_item.Type == SSMHDStrings.STR("Serial")) {
					_item.COM_Port = abi.COM_Port;
					_item.Baud = abi.Baud;
				} else if (_item.Type == SSMHDStrings.STR("Internet")) {
					_item.IP_Address = abi.IP_Address;
					_item.IP_Port = abi.IP_Port;
				}
				DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		/// <summary>
		/// Opens the Add Sensor dialog. Any open popup is closed first, since one _addressDlg field
		/// is shared by all dialogs.
		/// </summary>
		private void NewBtnClick() {
			CloseAddressDlg();
			_addressDlg = new AddressDlg(AddressDlg.Style.new_address);
			_addressDlg.Location = BaseGlobals.MultiAdjust(7, 28, true, true, true);
			_addressDlg.ComPorts = _comPorts;
			_addressDlg.BaudRates = _baudRates;
			_addressDlg.ConnectionTypes = _connectionTypes;
			_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgAddButtonClicked);
			// The new entry is built by parsing _item's toString() output, so it starts with the
			// caller's current values rather than sharing the same object.
			AddressBookItem newItem = new AddressBookItem(_item.toString());
			_addressDlg.Item = newItem;
			CreatePopup(_addressDlg, SSMHDStrings.STR("Add Sensor"), true);
		}

		private void AddressViewShowListPopup(ListViewItem item, System.Drawing.Point loc, bool show) {
			if (show) {
				EditBtnClick();
			}
		}

		/// <summary>
		/// Opens the Edit Sensor dialog for the selected row's entry. The dialog gets the stored
		/// object itself, and AddressDlgEditButtonClicked re-keys it on OK.
		/// </summary>
		private void EditBtnClick() {
			if (_addressView.RowSelected > -1) {
				Hashtable addressBook = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				ArrayList entry = _addressView.GetRow(_addressView.RowSelected);
				string id = (string)entry[4];
				AddressBookItem item = (AddressBookItem)addressBook[id];
				CloseAddressDlg();
				_addressDlg = new AddressDlg(AddressDlg.Style.edit_address);
				_addressDlg.Bounds = BaseGlobals.MultiAdjust(7, 28, 220, 240, true, true, true);
				_addressDlg.ComPorts = _comPorts;
				_addressDlg.BaudRates = _baudRates;
				_addressDlg.ConnectionTypes = _connectionTypes;
				_addressDlg.Item = item;
				_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgEditButtonClicked);
				CreatePopup(_addressDlg, SSMHDStrings.STR("Edit Sensor"), true);
			}
		}

		/// <summary>
		/// Removes the selected entry from both the book's Hashtable and the list view, then
		/// redraws the icon strips.
		/// </summary>
		private void RemoveBtnClick() {
			if (_addressView.RowSelected > -1) {
				Hashtable entries = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				ArrayList item = _addressView.GetRow(_addressView.RowSelected);
				string address = (string)item[4];
				entries.Remove(address);
				_addressView.RemoveRow(_addressView.RowSelected);
				RefreshButtons();
				// After RemoveRow there may be no row selected; Select is disabled in that case.
				if (_addressView.RowSelected < 0) {
					_selectBtn.Enabled = false;
				}
			}
			_addressView.Refresh();
		}

		/// <summary>
		/// Opens the filter dialog preset to the current filter, with an empty filter shown as
		/// "All".
		/// </summary>
		private void FilterBook() {
			CloseAddressDlg();
			_addressDlg = new AddressDlg(AddressDlg.Style.filter_book);
			_addressDlg.Location = BaseGlobals.MultiAdjust(28, 25, true, true, true);
			_addressDlg.ConnectionTypes = _connectionTypes;
			if (_typeFilter == "") {
				_typeFilter = SSMHDStrings.STR("All");
			}
			_addressDlg.Type = _typeFilter;
			_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgFilterButtonClicked);
			CreatePopup(_addressDlg, SSMHDStrings.STR("Filter Address Book"), true);
		}

		/// <summary>
		/// After confirmation, deletes the book's registry subkey and removes it from all three
		/// parallel lists at the same index.
		/// </summary>
		private void RemoveBook() {
			MessageDlg promptDlg = new MessageDlg(SSMHDStrings.STR("Delete this address book?"), 3, true, this.ActualBounds);
			promptDlg.Text = SSMHDStrings.STR("Warning!");
			promptDlg.Icon = this.Icon;
			if (promptDlg.ShowDialog() == DialogResult.Yes) {
				_addressView.ClearAll();
				_addressView.Refresh();
                int idx = _bookCombo.SelectedIndex;
				BaseRegistry vkey = new BaseRegistry(BaseGlobals.FullFramework);
				vkey.DeleteKey(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks\"+(string)_addressBookNames[idx]);
				_addressBookInfo.RemoveAt(idx);
				_addressBookNames.RemoveAt(idx);
				_bookCombo.Items.RemoveAt(idx);
				// A count above 1 means at least one real book remains besides the new-book slot,
				// and the first real book is selected.
				if (_bookCombo.Items.Count > 1) {
					_bookCombo.SelectedIndex = 1;
				}
				RefreshButtons();
			}
		}

		/// <summary>
		/// Imports a file with one serialized entry per line into a book named after the file,
		/// either adding a new book or replacing the entries of one with the same name.
		/// </summary>
		private void ImportBook() {
			BaseRegistry vkey = new BaseRegistry(BaseGlobals.FullFramework);
			Form parent = this;
			OpenSaveDialog osd = new OpenSaveDialog(ref parent, this.ActualLocation, true, true, false, SSMHDStrings.STR("Address Book Files")+" (*.abf)|*.abf");
			osd.Text = SSMHDStrings.STR("Import Address Book");
			string ldir = vkey.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "LastImportLocation");
			osd.FileName = ldir;
			if (osd.ShowDialog() == DialogResult.OK) {
				// Get file name
				string importName = osd.FileName;
				// Splits the chosen path into folder and base name. For example, "\Docs\Home.abf"
				// gives start 7, the folder "\Docs\" and the name "Home".
				int start = importName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
				ldir = importName.Substring(0, start);
				int length = importName.LastIndexOf(".") - start;
				importName = importName.Substring(start, length);

				vkey.SetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "LastImportLocation", ldir);

				bool replace = false;
				int index = -1;
				// See if address book already exists...
				for(int i = 0; i < _bookCombo.Items.Count; i++) {
					// Names are compared against every combo item. Declining the replace prompt
					// ends the import with nothing changed.
					if (((string)_bookCombo.Items[i]).Equals(importName)) {
						MessageDlg promptDlg = new MessageDlg(SSMHDStrings.STR("Replace the address book named: ")+importName, 3, true, this.ActualBounds);
						promptDlg.Text = SSMHDStrings.STR("Replace...");
						promptDlg.Icon = this.Icon;
						if (promptDlg.ShowDialog() == DialogResult.Yes) {
							replace = true;
							index = i;
							break;
						} else {
							return;
						}
					}
				}
				// Either create a new one or replace the old one
				Hashtable entries = null;
				// When replacing, the existing Hashtable is cleared in place so its index stays
				// the same; otherwise a new book is appended to all three lists.
				if (replace) {
					entries = (Hashtable)_addressBookInfo[index];
					entries.Clear();
				} else {
					entries = new Hashtable();
					_addressBookInfo.Add(entries);
					_addressBookNames.Add(importName);
					index = _bookCombo.Items.Add(importName);
				}

				// Add the address book contents
				StreamReader sr;
				try {
					sr = new StreamReader(osd.FileName);
				} catch {
					MessageDlg mdlg = new MessageDlg(SSMHDStrings.STR("Cannot open address book!"), 4, true, this.ActualBounds);
					mdlg.Text = SSMHDStrings.STR("Cannot open...");
					mdlg.Icon = this.Icon;
					mdlg.ShowDialog();
					return;
				}
				// Each line is parsed the same way as registry entries, and duplicate Id_Tags are
				// separated by bumping _idx.
				while(true) {
					string entry = sr.ReadLine();
					if (entry == null) break;
					AddressBookItem abi = new AddressBookItem(entry);
					while (entries.ContainsKey(abi.Id_Tag)) {
						abi._idx++;
					}
					entries.Add(abi.Id_Tag, abi);
				}
				sr.Close();

				// Last few things
				if (_bookCombo.SelectedIndex == index) {
					// If the imported book is already selected, assigning SelectedIndex would
					// raise no change event, so the handler is called directly to rebuild the
					// view.
					BookComboSelectedIndexChanged(_bookCombo, EventArgs.Empty);
				} else {
					_bookCombo.SelectedIndex = index;
				}
			}
		}

		/// <summary>
		/// Writes the selected book's entries, one toString() line each, to a chosen file,
		/// overwriting it. Line order follows Hashtable enumeration and is not defined.
		/// </summary>
		private void ExportBook() {
			BaseRegistry vkey = new BaseRegistry(BaseGlobals.FullFramework);

			// Index 0 is the new-book slot, so an export needs index 1 or more.
			if (_bookCombo.SelectedIndex < 1) {
				MessageDlg mdlg = new MessageDlg(SSMHDStrings.STR("Select an address book"), 1, true, this.ActualBounds);
				mdlg.Text = SSMHDStrings.STR("Select...");
				mdlg.Icon = this.Icon;
				mdlg.ShowDialog();
				return;
			}

			Form parent = this;
			OpenSaveDialog osd = new OpenSaveDialog(ref parent, this.ActualLocation, true, true, false, SSMHDStrings.STR("Address Book Files")+" (*.abf)|*.abf");
			osd.FileName = (string)_bookCombo.Items[_bookCombo.SelectedIndex]+".abf";
			osd.Text = SSMHDStrings.STR("Export Address Book");
			string ldir = vkey.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "LastExportLocation");
			osd.FileName = ldir;
			if (osd.ShowDialog() == DialogResult.OK) {
				StreamWriter myStream;
				try {
					myStream = new StreamWriter(osd.FileName, false);
				} catch {
					MessageDlg mdlg = new MessageDlg(SSMHDStrings.STR("Cannot open address book!"), 4, true, this.ActualBounds);
					mdlg.Text = SSMHDStrings.STR("Cannot open...");
					mdlg.Icon = this.Icon;
					mdlg.ShowDialog();
					return;
				}
				IDictionaryEnumerator ide = ((Hashtable)_addressBookInfo[_bookCombo.SelectedIndex]).GetEnumerator();
				while(ide.MoveNext()) {
					DictionaryEntry de = (DictionaryEntry)ide.Current;
					AddressBookItem prod = (AddressBookItem)de.Value;
					myStream.WriteLine(prod.toString());
				}
				myStream.Close();
				// Only the folder, with a trailing separator, is stored, so it can be used as the
				// starting path of the next export dialog.
				ldir = osd.FileName.Substring(0, osd.FileName.LastIndexOf(Path.DirectorySeparatorChar));
				ldir += Path.DirectorySeparatorChar;
				vkey.SetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "LastExportLocation", ldir);
			}
		}

		/// <summary>
		/// The Select button is enabled only when a row is selected and the form is not in the
		/// connected state.
		/// </summary>
		private void AddressViewDownClick(object sender, int column, int row, ArrayList details, MouseButtons button) {
			if ((_addressView.RowSelected > -1) && !_connected) {
				_selectBtn.Enabled = true;
				_selectBtn.Refresh();
			} else {
				_selectBtn.Enabled = false;
				_selectBtn.Refresh();
			}
			RefreshButtons();
		}

		/// <summary>
		/// Saves the active index, the filter and each real book under its own subkey, then deletes
		/// stale values left over from larger earlier saves.
		/// </summary>
		private void StoreAddressBooks() {
			BaseRegistry vkey = new BaseRegistry(BaseGlobals.FullFramework);
			vkey.SetInt(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "ActiveBook", _bookCombo.SelectedIndex);
			vkey.SetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "TypeFilter", _typeFilter);
			int cacheMaintain = 0;
			// Starts at 1 to skip the new-book slot, so the value named "BookN" matches combo
			// index N.
			for(int i = 1; i < _bookCombo.Items.Count; i++) {
				vkey.SetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "Book"+i, (string)_bookCombo.Items[i]);
				IDictionaryEnumerator ide = ((Hashtable)_addressBookInfo[i]).GetEnumerator();
				int j = 0;
				while(ide.MoveNext()) {
					DictionaryEntry de = (DictionaryEntry)ide.Current;
					string serial = ((AddressBookItem)de.Value).toString();
					vkey.SetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks\"+(string)_bookCombo.Items[i], "entry"+j, serial);
					j++;
				}
				// Keeps deleting entryN values past the last one written, as long as DeleteValue
				// returns 0. For example, a book saved before with 5 entries and now with 3 writes
				// entry0..2, then deletes entry3 and entry4.
				while (vkey.DeleteValue(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks\"+(string)_bookCombo.Items[i], "entry"+j) == 0) {
					j++;
				}
				// Ends as the last book number written, or 0 if there are no real books.
				cacheMaintain = i;
			}
			// Deletes BookN values from cacheMaintain + 1 upward, so book names from an earlier
			// save with more books are cleared. For example, two books now and four before remove
			// Book3 and Book4.
			do {
				cacheMaintain++;
			} while (vkey.DeleteValue(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "Book"+cacheMaintain) == 0);
		}

		/// <summary>
		/// Rebuilds the three parallel lists from the registry. Slot 0 is added first, then Book1,
		/// Book2 and so on until the first empty name.
		/// </summary>
		private void RetrieveAddressBooks() {
			BaseRegistry vkey = new BaseRegistry(BaseGlobals.FullFramework);

			_addressBookNames = new ArrayList();
			_addressBookNames.Add(SSMHDStrings.STR("New"));

			// Items are appended to the combo, so this relies on it starting out empty, as it does
			// on the form's single timer tick.
			_bookCombo.Items.Add(SSMHDStrings.STR("<< New Book >>"));
			_addressBookInfo = new ArrayList();
			// Placeholder that keeps _addressBookInfo aligned with the combo. It is an ArrayList,
			// so code that casts the current book to Hashtable must not run at index 0.
			_addressBookInfo.Add(new ArrayList());

			// A missing value, or any value other than the localized "Serial" or "Internet",
			// becomes "All".
			_typeFilter = vkey.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "TypeFilter");
			if (_typeFilter == null) {
				_typeFilter = SSMHDStrings.STR("All");
			}
			if ((_typeFilter != SSMHDStrings.STR("Serial")) && (_typeFilter != SSMHDStrings.STR("Internet"))) {
				_typeFilter = SSMHDStrings.STR("All");
			}
			int i = 0;
			// For each name, RetrieveAddressBookInfo appends its Hashtable right after the name is
			// added, which keeps the lists in step.
			while(true) {
				i++;
				string name = vkey.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "Book"+i);
				if (name.Equals("")) break;
				_bookCombo.Items.Add(name);
				_addressBookNames.Add(name);
				RetrieveAddressBookInfo(name);
			}
			// Only an index above 0 is restored. Assigning it raises SelectedIndexChanged, which
			// fills the view.
			int temp = vkey.GetInt(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks", "ActiveBook");
			if (temp > 0) {
				_bookCombo.SelectedIndex = temp;
				_prevSelection = temp;
			}
			// With no saved books, a "Default Book" is created and selected so the form always
			// opens with a usable book.
			if (_bookCombo.Items.Count == 1) {
				CreateDefaultBook();
			}
			_addressView.Refresh();
			RefreshButtons();
		}

		/// <summary>
		/// Loads entries entry0, entry1 and so on of one book until the first empty value, and
		/// appends the resulting Hashtable to _addressBookInfo.
		/// </summary>
		private void RetrieveAddressBookInfo(string bookName) {
			BaseRegistry vkey = new BaseRegistry(BaseGlobals.FullFramework);
			Hashtable addressList = new Hashtable();
			_addressBookInfo.Add(addressList);
			int i = 0;
			while(true) {
				string entry = vkey.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE\AddressBooks\"+bookName, "entry"+i);
				if (entry.Equals("")) break;
				AddressBookItem abi = new AddressBookItem(entry);
				// Duplicate Id_Tags get _idx bumped until unique, because Hashtable.Add rejects a
				// repeated key.
				while (addressList.ContainsKey(abi.Id_Tag)) {
					abi._idx++;
				}
				addressList.Add(abi.Id_Tag, abi);
				i++;
			}
		}

		/// <summary>
		/// Index 0 starts new-book creation through a popup; a real book index clears and refills
		/// the view. In both cases the row selection is reset.
		/// </summary>
		private void BookComboSelectedIndexChanged(object sender, EventArgs e) {
			if (_bookCombo.SelectedIndex == 0) {
				CloseAddressDlg();
				_addressDlg = new AddressDlg(AddressDlg.Style.new_book);
				_addressDlg.Location = BaseGlobals.MultiAdjust(30, 25, true, true, true);
				_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgNewBookClicked);
				_addressDlg.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(AddressDlgDlgBoxEventNotice);
				CreatePopup(_addressDlg, SSMHDStrings.STR("Serial Connection"), true);
			} else if (_bookCombo.SelectedIndex > 0) {
				// The view is cleared first because UpdateAddressView only appends rows.
				_addressView.ClearAll();
				UpdateAddressView();
			}
			RefreshButtons();
			_addressView.RowSelected = -1;
			_addressView.Refresh();
		}

		/// <summary>
		/// Appends one row per entry of the current book. It expects SelectedIndex to point at a
		/// real book, since slot 0 is not a Hashtable.
		/// </summary>
		private void UpdateAddressView() {
			IDictionaryEnumerator ide = ((Hashtable)_addressBookInfo[_bookCombo.SelectedIndex]).GetEnumerator();
			while(ide.MoveNext()) {
				DictionaryEntry de = (DictionaryEntry)ide.Current;
				AddressBookItem prod = (AddressBookItem)de.Value;
				if (_typeFilter == "") {
					_typeFilter = SSMHDStrings.STR("All");
				}
				ListViewItem lvi = prod.GetListItem(_typeFilter);
				AddItemToList(lvi);
			}
		}

		/// <summary>
		/// Builds a row sized to the column count and fills each cell by matching the column title
		/// to a sub-item. A null item adds nothing.
		/// </summary>
		private void AddItemToList(ListViewItem lvi_item) {
			if (lvi_item != null) {
				// Cells whose column title matches none of the five known titles are left null.
				string[] ssItem = new string[_addressView.Columns.Length];
				for(int j = 0; j < ssItem.Length; j++) {
					int s = j;
					if (_addressView.Columns[s]._title == SSMHDStrings.STR("ID")) {
						ssItem[s] = lvi_item.SubItems[0].Text;
					} else if (_addressView.Columns[s]._title == SSMHDStrings.STR("Description")) {
						ssItem[s] = lvi_item.SubItems[1].Text;
					} else if (_addressView.Columns[s]._title == SSMHDStrings.STR("Connection")) {
						ssItem[s] = lvi_item.SubItems[3].Text;
					} else if (_addressView.Columns[s]._title == SSMHDStrings.STR("Serial #")) {
						ssItem[s] = lvi_item.SubItems[2].Text;
					} else if (_addressView.Columns[s]._title == "") {
						ssItem[s] = lvi_item.SubItems[4].Text;
					}
				}
				_addressView.AddRow(ssItem);
			}
		}

		/// <summary>
		/// Runs before the user picks from the list, so _prevSelection holds the choice that a
		/// cancelled new book reverts to.
		/// </summary>
		private void BookCombo_MouseDown(object sender, MouseEventArgs e) {
			_prevSelection = _bookCombo.SelectedIndex;
		}

		/// <summary>
		/// Always offers Add; Edit and Remove are added only when the right-click was on an item.
		/// </summary>
		private void ContextMenuPopup(object sender, EventArgs e) {
			_contextMenu.MenuItems.Clear();
			_cmenuAdd = new MenuItem();
			_cmenuAdd.Text = "&"+SSMHDStrings.STR("Add");
			_cmenuAdd.Enabled = true;
			_cmenuAdd.Click += new EventHandler(ContextMenuAddClick);
			_contextMenu.MenuItems.Add(_cmenuAdd);
			if (_onItem) {
				_cmenuEdit = new MenuItem();
				_cmenuEdit.Text = "&"+SSMHDStrings.STR("Edit");
				_cmenuEdit.Enabled = true;
				_cmenuEdit.Click += new EventHandler(ContextMenuEditClick);
				_contextMenu.MenuItems.Add(_cmenuEdit);
				_cmenuRemove = new MenuItem();
				_cmenuRemove.Text = "&"+SSMHDStrings.STR("Remove");
				_cmenuRemove.Enabled = true;
				_cmenuRemove.Click += new EventHandler(ContextMenuRemoveClick);
				_contextMenu.MenuItems.Add(_cmenuRemove);
			}
		}
		
		private void ContextMenuEditClick(object sender, EventArgs e) {
			EditBtnClick();
		}

		private void ContextMenuAddClick(object sender, EventArgs e) {
			NewBtnClick();
		}

		private void ContextMenuRemoveClick(object sender, EventArgs e) {
			RemoveBtnClick();
		}
		
		/// <summary>
		/// Attaches the form's context menu and rebuilds its items for whether the click landed on
		/// a row.
		/// </summary>
		private void AddressViewItemRightClick(ListViewItem item, System.Drawing.Point loc, bool onItem) {
			this.ContextMenu = _contextMenu;
			_onItem = onItem;
			ContextMenuPopup(_addressView, null);
		}

		/// <summary>
		/// Invalidates the top strip, which holds the four book icons, and the bottom strip near
		/// the sensor icons, so their enabled state is redrawn.
		/// </summary>
		private void RefreshButtons() {
			this.Invalidate(BaseGlobals.MultiAdjust(150, 10, 80, 20, true, true, true));
			this.Invalidate(BaseGlobals.MultiAdjust(8, 206, 60, 20, true, true, true));
		}

		/// <summary>
		/// Appends "Default Book" to all three lists and selects it, which raises
		/// SelectedIndexChanged and shows the empty book.
		/// </summary>
		public void CreateDefaultBook() {
			// Create a default address book
			int index = _bookCombo.Items.Add(SSMHDStrings.STR("Default Book"));
			_addressBookNames.Add(SSMHDStrings.STR("Default Book"));
			_addressBookInfo.Add(new Hashtable());
			_bookCombo.SelectedIndex = index;
		}

		/// <summary>
		/// Closes the current popup, if any, before another dialog reuses the shared _addressDlg
		/// field.
		/// </summary>
		private void CloseAddressDlg() {
			if (_addressDlg != null) {
				_addressDlg.Close();
			}
		}

		/// <summary>
		/// Closing the new-book dialog with its X button returns the combo to the previous
		/// selection, just as Cancel does.
		/// </summary>
		private void AddressDlgDlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result) {
			if ((result == BaseDlgBox.DlgBoxResult.closeX) && (((AddressDlg)sender).DlgStyle == AddressDlg.Style.new_book)) {
				_bookCombo.SelectedIndex = _prevSelection;
			}
		}
		#endregion
	}
}
