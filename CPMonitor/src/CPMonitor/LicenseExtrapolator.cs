using System;
using System.Diagnostics;
using System.Collections;

namespace CPMonitor
{
	/// <summary>
	/// Handles the Extrapolation of CPSS CCI Values.
	/// Based on CPSS 1.1 S0078 and S0080 for A and B License Bits
	/// </summary>
	/*
	 * TABLE OF C# VARS TO DRAMEBEX VALUES
		_licName 			= License Name
			CP license name from CPSS spec, or reasonable facsimile if not defined in the CPSS Spec.
			Valid Strings:
				"CN", "CO", "CNM", "CF"
				"AGC Secure", "AGC Unsecure"
				"AGC+CS2 Secure", "AGC+CS2 Unsecure"
				"AGC+CS4 Secure", "AGC+CS4 Unsecure"
				"CN Secure", "CN Unsecure"
				"VGA-STDDEF", "VGA-STDDEF; 520k p/f"
			null
			
		
		_cdv				= Cci Duplicate Value
			Specified in CPSS as a uint value
			Defined as (Highest Acceptable Copy No) - (Lowest Acceptable Copy No) + 1
			This value will be converted into the form required by the Dramebex code.
			
			Valid Values: any uint, non-zero
				where, if _outputRestriction is null and _copyCount is 0, 
					(_cdv == 400 && _ucdv == 300)
				
				if _copyCount is >= 1,
					(_cdv == # of copies)
				
				if _copyCount is -1, there is no copying limit, _cdv values cancel each other out.
					_cdv = ucda*ucdv
					
			error:-1
		_ucdv				= UnConditional Duplicate Value
			Specified in CPSS as a uint value
			Defined as (Highest Acceptable Copy No) - (Lowest Acceptable Copy No) + 1
			This value will be converted into the form required by the Dramebex code.
			Valid Values: any uint, non-zero
				where, if _outputRestriction is null and _copyCount is 0, 
					(_cdv == 400 && _ucdv == 300)
				
				if _copyCount is >= 1,
					(_cdv == # of copies)
				
				if _copyCount is -1, there is no copying limit, _cdv values cancel each other out.
					_cdv = ucda*ucdv
					
			error: -1, assumed to be the same as _cdv
		_av					= Always Value
			A "copy-enumerator" used in the D/C/E flowchart.
			Valid Values: any uint, non-zero
			
		_cda				= Conditional Download Authorization Value
			Specified in CPSS as a uint value
			CDA determines number of copies if download made in secure/trusted environment
			Valid Values: 0 if cda string is (00), any uint above that
			
		_ucda				= UnConditional Download Authorization Value
			Specified in CPSS as a uint value
			CDA determines number of copies if download made in unsecure/untrusted environment
			Valid Values: 0 if ucda string is (00), any uint above that
			
		_allowPlay			= Play Object
			Passed back from CPERM_CCI_FLAGS (esp. CE_PLAY_OBJECT_flag)
			Valid Values: true, or false
			
		_allowBurnToCd		= Download to CD
			Passed back from CPERM_CCI_FLAGS (esp. CE_BURN_TO_CD_flag)
			Valid Values: true, or false
			
		_allowCopy			= Allow Copying at all
			Passed back from CPERM_CCI_FLAGS (esp. CE_ALLOW_COPYING_flag)
			Valid Values: true, or false
			
		_copyCount			= Number of Copies Allowed
			-1 if CE_ALLOW_COPYING_flag is false, and no cp license cannot be determined.
					If true from CE_ALLOW_COPYING_flag, there is no restriction to the number of copies.
			0 if CE_ALLOW_COPYING flag is false and _licName = ("CN"AND"VGA-STDDEF");
					For CN, copying is never allowed.
					For VGA-STDDEF, copying is allowed, but the data is degraded to VGA resolution.
			>=1 the number of copies allowed, specified in _cdv, 
					if digital, or _cda, if analog (assuming control in a secure/unsecure environment.)/
			
		_minCPLevel			= The minimum content protection level passed back from CPERM_CCI_FLAGS
			100 if digital
			If analog, defined in the spec, usually:
				400 if licName == 'CO'
				150 if licName == 'CF'
				and copy protection levels for AGC, CS2, and CS4 _not_ specified in the spec.
	
		_minAppSecurity		= Mimimum Application Ssecurity level, passed back from CPERM_CCI_FLAGS
			2000 if digital, 
			These values are not specified in CPSS:
			_licName == ("CNM" || "AGC" || "AGC"+"CS2" || "AGC"+"CS4"), 
			_licName == ("CF" || "VGA-STDDEF" || "VGA-STDDEF; 520 p/f),
		
		_cannotPersist		= Cannot go onto a storage device, ie copy onto hard drive, burn to CD
			passed back from CPERM_CCI_FLAGS, 
			Valid Values: true, or false
		
		_outputRestriction	= Output control taken from Output CP Manager
			This value maps to more than one Output license, eg, for digital licenses, a license can be control both on the PC, or off the PC.
			Valid Values: null, or a string from above.
		
		// CCI values
		byte[0] = _inputCPMethod		= Dramebex A41
			CCI byte 0 from CCI license. 
			Maps to Content Protection System. 
			The CCI may be transformed into Dramebex's A41 format by adding the conditional data value to the High order byte (byte3)
			But, we're just passing in the CCI value as is.
		byte[1] = highByte		= Dramebex CDV
			the high byte of the CCI (Bytes 0,1)
		byte[2] = lowByte		= Dramebex UCDV
			the low byte of the CCI (Bytes2-3)
		byte[3] = hByte			= conditional Data
			CCI byte 3 (CCI Byte 0 in cci.c), 
			maps to Dramebex HByte
			The CCI may be transformed into Dramebex's A41 format by adding the conditional data value to the High order byte (byte3), 
			because we're only passing in the CCI value as is, and this value is never used, we pass it in just to get the a41 number right.
		byte[4] = firstByte		= Every Copy allowed bit
			sets protection system bits.
		byte[5] = serialByte	= serial copy menagement system (SCMS)
		byte[6] = auxByte		= auxiliary CSS data
		byte[7] = crc			= crc.
	*/
	public class LicenseExtrapolator
	{
		// License Values, see CPSS.
		private int _cdv;
		private int _ucdv;
		private int _av;
		private int _cda;
		private int _ucda;
		
