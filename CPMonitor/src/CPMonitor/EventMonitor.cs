/*
 * Shows incoming events as lines of hex text in a read-only rich text box, filtered by one on/off
 * flag per listed event type. Callers push each event through DisplayEvent. DisplayEvent drops
 * disabled types, formats the rest, and either appends them to the box or holds them while the
 * display is paused. The Pause button toggles this holding and adds the held text to the box on
 * resume. The Settings button edits the flags in a modal dialog, and Clear empties only the
 * visible box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace CPMonitor
{
	public class EventMonitor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button Close_Button;
		private System.Windows.Forms.Button Pause_Button;
		private System.Windows.Forms.Button Clear_Button;
		private System.Windows.Forms.RichTextBox textBox1;
		private System.Windows.Forms.Button Settings_Button;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// True while the display is paused. DisplayEvent then writes to _pauseCollection instead
		/// of textBox1, and Pause_Button_Click sets it back to false after adding the held text.
		/// </summary>
		bool _displayPaused = false;

		/// <summary>
		/// Formatted entries held during a pause, in arrival order, each already starting with its
		/// own line break so they can be added in one piece.
		/// </summary>
		StringBuilder _pauseCollection = new StringBuilder();

		/// <summary>
		/// The following flags each gate one event type in DisplayEvent. They change only when the
		/// Settings dialog returns OK.
		/// </summary>
		bool CCIData = false;

		bool CCIRenderData = false;

		bool RatingsEvent = false;

		bool OPLEvent = false;

		bool COPPEvent = false;

		bool BlockStatus = false;

		bool CITEvent = false;

		bool ResolutionEvent = false;

		bool LegacyXDSImposter = false;

		public EventMonitor()
		{
			InitializeComponent();
			textBox1.ScrollToCaret();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Components are released only on an explicit Dispose, while the base class cleanup
			// runs on every call.
			if(disposing)
				if(components != null)
					components.Dispose();

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.Close_Button = new System.Windows.Forms.Button();
			this.Pause_Button = new System.Windows.Forms.Button();
			this.Clear_Button = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.RichTextBox();
			this.Settings_Button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Close_Button
			// 
			this.Close_Button.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.Close_Button.Location = new System.Drawing.Point(472, 243);
			this.Close_Button.Name = "Close_Button";
			this.Close_Button.TabIndex = 1;
			this.Close_Button.Text = "Close";
			this.Close_Button.Click += new System.EventHandler(this.Close_Button_Click);
			// 
			// Pause_Button
			// 
			this.Pause_Button.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.Pause_Button.Location = new System.Drawing.Point(368, 243);
			this.Pause_Button.Name = "Pause_Button";
			this.Pause_Button.TabIndex = 2;
			this.Pause_Button.Text = "Pause";
			this.Pause_Button.Click += new System.EventHandler(this.Pause_Button_Click);
			// 
			// Clear_Button
			// 
			this.Clear_Button.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.Clear_Button.Location = new System.Drawing.Point(152, 243);
			this.Clear_Button.Name = "Clear_Button";
			this.Clear_Button.TabIndex = 3;
			this.Clear_Button.Text = "Clear";
			this.Clear_Button.Click += new System.EventHandler(this.Clear_Button_Click);
			// 
			// textBox1
			// 
			this.textBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(560, 240);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "";
			this.textBox1.WordWrap = false;
			// 
			// Settings_Button
			// 
			this.Settings_Button.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.Settings_Button.Location = new System.Drawing.Point(16, 243);
			this.Settings_Button.Name = "Settings_Button";
			this.Settings_Button.TabIndex = 5;
			this.Settings_Button.Text = "Settings";
			this.Settings_Button.Click += new System.EventHandler(this.Settings_Button_Click);
			// 
			// EventMonitor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(560, 269);
			this.Controls.Add(this.Settings_Button);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.Clear_Button);
			this.Controls.Add(this.Pause_Button);
			this.Controls.Add(this.Close_Button);
			this.Name = "EventMonitor";
			this.Text = "Event Monitor";
			this.ResumeLayout(false);

		}
		#endregion

		private void Close_Button_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Updates textBox1, so this must run on the UI thread.
		/// </summary>
		public void DisplayEvent(byte eventType, uint dw1, uint dw2, uint dw3, uint dw4, uint dw5, uint dw6)
		{
			// Each listed type is dropped unless its Settings flag is on. All flags start false,
			// so nothing listed shows until it is enabled. Types not tested here always pass.
			if ( (EventInfoEnum)eventType == EventInfoEnum.BlockStatusEvent && !BlockStatus )
				return;

			if ( (EventInfoEnum)eventType == EventInfoEnum.CITEvent && !CITEvent )
				return;

			if ( (EventInfoEnum)eventType == EventInfoEnum.COPPStatusEvent && !COPPEvent )
				return;

			if ( (EventInfoEnum)eventType == EventInfoEnum.CPDataEvent && !CCIData )
				return;

			if ( (EventInfoEnum)eventType == EventInfoEnum.CPDataRenderEvent && !CCIRenderData )
				return;
				
			if ( (EventInfoEnum)eventType == EventInfoEnum.OPLEvent && !OPLEvent )
				return;

			if ( (EventInfoEnum)eventType == EventInfoEnum.RatingsEvent && !RatingsEvent ) 
				return;

			if ( (EventInfoEnum)eventType == EventInfoEnum.OldXdsImposterData && !LegacyXDSImposter ) 
				return;

			if ( (EventInfoEnum)eventType == EventInfoEnum.ResolutionEvent && !ResolutionEvent ) 
				return;

			// Type 117 is dropped whatever the settings.
			if ( eventType == 117 )
				return;

			// Values print as unpadded hex, so 255 gives "0xFF". Each entry starts with a line
			// break, so the box begins with an empty line.
			string eventState = String.Format("\r\nReceived event of type {0}: dw1=0x{1}, dw2=0x{2}, dw3=0x{3}, dw4=0x{4}, dw5=0x{5}, dw6=0x{6}",
				eventType, 
				dw1.ToString("X"),
				dw2.ToString("X"),
				dw3.ToString("X"),
				dw4.ToString("X"),
				dw5.ToString("X"), 
				dw6.ToString("X"));

			// While paused, events are still filtered and kept, so none are lost.
			if ( _displayPaused )
				_pauseCollection.Append(eventState);
			else
			{
				textBox1.AppendText(eventState);
				textBox1.Focus();
				textBox1.ScrollToCaret();
				textBox1.Focus();
			}

		}

		private void Clear_Button_Click(object sender, System.EventArgs e)
		{
			// This does not empty _pauseCollection, so events gathered during a pause still appear
			// on resume.
			textBox1.Clear();
		}

		private void Pause_Button_Click(object sender, System.EventArgs e)
		{
			// Each click flips the mode, and the button text always names what the next click will
			// do.
			if ( _displayPaused )
			{
				Pause_Button.Text = "Pause";
				// Held events are appended in one go. The buffer is then replaced so they are not
				// shown twice.
				textBox1.AppendText(_pauseCollection.ToString());
				_pauseCollection = new StringBuilder();
				_displayPaused = false;
			}
			else
			{
				// Pausing leaves the box's current content untouched, and new entries wait in
				// _pauseCollection until the next click.
				_displayPaused = true;
				Pause_Button.Text = "Unpause";
			}
		}

		private void Settings_Button_Click(object sender, System.EventArgs e)
		{
			// A fresh dialog is made on each click and seeded with the current flags, so it opens
			// showing the filters now in force.
			EventMonitorSettings DlgSettings = new EventMonitorSettings();
			DlgSettings.CCIData = CCIData;
			DlgSettings.CCIRenderData = CCIRenderData;
			DlgSettings.RatingsEvent = RatingsEvent;
			DlgSettings.OPLEvent = OPLEvent;
			DlgSettings.COPPEvent = COPPEvent;
			DlgSettings.BlockStatus = BlockStatus;
			DlgSettings.CITEvent = CITEvent;
			DlgSettings.ResolutionEvent = ResolutionEvent;
			DlgSettings.LegacyXDSImposter = LegacyXDSImposter;

			// Flags are copied back only on OK; cancelling keeps the current filters.
			if ( DlgSettings.ShowDialog() == DialogResult.OK )
			{
				CCIData = DlgSettings.CCIData;
				CCIRenderData = DlgSettings.CCIRenderData;
				RatingsEvent = DlgSettings.RatingsEvent;
				OPLEvent = DlgSettings.OPLEvent;
				COPPEvent = DlgSettings.COPPEvent;
				BlockStatus = DlgSettings.BlockStatus;
				CITEvent = DlgSettings.CITEvent;
				ResolutionEvent = DlgSettings.ResolutionEvent;
				LegacyXDSImposter = DlgSettings.LegacyXDSImposter;
			}

			// The dialog is closed and disposed on both the OK and cancel paths, since it is never
			// reused.
			DlgSettings.Close();
			DlgSettings.Dispose();
		}
	}

}
