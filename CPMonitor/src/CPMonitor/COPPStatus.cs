using System;
using System.Windows.Forms;

namespace CPMonitor
{
	/// <summary>
	/// The "COPP Status" page: the COPP connectors with their status, and the last COPP events.
	/// </summary>
	public class COPPStatus : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ListBox Connectors_ListBox;
		private System.Windows.Forms.Label[] _values;

		public COPPStatus()
		{
			InitializeComponent();
		}

		#region Designer generated code
		private void InitializeComponent()
		{
			this.Connectors_ListBox = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// Connectors_ListBox
			// 
			this.Connectors_ListBox.Location = new System.Drawing.Point(4, 4);
			this.Connectors_ListBox.Name = "Connectors_ListBox";
			this.Connectors_ListBox.Size = new System.Drawing.Size(228, 95);
			this._values = LicensePanel.AddRows(this, 108, 236, "COPP status:", "Protection levels:", "COPP failure:");
			// 
			// COPPStatus
			// 
			this.Controls.Add(this.Connectors_ListBox);
			this.Name = "COPPStatus";
			this.Size = new System.Drawing.Size(236, 180);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Lists a COPP connector by its type's name, with its status.
		/// </summary>
		public void SetCOPPStatus(uint type, uint status)
		{
			Connectors_ListBox.Items.Add(String.Format("{0}: 0x{1:X}", (COPP_ConnectorTypeEnum)type, status));
		}

		public void COPPStatusEvent(uint dw1, uint dw2, uint dw3, uint dw4, uint dw5)
		{
			_values[0].Text = String.Format("0x{0:X} 0x{1:X} 0x{2:X} 0x{3:X} 0x{4:X}", dw1, dw2, dw3, dw4, dw5);
		}

		public void COPPProtectionLevels(uint dw1)
		{
			_values[1].Text = "0x" + dw1.ToString("X");
		}

		public void COPPFailureEvent(uint dw1, uint dw2)
		{
			_values[2].Text = String.Format("0x{0:X} 0x{1:X}", dw1, dw2);
		}

		/// <summary>
		/// Takes this control's page out of the tab control.
		/// </summary>
		public void CloseTab()
		{
			if (this.Parent != null && this.Parent.Parent != null)
				this.Parent.Parent.Controls.Remove(this.Parent);
		}
	}
}