		// Extrapolated Emulator values, based on explanation above.
		private bool _allowPlay;
		private bool _allowBurnToCd;
		private bool _allowCopy;
		private int _copyCount;
		private int _minCPLevel;
		private int _minAppSecurity;
		private bool _cannotPersist;
		private string _outputRestriction;
		private string _licenseName;
		
		// Values from the CCI
		private int _inputCPMethod = 0;
		private bool _deviceRobust = false;
		private bool _copyDefault = false;
		private bool _bfRcFlag = false;
		private bool _citFlag = false;
		private int _macrovisionValue = 0;	
		private int _emiCgmsValue = 0;
		
		public LicenseExtrapolator()
		{
		}
		
	#region Public Read-Only Accessors
		public int CDV
		{
			get{ return _cdv; }
		}
		public int UCDV
		{
			get{ return _ucdv; }
		}
		public int AV
		{
			get{ return _av; }
		}
		public int CDA
		{
			get{ return _cda; }
		}
		public int UCDA
		{
			get{ return _ucda; }
		}
		public bool AllowPlay 
		{
			get { return _allowPlay; }
		}
		
		public bool AllowBurnToCd
		{
			get { return _allowBurnToCd; }
		}
		
		public bool AllowCopy
		{
			get { return _allowCopy; }
		}
		
		public int CopyCount
		{
			get { return _copyCount; }
		}
		
