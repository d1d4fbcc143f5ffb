/*
 * Holds the fonts, text rectangles, combo box positions and widths, and icon points for a
 * connection settings screen, grouped into serial, USB and network settings. Every member is a
 * public instance field with a fixed initial value, and the class has no behavior.
 */
using System;
using System.Drawing;
using WxCommunication;
using System.Windows.Forms;
using LorvoRa;
using HDProtocol;

using Time = LorvoRa.Time;

namespace SSMHDCommunication 
{
	// Type declarations
	class CommUIConfig
	{
		// Configuration variables for specific apps

	
		// UI elements
		public Font MAIN_FONT = new Font("Tahoma",8, FontStyle.Bold);
		public Font FONT2 = new Font("Tahoma",9, FontStyle.Bold);

		// SERIAL Settings
		public Rectangle CONNECT_TEXT_RECT = new Rectangle(6,35,193,16);

		/// <summary>
		/// The serial settings form two columns, at x of about 9 to 11 and at x=108. Their text
		/// rows are at y=118 and y=152, with each input 13 to 16 pixels below its text.
		/// </summary>
		public Rectangle PORT_TEXT_RECT = new Rectangle(9,118,80,16);
		public Rectangle SPEED_TEXT_RECT = new Rectangle(108,118,110,16);
		public Rectangle FLOW_CONTROL_TEXT_RECT = new Rectangle(9,152,82,16);
		public Rectangle TIMEOUT_TEXT_RECT = new Rectangle(108,152,81,16);

		public int PORT_COMBO_WIDTH = 90;
		public int PORT_COMBO_XPOS = 11;
		public int PORT_COMBO_YPOS = 133;

		public int SPEED_COMBO_WIDTH = 90;
		public int SPEED_COMBO_XPOS = 108;
		public int SPEED_COMBO_YPOS = 133;

		public int FLOW_CONTROL_COMBO_WIDTH = 90;
		public int FLOW_CONTROL_COMBO_XPOS = 11;
		public int FLOW_CONTROL_COMBO_YPOS = 168;

		public int TIMEOUT_INPUT_WIDTH = 90;
		public int TIMEOUT_INPUT_XPOS = 108;
		public int TIMEOUT_INPUT_YPOS = 165;
		
		// USB Settings
		public Rectangle INSTALLATION_TYPE_TEXT_RECT = new Rectangle(9,187,203,16);

		//USB and SERIAL Settings
		public int INSTALLATION_TYPE_COMBO_WIDTH = 90;
		/// <summary>
		/// The installation type combo shares the y=203 row with the sensor ID combo at x=108,
		/// keeping the two-column layout.
		/// </summary>
		public int INSTALLATION_TYPE_COMBO_XPOS = 11;
		public int INSTALLATION_TYPE_COMBO_YPOS = 203;

		// Network Settings
		public Rectangle SENSOR_ID_TEXT_RECT = new Rectangle(108,187,180,16);



		public int SENSOR_ID_COMBO_WIDTH = 90;
		public int SENSOR_ID_COMBO_XPOS = 108;
		public int SENSOR_ID_COMBO_YPOS = 203;

		/// <summary>
		/// The serial, network and virtual icons all use the same point, (50,90).
		/// </summary>
		public Point SERIAL_ICON_LOCATION = new Point(50,90);
		public Point NETWORK_ICON_LOCATION = new Point(50,90);


		public Point VIRTUAL_ICON_LOCATION = new Point(50,90);
		
	}
}
