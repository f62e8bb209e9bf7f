using System;
using System.Windows.Forms;

namespace CPMonitor
{
	/// <summary>
	/// The page of one capture graph: its CCI, rating and OPL values, with the license at the
	/// bottom.
	/// </summary>
	public class CaptureTabControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label[] _values;
		private CPMonitor.LicensePanel License_Panel;
		private TabPage _containerTab = null;
		private int _graphIndex = 0;
		private uint _graphId = 0;
		private RatingsConverter _ratingsConverter = new RatingsConverter();

		public CaptureTabControl()
		{
			InitializeComponent();
		}

		#region Designer generated code
		private void InitializeComponent()
		{
			this.License_Panel = new CPMonitor.LicensePanel();
			this.SuspendLayout();
			this._values = LicensePanel.AddRows(this, 4, 236, "Graph id:", "CCI:", "dw3:", "dw4:", "Rating:", "OPL:");
			// 
			// License_Panel
			// 
			this.License_Panel.Location = new System.Drawing.Point(2, 305);
			this.License_Panel.Name = "License_Panel";
			// 
			// CaptureTabControl
			// 
			this.Controls.Add(this.License_Panel);
			this.Name = "CaptureTabControl";
			this.Size = new System.Drawing.Size(236, 555);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The tab page holding this control.
		/// </summary>
		public TabPage ContainerTab
		{
			get { return _containerTab; }
			set { _containerTab = value; }
		}

		/// <summary>
		/// The number in the name of the page, "Graph N".
		/// </summary>
		public int GraphIndex
		{
			get { return _graphIndex; }
			set
			{
				_graphIndex = value;
				if (_containerTab != null)
					_containerTab.Text = "Graph " + value;
			}
		}

		public uint GraphId
		{
			get { return _graphId; }
			set
			{
				_graphId = value;
				_values[0].Text = value.ToString();
			}
		}

		public bool ShowLicense
		{
			get { return License_Panel.Shown; }
			set { License_Panel.Shown = value; }
		}

		public void CPDataEvent(uint cci, uint dw3, uint dw4)
		{
			_values[1].Text = "0x" + cci.ToString("X8");
			_values[2].Text = "0x" + dw3.ToString("X");
			_values[3].Text = "0x" + dw4.ToString("X");
			License_Panel.Extrapolate(cci);
		}

		public void RatingsEvent(uint rating)
		{
			_values[4].Text = _ratingsConverter.ProcessRatings(rating);
		}

		public void OPLEvent(uint dw1, uint dw2, uint dw3, uint dw4, uint dw5, uint dw6)
		{
			_values[5].Text = String.Format("{0} {1} {2} {3} {4} {5}", dw1, dw2, dw3, dw4, dw5, dw6);
		}

		/// <summary>
		/// Takes this control's page out of the tab control.
		/// </summary>
		public void CloseTab()
		{
			if (_containerTab != null && _containerTab.Parent != null)
				_containerTab.Parent.Controls.Remove(_containerTab);
		}
	}
}