		public int MinimumCPLevel
		{
			get { return _minCPLevel; }
		}
		
		public int MinimumAppSecurity
		{
			get { return _minAppSecurity; }
		}
		
		public bool CannotPersist
		{
			get { return _cannotPersist; }
		}
				
		public string OutputRestriction
		{
			get { return _outputRestriction; }
		}
		
		public string LicenseName
		{
			get { return _licenseName; }
		}
	#endregion
	
	#region Public Methods
		
		/// <summary>
		/// debug tool.
		/// </summary>
		public void PrintValues()
		{
			Console.WriteLine("Input CP Method: {0}",_inputCPMethod);
			Console.WriteLine("Device is robust: {0}",_deviceRobust);
			Console.WriteLine("Copy Default: {0}",_copyDefault);
			Console.WriteLine("BF/RC Flag: {0}",_bfRcFlag);
			Console.WriteLine("CIT Flat: {0}",_citFlag);
			Console.WriteLine("MV value: {0}",_macrovisionValue);
			Console.WriteLine("EMI value: {0}",_emiCgmsValue);
		}
		
		/// <summary>
		/// Set the CCI values from a CCI license
		/// </summary>
		/// <param name="cci"></param>
		public void Extrapolate(uint cci)
		{
			byte[] byteArray = DecodeDword(cci);
		
			// The method selector is the highest-order byte of the dword, and the flag bits are
			// the lowest-order byte; the two middle bytes are never read. For example, cci
			// 0x040000D3 yields method 4 and flag byte 0xD3.
			this._inputCPMethod = byteArray[3];
			
			ExtrapolateFirstByte(byteArray[0]);
	
			// DeriveLicense must run after both fields are set, because it branches on
			// _inputCPMethod and on the flags that ExtrapolateFirstByte decodes.
			DeriveLicense();
		}
		
		/// <summary>
		/// The first Byte has all the useful first bytes
		/// </summary>
		/// <param name="val"></param>
		private void ExtrapolateFirstByte(byte val)
		{
			// Bits 0x80, 0x40, 0x20 and 0x10 each map to one flag. Every call overwrites all of
			// them, so nothing carries over from an earlier cci.
			if ((val & 0x80)==0)
				this._deviceRobust = false;
			else
				this._deviceRobust = true;
			
			if ((val & 0x40)==0)
				this._copyDefault = false;
			else
				this._copyDefault = true;
			
			if ((val & 0x20)==0)
				this._bfRcFlag = false;
			else
				this._bfRcFlag = true;
			
			if ((val & 0x10)==0)
				this._citFlag = false;
			else
				this._citFlag = true;
			
			//macrovison bit calculation
			if ((val & 0x04)!=0) // GEN 1
			{
				if ((val & 0x08)!=0) // GEN 2
					this._macrovisionValue = 3;
				else
					this._macrovisionValue = 1;
			}
			else   // GEN 0
			{
				if ((val & 0x08)!=0) // GEN 2
					this._macrovisionValue = 2;
				else
					this._macrovisionValue = 0;
			}
			
			// CGMSA value calculation
			if ((val & 0x01)!=0) // Gen 1
			{
				if ((val & 0x02)!=0) // Gen 2
					this._emiCgmsValue = 3;
				else
					this._emiCgmsValue = 1;
			}
			else	// Gen 0
			{
				if ((val & 0x02)!=0) // Gen 2
					this._emiCgmsValue = 2;
				else
					this._emiCgmsValue = 0;
			}
		}
		
		/// <summary>
		/// This is the main routine used to set all the license values,
		/// calls routines to derive emulatory values (play/burn/copy states)
		/// </summary>
		public void DeriveLicense()
		{
			// Methods 4 and 5 take the digital path, 1 to 3 the analog path, and any other method,
			// including 0, is treated as unknown.
			if ( _inputCPMethod == 4 // D5
				||  _inputCPMethod == 5)  // D5
			{
				DeriveDigitalLicense();
			}
			else if (_inputCPMethod == 1 // AGC
					|| _inputCPMethod == 2 // CS4, CS2, CO etc
					|| _inputCPMethod == 3) // CPR_015
			{
				DeriveAnalogLicense();
			}
			else
			{
				UnknownLicense();
			}
		}
		
