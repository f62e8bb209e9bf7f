using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPMonitor
{
	/// <summary>
	/// The license part of the CaptureTabControl and the RenderSideMonitor: what
	/// LicenseExtrapolator derives from a CCI.
	/// </summary>
	public class LicensePanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox License_GroupBox;
		private System.Windows.Forms.Label[] _values;
		private bool _shown = true;

		/// <summary>
		/// The height of the license part, which View > Show License takes away.
		/// </summary>
		private const int LicenseHeight = 250;

		public LicensePanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Adds one caption and one value label a row, 22 pixels apart, and returns the value labels.
		/// </summary>
		internal static Label[] AddRows(Control parent, int top, int width, params string[] captions)
		{
			Label[] values = new Label[captions.Length];
			for (int i = 0; i < captions.Length; i++)
			{
				Label caption = new Label();
				caption.Location = new Point(4, top + i * 22);
				caption.Size = new Size(108, 20);
				caption.Text = captions[i];
				values[i] = new Label();
				values[i].Location = new Point(112, top + i * 22);
				values[i].Size = new Size(width - 114, 20);
				parent.Controls.Add(caption);
				parent.Controls.Add(values[i]);
			}
			return values;
		}

		#region Designer generated code
		private void InitializeComponent()
		{
			this.License_GroupBox = new System.Windows.Forms.GroupBox();
			this.SuspendLayout();
			// 
			// License_GroupBox
			// 
			this.License_GroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.License_GroupBox.Name = "License_GroupBox";
			this.License_GroupBox.Text = "License";
			this._values = AddRows(this.License_GroupBox, 18, 232, "License:", "Copy count:", "Allow play:",
				"Allow copy:", "Allow burn:", "Min. CP level:", "Min. app security:", "Cannot persist:", "Output restriction:");
			// The license name is wider than the value column: it takes its row from the end of
			// the short "License:" caption, in front of that caption's label.
			this._values[0].Bounds = new Rectangle(56, 18, 172, 20);
			this._values[0].BringToFront();
			// 
			// LicensePanel
			// 
			this.Controls.Add(this.License_GroupBox);
			this.Name = "LicensePanel";
			this.Size = new System.Drawing.Size(232, 250);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows or hides the license part; the control holding it grows or shrinks by its height.
		/// </summary>
		public bool Shown
		{
			get { return _shown; }
			set
			{
				if (_shown == value)
					return;
				_shown = value;
				this.Visible = value;
				this.Parent.Height += value ? LicenseHeight : -LicenseHeight;
			}
		}

		/// <summary>
		/// Shows the license derived from the CCI; every value is "Unknown" when no license fits.
		/// </summary>
		public void Extrapolate(uint cci)
		{
			LicenseExtrapolator license = new LicenseExtrapolator();
			license.Extrapolate(cci);
			object[] values = { license.LicenseName, license.CopyCount, license.AllowPlay, license.AllowCopy, license.AllowBurnToCd,
				license.MinimumCPLevel, license.MinimumAppSecurity, license.CannotPersist, license.OutputRestriction };
			for (int i = 0; i < values.Length; i++)
				_values[i].Text = license.CDV == -1 ? "Unknown" : Convert.ToString(values[i]);
		}
	}
}
