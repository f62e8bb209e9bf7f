/*
 * Declares the shared enums, delegates and interfaces for override data and checkbox controls;
 * none of it holds logic, so the explicit numeric values are the only contract.
 */
using System.Windows.Forms;


namespace CPMonitor
{
	#region Copp API Enumerations
	public enum COPP_ConnectorTypeEnum 
	{
		/// <summary>
		/// Unknown sits at -1, so zero stays a real connector value (VGA).
		/// </summary>
		Unknown =-1,
		VGA=0,
		SVideo=1,
		CompositeVideo=2,
		ComponentVideo=3,
		DVI=4,
		HDMI = 5,
		LVDS =6
	}
	#endregion


	#region Enums and classes


	public enum EventInfoEnum
	{
		CPDataEvent = 0,
		RatingsEvent = 1,
		OPLEvent = 2,
		COPPStatusEvent = 3,
		BlockStatusEvent = 4,
		CITEvent = 5,
		ResolutionEvent = 6,
		CPDataRenderEvent = 7,
		COPPProtLevelsEvent = 8,
		COPPFailureEvent = 9,
		/// <summary>
		/// Jumps to 100, leaving a gap after the contiguous 0–9 range.
		/// </summary>
		OldXdsImposterData = 100
	}


	public enum GraphTypeEnum
	{
		/// <summary>
		/// Zero is what an unassigned GraphTypeEnum field holds by default.
		/// </summary>
		Unknown = 0,
		UDCR = 1,
		Analog = 2,
		SBDA = 3
	}

	#endregion

	public interface OverrideDataHolder
	{
		uint CPOverride { get; set; }
		uint RatingsOverride { get; set; }
		uint GraphId { get; set; }
		bool RatingsOverrideEnabled { get; set;}
		bool ShowLicense { get; set; }
	}

	public delegate void SetOverrideDelegate(bool over);
	public delegate void StoreOverrideDataDelegate(uint cp, uint ratings);

	internal interface CheckboxControl
	{
		bool EnableOverride { get; set; }
		SetOverrideDelegate OverrideDelegate { get; set; }
		void HideUI();
	}



}