	#endregion
	
	#region Digital License Methods
		/// <summary>
		/// First derives digital conditional vs copy default license
		/// If copy default, then calls the Copy Default derivation methods.
		/// If not copy default, calls the conditional derivation methods
		/// </summary>
		private void DeriveDigitalLicense()
		{
			// Method 5 never reaches the copy-default or CGMS checks; it always gets the fixed
			// values in Digital_BF.
			if (this._inputCPMethod == 4) // digital
			{
				if (this._copyDefault)
				{
					if (this._citFlag)
						Digital_CopyDefault_CIT();
					else
						Digital_CopyDefault();
				}
				else
				{
					// When copy default is clear, only the combinations listed below are
					// recognised. Every combination with a nonzero value in the first field and an
					// EMI value below 3 falls through to UnknownLicense.
					if (this._macrovisionValue == 0 && this._emiCgmsValue == 3)
					{
						if (this._citFlag)
							Digital_CN_CIT_APS0();
						else
							Digital_CN_APS0();
					}
					else if (this._macrovisionValue == 1 && this._emiCgmsValue == 3)
					{
						if (this._citFlag)
							Digital_CN_CIT_APS1();
						else
							Digital_CN_APS1();
					}
					else if (this._macrovisionValue == 2 && this._emiCgmsValue == 3)
					{
						if (this._citFlag)
							Digital_CN_CIT_APS2();
						else
							Digital_CN_APS2();
					}
					else if (this._macrovisionValue == 3 && this._emiCgmsValue == 3)
					{
						if (this._citFlag)
						Digital_CN_CIT_APS3();
						else
							Digital_CN_APS3();
					}
					else if (this._macrovisionValue == 0 && this._emiCgmsValue == 2)
					{
						if (this._citFlag)
							Digital_CO_CIT();
						else
							Digital_CO();
					}
					else if (this._macrovisionValue == 0 && this._emiCgmsValue == 1)
					{
						if (this._citFlag)
							Digital_CNM_CIT();
						else
							Digital_CNM();
					}
					else if (this._macrovisionValue == 0 && this._emiCgmsValue == 0)
					{
						if (this._citFlag)
							Digital_CF_CIT();
						else
							Digital_CF();
					}
					else
					{
						UnknownLicense();
					}
				}
			}
			else // BF encrypted
			{
				Digital_BF();
			}
		}
		
		/// <summary>
		/// Digital CN Copy Default
		/// </summary>
		private void Digital_CopyDefault()
		{
			// SetDigitalCN does not touch _outputRestriction or _licenseName, so each caller has
			// to assign the restriction itself. The digital paths never set a license name, so the
			// name from the last analog license stays in place.
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF";
		}
		
		/// <summary>
		/// Digital CN Copy Default, 520 p/f
		/// </summary>
		private void Digital_CopyDefault_CIT()
		{
			// The CIT variants differ from their plain counterparts only in the restriction string
			// assigned after the shared values.
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF; 520k p/f";
		}
		
		/// <summary>
		/// Digital CN APS0, 520 p/f
		/// </summary>
		private void Digital_CN_CIT_APS0()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF; 52k p/f";
		}
		
