/*
 * A Windows Forms window that shows a 32-bit content-protection value as separate flags and as bit
 * strings. DwordEvent receives each value and ignores it when it repeats the last one shown; new
 * values go to ProcessEvent. ProcessEvent splits the value into bytes with
 * RatingsConverter.DecodeDword, shows each bit of byte 0 in its own label, names the CP method
 * from byte 3 and prints all four bytes through PopulateBytes. Both constructors build the same
 * controls; the capture or render choice only changes the window title.
 */
namespace CPMonitor {

    using System;
    using System.Drawing;
    using System.Collections;
    using System.Windows.Forms;
    // Monitor for Content-Protection Information, both Render-side and Capture-side
    public class CCIMonitor: System.Windows.Forms.Form 
    {
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label Rubustness_Label;
        private System.Windows.Forms.Label CopyDefault_Label;
        private System.Windows.Forms.Label BFRCFlag_Label;
        private System.Windows.Forms.Label CITFlag_Label;
        private System.Windows.Forms.Label APS1_Label;
        private System.Windows.Forms.Label APS2_Label;
        private System.Windows.Forms.Label TypeSpecific1_Label;
        private System.Windows.Forms.Label TypeSpecific2_Label;
        private System.Windows.Forms.Label CPMethod_Label;
        private System.Windows.Forms.Label byte3_label;
        private System.Windows.Forms.Label byte2_label;
        private System.Windows.Forms.Label byte1_label;
        private System.Windows.Forms.Label byte0_label;
		/// <summary>
		/// The last value passed to ProcessEvent. Together with _initialized, it lets DwordEvent
		/// skip a value that is the same as the one already on screen.
		/// </summary>
		private uint _oldValue;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Stays false until the first DwordEvent. This makes sure the first value is processed
        /// even when it equals the default 0 already held in _oldValue.
        /// </summary>
        private bool _initialized = false;
        // default ctor for the designer
        public CCIMonitor()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        // ctor choosing between the capture-side and render-side monitor
        public CCIMonitor(bool isCapture) 
        {
            InitializeComponent();
            // This runs after InitializeComponent, so it replaces the "Capture-side" title set
            // there; passing true keeps that title.
            if (!isCapture)
                this.Text = "Render-side CCI Monitor";
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
		#region Designer Generated Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			
            this.label58 = new System.Windows.Forms.Label();
            this.label57 = new System.Windows.Forms.Label();
            this.label56 = new System.Windows.Forms.Label();
            this.label55 = new System.Windows.Forms.Label();
            this.label54 = new System.Windows.Forms.Label();
            this.label53 = new System.Windows.Forms.Label();
            this.label52 = new System.Windows.Forms.Label();
            this.label51 = new System.Windows.Forms.Label();
            this.label50 = new System.Windows.Forms.Label();
            this.label62 = new System.Windows.Forms.Label();
            this.label61 = new System.Windows.Forms.Label();
            this.label60 = new System.Windows.Forms.Label();
            this.label63 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.Rubustness_Label = new System.Windows.Forms.Label();
            this.CopyDefault_Label = new System.Windows.Forms.Label();
            this.BFRCFlag_Label = new System.Windows.Forms.Label();
            this.CITFlag_Label = new System.Windows.Forms.Label();
            this.APS1_Label = new System.Windows.Forms.Label();
            this.APS2_Label = new System.Windows.Forms.Label();
            this.TypeSpecific1_Label = new System.Windows.Forms.Label();
            this.TypeSpecific2_Label = new System.Windows.Forms.Label();
            this.CPMethod_Label = new System.Windows.Forms.Label();
            this.byte3_label = new System.Windows.Forms.Label();
            this.byte2_label = new System.Windows.Forms.Label();
            this.byte1_label = new System.Windows.Forms.Label();
            this.byte0_label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label58
            // 
            this.label58.Location = new System.Drawing.Point(8, 152);
            this.label58.Name = "label58";
            this.label58.Size = new System.Drawing.Size(112, 16);
            this.label58.TabIndex = 51;
            this.label58.Text = "0: Type-Specific 0";
            // 
            // label57
            // 
            this.label57.Location = new System.Drawing.Point(8, 136);
            this.label57.Name = "label57";
            this.label57.Size = new System.Drawing.Size(112, 16);
            this.label57.TabIndex = 50;
            this.label57.Text = "1: Type-Specific 1";
            // 
            // label56
            // 
            this.label56.Location = new System.Drawing.Point(8, 120);
            this.label56.Name = "label56";
            this.label56.Size = new System.Drawing.Size(112, 16);
            this.label56.TabIndex = 49;
            this.label56.Text = "2: APS 0:";
            // 
            // label55
            // 
            this.label55.Location = new System.Drawing.Point(8, 104);
            this.label55.Name = "label55";
            this.label55.Size = new System.Drawing.Size(112, 16);
            this.label55.TabIndex = 48;
            this.label55.Text = "3: APS 1:";
            // 
            // label54
            // 
            this.label54.Location = new System.Drawing.Point(8, 88);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size(112, 16);
            this.label54.TabIndex = 47;
            this.label54.Text = "4: CIT Flag:";
            // 
            // label53
            // 
            this.label53.Location = new System.Drawing.Point(8, 72);
            this.label53.Name = "label53";
            this.label53.Size = new System.Drawing.Size(112, 16);
            this.label53.TabIndex = 46;
            this.label53.Text = "5: BF/RC flag:";
            // 
            // label52
            // 
            this.label52.Location = new System.Drawing.Point(8, 56);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size(112, 16);
            this.label52.TabIndex = 45;
            this.label52.Text = "6: Copy Default:";
            // 
            // label51
            // 
            this.label51.Location = new System.Drawing.Point(8, 40);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size(112, 16);
            this.label51.TabIndex = 44;
            this.label51.Text = "7: Input Robustness:";
            // 
            // label50
            // 
            this.label50.Location = new System.Drawing.Point(8, 8);
            this.label50.Name = "label50";
            this.label50.Size = new System.Drawing.Size(104, 16);
            this.label50.TabIndex = 43;
            this.label50.Text = "24-31: CP Method:";
            // 
            // label62
            // 
            this.label62.Location = new System.Drawing.Point(240, 72);
            this.label62.Name = "label62";
            this.label62.Size = new System.Drawing.Size(40, 16);
            this.label62.TabIndex = 55;
            this.label62.Text = "Byte 2";
            // 
            // label61
            // 
            this.label61.Location = new System.Drawing.Point(240, 88);
            this.label61.Name = "label61";
            this.label61.Size = new System.Drawing.Size(40, 16);
            this.label61.TabIndex = 56;
            this.label61.Text = "Byte 1";
            // 
            // label60
            // 
            this.label60.Location = new System.Drawing.Point(240, 104);
            this.label60.Name = "label60";
            this.label60.Size = new System.Drawing.Size(40, 16);
            this.label60.TabIndex = 57;
            this.label60.Text = "Byte 0";
            // 
            // label63
            // 
            this.label63.Location = new System.Drawing.Point(240, 56);
            this.label63.Name = "label63";
            this.label63.Size = new System.Drawing.Size(40, 16);
            this.label63.TabIndex = 54;
            this.label63.Text = "Byte 3";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(192, 136);
            this.button1.Name = "button1";
            this.button1.TabIndex = 58;
            this.button1.Text = "Close";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Rubustness_Label
            // 
            this.Rubustness_Label.Location = new System.Drawing.Point(120, 40);
            this.Rubustness_Label.Name = "Rubustness_Label";
            this.Rubustness_Label.Size = new System.Drawing.Size(24, 16);
            this.Rubustness_Label.TabIndex = 59;
            this.Rubustness_Label.Text = "0";
            // 
            // CopyDefault_Label
            // 
            this.CopyDefault_Label.Location = new System.Drawing.Point(120, 56);
            this.CopyDefault_Label.Name = "CopyDefault_Label";
            this.CopyDefault_Label.Size = new System.Drawing.Size(24, 16);
            this.CopyDefault_Label.TabIndex = 60;
            this.CopyDefault_Label.Text = "0";
            // 
            // BFRCFlag_Label
            // 
            this.BFRCFlag_Label.Location = new System.Drawing.Point(120, 72);
            this.BFRCFlag_Label.Name = "BFRCFlag_Label";
            this.BFRCFlag_Label.Size = new System.Drawing.Size(24, 16);
            this.BFRCFlag_Label.TabIndex = 61;
            this.BFRCFlag_Label.Text = "0";
            // 
            // CITFlag_Label
            // 
            this.CITFlag_Label.Location = new System.Drawing.Point(120, 88);
            this.CITFlag_Label.Name = "CITFlag_Label";
            this.CITFlag_Label.Size = new System.Drawing.Size(24, 16);
            this.CITFlag_Label.TabIndex = 62;
            this.CITFlag_Label.Text = "0";
            // 
            // APS1_Label
            // 
            this.APS1_Label.Location = new System.Drawing.Point(120, 104);
            this.APS1_Label.Name = "APS1_Label";
            this.APS1_Label.Size = new System.Drawing.Size(24, 16);
            this.APS1_Label.TabIndex = 63;
            this.APS1_Label.Text = "0";
            // 
            // APS2_Label
            // 
            this.APS2_Label.Location = new System.Drawing.Point(120, 120);
            this.APS2_Label.Name = "APS2_Label";
            this.APS2_Label.Size = new System.Drawing.Size(24, 16);
            this.APS2_Label.TabIndex = 64;
            this.APS2_Label.Text = "0";
            // 
            // TypeSpecific1_Label
            // 
            this.TypeSpecific1_Label.Location = new System.Drawing.Point(120, 136);
            this.TypeSpecific1_Label.Name = "TypeSpecific1_Label";
            this.TypeSpecific1_Label.Size = new System.Drawing.Size(24, 16);
            this.TypeSpecific1_Label.TabIndex = 65;
            this.TypeSpecific1_Label.Text = "0";
            // 
            // TypeSpecific2_Label
            // 
            this.TypeSpecific2_Label.Location = new System.Drawing.Point(120, 152);
            this.TypeSpecific2_Label.Name = "TypeSpecific2_Label";
            this.TypeSpecific2_Label.Size = new System.Drawing.Size(24, 16);
            this.TypeSpecific2_Label.TabIndex = 66;
            this.TypeSpecific2_Label.Text = "0";
            // 
            // CPMethod_Label
            // 
            this.CPMethod_Label.Location = new System.Drawing.Point(112, 8);
            this.CPMethod_Label.Name = "CPMethod_Label";
            this.CPMethod_Label.Size = new System.Drawing.Size(136, 16);
            this.CPMethod_Label.TabIndex = 67;
            this.CPMethod_Label.Text = "Uninitialized";
            // 
            // byte3_label
            // 
            this.byte3_label.Location = new System.Drawing.Point(176, 56);
            this.byte3_label.Name = "byte3_label";
            this.byte3_label.Size = new System.Drawing.Size(56, 16);
            this.byte3_label.TabIndex = 68;
            this.byte3_label.Text = "Uninit";
            // 
            // byte2_label
            // 
            this.byte2_label.Location = new System.Drawing.Point(176, 72);
            this.byte2_label.Name = "byte2_label";
            this.byte2_label.Size = new System.Drawing.Size(56, 16);
            this.byte2_label.TabIndex = 69;
            this.byte2_label.Text = "Uninit";
            // 
            // byte1_label
            // 
            this.byte1_label.Location = new System.Drawing.Point(176, 88);
            this.byte1_label.Name = "byte1_label";
            this.byte1_label.Size = new System.Drawing.Size(56, 16);
            this.byte1_label.TabIndex = 70;
            this.byte1_label.Text = "Uninit";
            // 
            // byte0_label
            // 
            this.byte0_label.Location = new System.Drawing.Point(176, 104);
            this.byte0_label.Name = "byte0_label";
            this.byte0_label.Size = new System.Drawing.Size(56, 16);
            this.byte0_label.TabIndex = 71;
            this.byte0_label.Text = "Uninit";
            // 
            // CCIMonitor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(288, 173);
            this.Controls.Add(this.byte0_label);
            this.Controls.Add(this.byte1_label);
            this.Controls.Add(this.byte2_label);
            this.Controls.Add(this.byte3_label);
            this.Controls.Add(this.CPMethod_Label);
            this.Controls.Add(this.TypeSpecific2_Label);
            this.Controls.Add(this.TypeSpecific1_Label);
            this.Controls.Add(this.APS2_Label);
            this.Controls.Add(this.APS1_Label);
            this.Controls.Add(this.CITFlag_Label);
            this.Controls.Add(this.BFRCFlag_Label);
            this.Controls.Add(this.CopyDefault_Label);
            this.Controls.Add(this.Rubustness_Label);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label58);
            this.Controls.Add(this.label57);
            this.Controls.Add(this.label56);
            this.Controls.Add(this.label55);
            this.Controls.Add(this.label54);
            this.Controls.Add(this.label53);
            this.Controls.Add(this.label52);
            this.Controls.Add(this.label51);
            this.Controls.Add(this.label50);
            this.Controls.Add(this.label62);
            this.Controls.Add(this.label61);
            this.Controls.Add(this.label60);
            this.Controls.Add(this.label63);
            this.Name = "CCIMonitor";
            this.Text = "Capture-side CCI Monitor";
            this.ResumeLayout(false);
        }
		#endregion
        private void button1_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        public void DwordEvent(uint val)
        {
			// first entry is DWord(0), needs to be processed since it's always written out
			if (_oldValue == val && _initialized)
				return;
			// Both fields are updated before ProcessEvent runs, so a repeat of this value is
			// skipped even if ProcessEvent throws partway through.
			_initialized = true;
			_oldValue = val;
			ProcessEvent(val);
        }
        private void ProcessEvent(uint val)
        {
            // DeviceData range is 24-31. 
            //		0		Type-Specific Parameter 0
            //		1		Type-Specific Parameter 1
            //		2		APS 0
            //		3		APS 1
            //		4		CIT Flag( Content Information Type)
            //		5		BF/RC( BurstFlag / RCI) flag
            //		6		Copy Default
            //		7		Input Robustness
            // WMDM 9-binary
            // Byte 0: Type-Specific Parameter 0 
            // Byte 1: Type-Specific Parameter 1 
            // Byte 2: APS 0  and APS 1
            // Byte 3: Bit 0-1, CP Method 
            byte [] myArray = RatingsConverter.DecodeDword(val);

            // Each bit of byte 0 goes to one label as "1" or "0", from mask 0x80 down to 0x01. For
            // example, a byte 0 of 0xA5 shows Robustness 1, Copy Default 0, BF/RC 1, CIT 0, APS1
            // 0, APS2 1, TypeSpecific1 0, TypeSpecific2 1.
            this.Rubustness_Label.Text = ((myArray[0] & 0x80) != 0 ? "1" : "0");
            this.CopyDefault_Label.Text = ((myArray[0] & 0x40) != 0 ? "1" : "0");
            this.BFRCFlag_Label.Text = ((myArray[0] & 0x20) != 0 ? "1" : "0");
            this.CITFlag_Label.Text = ((myArray[0] & 0x10) != 0 ? "1" : "0");
            this.APS1_Label.Text = ((myArray[0] & 0x8) != 0 ? "1" : "0" );
            this.APS2_Label.Text = ((myArray[0] & 0x4) != 0 ? "1" : "0" );
            this.TypeSpecific1_Label.Text = ((myArray[0] & 0x2) != 0 ? "1" : "0");
            this.TypeSpecific2_Label.Text = ((myArray[0] & 0x1) != 0 ? "1" : "0");

            // The whole of myArray[3] is compared, so a value only gets a name when the entire
            // byte is 0 to 5; any other value shows its number alone.
            if (myArray[3] == 0x0)
                this.CPMethod_Label.Text = myArray[3].ToString() + " (None)";
            else if (myArray[3] == 0x1)
                this.CPMethod_Label.Text = myArray[3].ToString() + " (Hardware Macrovision)";
            else if (myArray[3] == 0x2)
                this.CPMethod_Label.Text = myArray[3].ToString() + " (CGMS-A)";
            else if (myArray[3] == 0x3)
                this.CPMethod_Label.Text = myArray[3].ToString() + " (WSS)";
            else if (myArray[3] == 0x4)
                this.CPMethod_Label.Text = myArray[3].ToString() + " (Digital Cable)";
            else if (myArray[3] == 0x5)
                this.CPMethod_Label.Text = myArray[3].ToString() + " (ATSC)";
            else
                this.CPMethod_Label.Text = myArray[3].ToString();

            // Each byte is also shown as an eight-character bit string, so flags without a label
            // of their own can still be seen.
            PopulateBytes(myArray[0], byte0_label);
            PopulateBytes(myArray[1], byte1_label);
            PopulateBytes(myArray[2], byte2_label);
            PopulateBytes(myArray[3], byte3_label);

            return;
        }
        private void PopulateBytes(byte b, System.Windows.Forms.Label lbl)
        {
            // BitArray numbers bits from the least significant one, so the string starts with bit
            // 0. For example, 0x06 is shown as "01100000" rather than the usual "00000110".
            BitArray test = new BitArray(new byte[] {b});
            // The label is cleared first because the loop adds one character per bit to whatever
            // text is already there.
            lbl.Text = "";
            for (int i = 0; i < 8; ++i)
                lbl.Text += test[i] ? "1" : "0";
        }
    }
}
