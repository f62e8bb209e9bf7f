using System;
using System.Windows.Forms;

namespace CPMonitor
{
	/// <summary>
	/// The render-side protection status beside the tab control, with the license at the bottom.
	/// </summary>
	public class RenderSideMonitor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label[] _values;
		private CPMonitor.LicensePanel License_Panel;
		private RatingsConverter _ratingsConverter = new RatingsConverter();

		public RenderSideMonitor()
		{
			InitializeComponent();
		}

		#region Designer generated code
		private void InitializeComponent()
		{
			this.License_Panel = new CPMonitor.LicensePanel();
			this.SuspendLayout();
			this._values = LicensePanel.AddRows(this, 24, 232, "CCI:", "Rating:", "OPL:", "Block status:", "CIT:",
				"COPP connector:", "COPP status:", "Resolution:");
			// 
			// License_Panel
			// 
			this.License_Panel.Location = new System.Drawing.Point(0, 328);
			this.License_Panel.Name = "License_Panel";
			// 
			// RenderSideMonitor
			// 
			this.Controls.Add(this.License_Panel);
			this.Name = "RenderSideMonitor";
			this.Size = new System.Drawing.Size(232, 578);
			this.ResumeLayout(false);
		}
		#endregion

		public bool ShowLicense
		{
			get { return License_Panel.Shown; }
			set { License_Panel.Shown = value; }
		}

		public void CPDataEvent(uint cci)
		{
			_values[0].Text = "0x" + cci.ToString("X8");
			License_Panel.Extrapolate(cci);
		}

		public void RatingsEvent(uint rating)
		{
			_values[1].Text = _ratingsConverter.ProcessRatings(rating);
		}

		public void OPLEvent(uint dw1, uint dw2, uint dw3, uint dw4, uint dw5, uint dw6)
		{
			_values[2].Text = String.Format("{0} {1} {2} {3} {4} {5}", dw1, dw2, dw3, dw4, dw5, dw6);
		}

		public void BlockStatusEvent(uint dw1)
		{
			_values[3].Text = "0x" + dw1.ToString("X");
		}

		public void CITEvent(uint dw1)
		{
			_values[4].Text = "0x" + dw1.ToString("X");
		}

		public void COPPStatusEvent(uint dw1, uint dw2, uint dw3)
		{
			_values[5].Text = ((COPP_ConnectorTypeEnum)dw1).ToString();
			_values[6].Text = String.Format("0x{0:X} 0x{1:X}", dw2, dw3);
		}

		public void ResolutionEvent(uint dw1, uint dw2, uint dw3)
		{
			_values[7].Text = String.Format("{0} x {1} (0x{2:X})", dw1, dw2, dw3);
		}
	}
}