		/// <summary>
		/// Digital CN APS0
		/// </summary>
		private void Digital_CN_APS0()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF";
		}
		
		/// <summary>
		/// Digital CN APS1, 520 p/f
		/// </summary>
		private void Digital_CN_CIT_APS1()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF; 52k p/f";
		}
		
		/// <summary>
		/// Digital CN APS1
		/// </summary>
		private void Digital_CN_APS1()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF";
		}
		
		/// <summary>
		/// Digital CN APS2, 520 p/f
		/// </summary>
		private void Digital_CN_CIT_APS2()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF; 52k p/f";
		}
		
		/// <summary>
		/// Digital CN APS2
		/// </summary>
		private void Digital_CN_APS2()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF";
		}
		
		/// <summary>
		/// Digital CN APS3, 520 p/f
		/// </summary>
		private void Digital_CN_CIT_APS3()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF; 52k p/f";
		}
		
		/// <summary>
		/// Digital CN APS3
		/// </summary>
		private void Digital_CN_APS3()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF";
		}
		
		/// <summary>
		/// Digital CO, 520 p/f
		/// </summary>
		private void Digital_CO_CIT()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF; 52k p/f";
		}
		
		/// <summary>
		/// Digital CO
		/// </summary>
		private void Digital_CO()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF";
		}
		
		/// <summary>
		/// Digital CNM, 520 p/f
		/// </summary>
		private void Digital_CNM_CIT()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF; 52k p/f";
		}
		
		/// <summary>
		/// Digital CNM
		/// </summary>
		private void Digital_CNM()
		{
			this.SetDigitalCN();
			this._outputRestriction = "VGA-STDDEF";
		}
		
		/// <summary>
		/// Digital CF, 520 p/f
		/// </summary>
		private void Digital_CF_CIT()
		{
			// This path differs from Digital_CF only in the output restriction string.
			this._cdv = 100;
			this._ucdv = 100;
			this._av = 100;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = true;
			this._allowCopy = true;
			// Here -1 means there is no copy limit, and AllowCopy is true.
			this._copyCount = -1;
			this._minCPLevel = 100;
			this._minAppSecurity = 2000;
			this._cannotPersist = false;
			this._outputRestriction = "52k p/f";
		}
		
		/// <summary>
		/// Digital CF
		/// </summary>
		private void Digital_CF()
		{
			this._cdv = 100;
			this._ucdv = 100;
			this._av = 100;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = true;
			this._allowCopy = true;
			this._copyCount = -1;
			this._minCPLevel = 100;
			this._minAppSecurity = 2000;
			this._cannotPersist = false;
			this._outputRestriction = "";
		}
		
		/// <summary>
		/// Digital CB
		/// </summary>
		private void Digital_BF()
		{
			// The duplicate values here match the conditional license (400 and 300), but copying
			// is still allowed with no limit.
			this._cdv = 400;
			this._ucdv = 300;
			this._av = 100;
			this._cda = 200;
			this._ucda = 200;
			this._allowPlay = true;
			this._allowBurnToCd = true;
			this._allowCopy = true;
			this._copyCount = -1;
			this._minCPLevel = 100;
			this._minAppSecurity = 2000;
			this._cannotPersist = false;
			this._outputRestriction = "";
		}
		
		/// <summary>
		/// Makes digital condional license values based on CPSS.
		/// Output restriction must be set by the caller, 
		/// because it will have differing values.
		/// </summary>
		private void SetDigitalCN()
		{
			// Besides being called directly, these shared values are reused by the CO and CNM
			// digital paths, so changing them affects all of those license types at once.
			this._cdv = 400;
			this._ucdv = 300;
			this._av = 200;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = false;
			this._allowCopy = false;
			this._copyCount = 0;
			this._minCPLevel = 0;
			this._minAppSecurity = 2000;
			this._cannotPersist = true;
		}
	#endregion
	
	#region Analog License Methods
		private void DeriveAnalogLicense()
		{
			// The else branch is only reached if this method is called with a method outside 1 to
			// 3, because DeriveLicense already routes those values elsewhere.
			if (_inputCPMethod == 1) // AGC
			{
				DeriveAnalog_HWMacro_License();
			}
			else if (_inputCPMethod == 2) // CS4, CS2, CO, CF, CNM
			{
				DeriveAnalog_CGMSA_License();
			}
			else if (_inputCPMethod == 3) // CPR_015
			{
				Analog_WSS_CO();
			}
			else
			{
				UnknownLicense();
			}
		}
		
		/// <summary>
		/// These AGC licenses do not have CGMSA bits or WSS bits.
		/// </summary>
		private void DeriveAnalog_HWMacro_License()
		{
			// A first-field value of 0 has no AGC license mapping and is treated as unknown.
			if (this._macrovisionValue == 1)//AGC
			{
				// Robust devices get the secure values, and all other devices get the unsecure
				// ones, which use lower UCDV and AV values (250 and 150).
				if (!this._deviceRobust) // unsec
					Analog_AGC_unsec();
				else // sec
					Analog_AGC_sec();
			}
			else if (this._macrovisionValue == 2)//CS2 with AGC via hardware
			{
				if (!this._deviceRobust) // unsec
					Analog_AGC_CS2_unsec();
				else // sec
					Analog_AGC_CS2_sec();
			}
			else if (this._macrovisionValue == 3)//CS4 with AGC via hardware
			{
				if (!this._deviceRobust) // unsec
					Analog_AGC_CS4_unsec();
				else // sec
					Analog_AGC_CS4_sec();
			}
			else
			{
				UnknownLicense();
			}
		}
		
		/// <summary>
		/// These licenses have CGMSA bits, use CS2, CS4, CN, CF, CNM, CO
		/// </summary>
		private void DeriveAnalog_CGMSA_License() // cgmsa encrypted
		{
			// CGMSA value for Gen3 copies
			if (_emiCgmsValue == 3) // GEN 3
			{
				if (this._macrovisionValue == 0)//CN is use mv type
				{
					if (!this._deviceRobust) // unsec
						Analog_CN_APS0_unsec();
					else // sec
						Analog_CN_APS0_sec();
				}
				else if (this._macrovisionValue == 1)//CS2 
				{
					if (!this._deviceRobust) // unsec
						Analog_CN_APS1_unsec();
					else // sec
						Analog_CN_APS1_sec();
				}
				else if (this._macrovisionValue == 2)//CN is use mv type
				{
					if (!this._deviceRobust) //unsec
						Analog_CN_APS2_unsec();
					else // sec
						Analog_CN_APS2_sec();
				}
				else if (this._macrovisionValue == 3)//CS4
				{
					if (!this._deviceRobust)//unsec
						Analog_CN_APS3_unsec();
					else // sec
						Analog_CN_APS3_sec();
				}
				else
				{
					UnknownLicense();
				}
			}
			else if (this._emiCgmsValue == 2) // GEN 2
			{
				if (!this._deviceRobust)//unsec
					Analog_CO_unsec();
				else // sec
					Analog_CO_sec();
			}
			else if (this._emiCgmsValue == 1) // GEN 1
			{
				if (!this._deviceRobust)//unsec
					Analog_CNM_unsec();
				else // sec
					Analog_CNM_sec();
			}
			else if (this._emiCgmsValue == 0) // GEN 0
			{
				// Device robustness is ignored for GEN 0; there is only one CF variant.
				Analog_CF_unsec();
			}
			else
			{
				// This branch cannot be reached, because ExtrapolateFirstByte only produces EMI
				// values from 0 to 3.
				UnknownLicense();
			}
		}
		
		/// <summary>
		/// AGC Unsecure
		/// </summary>
		private void Analog_AGC_unsec()
		{
			_licenseName = "MV AGC Unsecure";
			SetCNUnsecure();
		}
		
		/// <summary>
		/// AGC Secure
		/// </summary>
		private void Analog_AGC_sec()
		{
			_licenseName = "MV AGC Secure";
			SetCNSecure();
		}
		
		/// <summary>
		/// AGC+CS2 Unsecure
		/// </summary>
		private void Analog_AGC_CS2_unsec()
		{
			_licenseName = "MV AGC+CS2 Unsecure";
			SetCNUnsecure();
		}
		
		/// <summary>
		/// AGC+CS2 Secure
		/// </summary>
		private void Analog_AGC_CS2_sec()
		{
			_licenseName = "MV AGC+CS2 Secure";
			SetCNSecure();
		}
		
		/// <summary>
		/// AGC+CS4 Unsecure
		/// </summary>
		private void Analog_AGC_CS4_unsec()
		{
			_licenseName = "MV AGC+CS4 Unsecure";
			SetCNUnsecure();
		}
		
		/// <summary>
		/// AGC+CS4 Secure
		/// </summary>
		private void Analog_AGC_CS4_sec()
		{
			_licenseName = "MV AGC+CS4 Secure";
			SetCNSecure();
		}
		
		/// <summary>
		/// CN APS (0,0) unsecure
		/// </summary>
		private void Analog_CN_APS0_unsec()
		{
			_licenseName = "CN APS(0,0) Unsecure";
			SetCNUnsecure();
		}
		
		/// <summary>
		/// CN APS (0,0) secure
		/// </summary>
		private void Analog_CN_APS0_sec()
		{
			_licenseName = "CN APS(0,0) Secure";
			SetCNSecure();
		}
		
		/// <summary>
		/// CN APS (0,1) unsecure
		/// </summary>
		private void Analog_CN_APS1_unsec()
		{
			_licenseName = "CN APS(0,1) Unsecure";
			SetCNUnsecure();
		}
		
		/// <summary>
		/// CN APS (0,1) secure
		/// </summary>
		private void Analog_CN_APS1_sec()
		{
			_licenseName = "CN APS(0,1) Secure";
			SetCNSecure();
		}
		
		/// <summary>
		/// CN APS (1,0) unsecure
		/// </summary>
		private void Analog_CN_APS2_unsec()
		{
			_licenseName = "CN APS(1,0) Unsecure";
			SetCNUnsecure();
		}
		
		/// <summary>
		/// CN APS (1,0) secure
		/// </summary>
		private void Analog_CN_APS2_sec()
		{
			_licenseName = "CN APS(1,0) Secure";
			SetCNSecure();
		}
		
		/// <summary>
		/// CN APS (1,1) unsecure
		/// </summary>
		private void Analog_CN_APS3_unsec()
		{
			_licenseName = "CN APS(1,1) Unsecure";
			SetCNUnsecure();
		}
		
		/// <summary>
		/// CN APS (1,1) secure
		/// </summary>
		private void Analog_CN_APS3_sec()
		{
			_licenseName = "CN APS(1,1) Secure";
			SetCNSecure();
		}
		
		
		/// <summary>
		/// CO unsecure
		/// </summary>
		private void Analog_CO_unsec()
		{
			_licenseName = "CO Unsecure";
			SetCOUnsecure();
		}
		
		/// <summary>
		/// CO secure
		/// </summary>
		private void Analog_CO_sec()
		{
			_licenseName = "CO Secure";
			SetCOSecure();
		}
		
		/// <summary>
		/// CNM unsecure
		/// </summary>
		private void Analog_CNM_unsec()
		{
			_licenseName = "CNM Unsecure";
			SetCOUnsecure();
		}
		
		/// <summary>
		/// CNM secure
		/// </summary>
		private void Analog_CNM_sec()
		{
			_licenseName = "CNM Secure";
			SetCOSecure();
		}
		
		/// <summary>
		/// CF
		/// </summary>
		private void Analog_CF_unsec()
		{
			_licenseName = "CF";
			this._cdv = 100;
			this._ucdv = 100;
			this._av = 100;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = true;
			this._allowCopy = true;
			// The analog CF path uses Int32.MaxValue to mean unlimited copies, whereas the digital
			// CF path uses -1, so callers need to handle both.
			this._copyCount = Int32.MaxValue;
			this._minCPLevel = 150;
			// For analog CF, the minimum application security is 150 here, instead of the 2000
			// used on every other path.
			this._minAppSecurity = 150;
			this._cannotPersist = false;
			this._outputRestriction = "";
		}
		
		/// <summary>
		/// CPR_015
		/// </summary>
		private void Analog_WSS_CO()
		{
			// The method 3 path never sets _licenseName, so it keeps the name from the previous
			// call.
			_cdv = 100;
			_ucdv = 100;
			_av = 100;
			_cda = 100;
			_ucda = 100;
			_allowPlay = true;
			_allowBurnToCd = false;
			_allowCopy = false;
			_copyCount = 0;
			// This is the only path that requires a nonzero minimum CP level while forbidding
			// copying.
			_minCPLevel = 400;
			_minAppSecurity = 2000;
			_cannotPersist = true;
			_outputRestriction = "";
		}
		
		/// <summary>
		/// CNAnalog secure
		/// </summary>
		private void SetCNSecure()
		{
			this._cdv = 400;
			this._ucdv = 300;
			this._av = 200;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = false;
			this._allowCopy = false;
			this._copyCount = 0;
			this._minCPLevel = 0;
			this._minAppSecurity = 2000;
			this._cannotPersist = true;
			this._outputRestriction = "";
		}
		
		/// <summary>
		/// CNAnalog unsecure
		/// </summary>
		private void SetCNUnsecure()
		{
			this._cdv = 400;
			this._ucdv = 250;
			this._av = 150;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = false;
			this._allowCopy = false;
			this._copyCount = 0;
			this._minCPLevel = 0;
			this._minAppSecurity = 2000;
			this._cannotPersist = true;
			this._outputRestriction = "";
		}
		
		/// <summary>
		/// CO secure
		/// </summary>
		private void SetCOSecure()
		{
			// These values are identical to SetCNSecure, and SetCOUnsecure likewise matches
			// SetCNUnsecure. They are kept separate so the CO and CNM licenses can diverge from
			// CN.
			this._cdv = 400;
			this._ucdv = 300;
			this._av = 200;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = false;
			this._allowCopy = false;
			this._copyCount = 0;
			this._minCPLevel = 0;
			this._minAppSecurity = 2000;
			this._cannotPersist = true;
			this._outputRestriction = "";
		}
		
		/// <summary>
		/// CO Unsecure
		/// </summary>
		private void SetCOUnsecure()
		{
			this._cdv = 400;
			this._ucdv = 250;
			this._av = 150;
			this._cda = 100;
			this._ucda = 100;
			this._allowPlay = true;
			this._allowBurnToCd = false;
			this._allowCopy = false;
			this._copyCount = 0;
			this._minCPLevel = 0;
			this._minAppSecurity = 2000;
			this._cannotPersist = true;
			this._outputRestriction = "";
		}
		
	#endregion
	
	#region Unknown license and Utility Functions
		private void UnknownLicense()
		{
			// Only the duplicate value is marked with -1; every other field keeps whatever the
			// previous Extrapolate call left, so callers must check CDV for -1 before trusting any
			// other property.
			this._cdv = -1;
		}
		
		/// <summary>
		/// decodes an 32 bit integer into an array of bytes.
		/// </summary>
		/// <param name="input">32 bit integer</param>
		/// <returns>array of 4 bytes, with first byte being the lowest order, fourth the highest order</returns>
		private byte[] DecodeDword(uint input)
		{
			// The array always has exactly 4 elements, which Extrapolate depends on when it
			// indexes 0 and 3.
			byte[] result = new byte[4];
			// BitArray packs bits least-significant first, so CopyTo yields little-endian order
			// regardless of platform: 0x04000012 gives {0x12, 0x00, 0x00, 0x04}. The cast to int
			// keeps the bit pattern for values above int.MaxValue.
			BitArray incoming = new BitArray(new int[]{(int)input});
			incoming.CopyTo(result,0);
			
			return result;
		}	
	#endregion
	}
}
