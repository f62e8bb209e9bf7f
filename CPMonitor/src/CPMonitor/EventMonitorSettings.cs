using System;
using System.Windows.Forms;

namespace CPMonitor
{
	/// <summary>
	/// Chooses which event types the EventMonitor shows.
	/// </summary>
	public class EventMonitorSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox[] _checkBoxes;
		private System.Windows.Forms.Button OK_Button;
		private System.Windows.Forms.Button Cancel_Button;

		public EventMonitorSettings()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			string[] captions = { "CCI data (0)", "Render-side CCI data (7)", "Ratings events (1)", "OPL events (2)",
				"COPP events (3)", "Block status (4)", "CIT events (5)", "Resolution events (6)", "Legacy XDS imposter (100)" };
			this._checkBoxes = new System.Windows.Forms.CheckBox[captions.Length];
			this.OK_Button = new System.Windows.Forms.Button();
			this.Cancel_Button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			for (int i = 0; i < captions.Length; i++)
			{
				this._checkBoxes[i] = new System.Windows.Forms.CheckBox();
				this._checkBoxes[i].Location = new System.Drawing.Point(12, 8 + i * 24);
				this._checkBoxes[i].Size = new System.Drawing.Size(220, 22);
				this._checkBoxes[i].Text = captions[i];
				this.Controls.Add(this._checkBoxes[i]);
			}
			// 
			// OK_Button
			// 
			this.OK_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK_Button.Location = new System.Drawing.Point(64, 230);
			this.OK_Button.Name = "OK_Button";
			this.OK_Button.Text = "OK";
			// 
			// Cancel_Button
			// 
			this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel_Button.Location = new System.Drawing.Point(148, 230);
			this.Cancel_Button.Name = "Cancel_Button";
			this.Cancel_Button.Text = "Cancel";
			// 
			// EventMonitorSettings
			// 
			this.AcceptButton = this.OK_Button;
			this.CancelButton = this.Cancel_Button;
			this.ClientSize = new System.Drawing.Size(240, 262);
			this.Controls.Add(this.OK_Button);
			this.Controls.Add(this.Cancel_Button);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "EventMonitorSettings";
			this.Text = "Event Monitor Settings";
			this.ResumeLayout(false);
		}
		#endregion

		public bool CCIData { get { return _checkBoxes[0].Checked; } set { _checkBoxes[0].Checked = value; } }

		public bool CCIRenderData { get { return _checkBoxes[1].Checked; } set { _checkBoxes[1].Checked = value; } }

		public bool RatingsEvent { get { return _checkBoxes[2].Checked; } set { _checkBoxes[2].Checked = value; } }

		public bool OPLEvent { get { return _checkBoxes[3].Checked; } set { _checkBoxes[3].Checked = value; } }

		public bool COPPEvent { get { return _checkBoxes[4].Checked; } set { _checkBoxes[4].Checked = value; } }

		public bool BlockStatus { get { return _checkBoxes[5].Checked; } set { _checkBoxes[5].Checked = value; } }

		public bool CITEvent { get { return _checkBoxes[6].Checked; } set { _checkBoxes[6].Checked = value; } }

		public bool ResolutionEvent { get { return _checkBoxes[7].Checked; } set { _checkBoxes[7].Checked = value; } }

		public bool LegacyXDSImposter { get { return _checkBoxes[8].Checked; } set { _checkBoxes[8].Checked = value; } }
	}
}
