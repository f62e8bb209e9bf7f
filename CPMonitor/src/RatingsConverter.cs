/*
 * Turns a ratings DWORD into readable text such as "TV-PG-DV". DecodeDword splits the value into
 * four bytes, low byte first: byte 0 selects the rating system, byte 1 the level within it, byte 2
 * the attribute flags, and byte 3 is not read. ProcessRatings joins the system name, the level
 * from the matching per-system method, and the suffix from ProcessAttributes. Worked example:
 * 0x00120401 decodes to bytes 01, 04, 12, which gives "TV-" + "PG" + "-DV".
 */
using System;
using System.Collections;
using System.Text;

/// <summary>
/// Class to transform dword ratings from persisted portion of CCI into human-readable strings per the Ratings specification
/// </summary>
class RatingsConverter
{
	#region Enums from Ratings Specification
	public enum EnTvRat_GenericLevel
	{
		TvRat_0 = 0,
		TvRat_1,
		TvRat_2,
		TvRat_3,
		TvRat_4,
		TvRat_5,
		TvRat_6,
		TvRat_7,
		TvRat_kLevels,
		TvRat_LevelDontKnow = 0xff
	};

	public enum EnTvRat_System
	{
		MPAA = 0,
		TV,
		Canadian_English,
		Canadian_French,
		Reserved4,
		System5,
		System6,
		Reserved7,
		/// <summary>
		/// TvRat_kSystems equals 8, one past the last real system, and serves as ProcessRatings'
		/// upper bound; the DontKnow value 0xff is at or above it and so prints as "Unknown".
		/// </summary>
		TvRat_kSystems,
		TvRat_SystemDontKnow = 0xff
	};

	public enum EnTvRat_MPAA
	{
		MPAA_NotApplicable = 0,
		MPAA_G,
		MPAA_PG,
		MPAA_PG13,
		MPAA_R,
		MPAA_NC17,
		MPAA_X,
		MPAA_NotRated
	};

	public enum EnTvRat_US_TV
	{
		US_TV_None = 0,
		US_TV_Y,
		US_TV_Y7,
		US_TV_G,
		US_TV_PG,
		US_TV_14,
		US_TV_MA,
		US_TV_None7
	};

	public enum EnTvRat_CAE_TV
	{
		CAE_TV_Exempt = 0,
		CAE_TV_C,
		CAE_TV_C8,
		CAE_TV_G,
		CAE_TV_PG,
		CAE_TV_14,
		CAE_TV_18,
		CAE_TV_Reserved
	};

	public enum EnTvRat_CAF_TV
	{
		CAF_TV_Exempt = 0,
		CAF_TV_G,
		CAF_TV_8,
		CAF_TV_13,
		CAF_TV_16,
		CAF_TV_18,
		CAF_TV_Reserved6,
		CAF_TV_Reserved
	};

	/// <summary>
	/// The attribute enums are bit masks: several flags can be set in one byte and are tested one
	/// at a time with AND.
	/// </summary>
	public enum BfEnTvRat_Attributes_US_TV
	{
		US_TV_IsBlocked                 = 0x01,
		US_TV_IsViolent                 = 0x02,
		US_TV_IsSexualSituation         = 0x04,
		US_TV_IsAdultLanguage           = 0x08,
		US_TV_IsSexuallySuggestiveDialog= 0x10,
		US_TV_ValidAttrSubmask          = 0x1f
	}

	public enum BfEnTvRat_GenericAttributes
	{
		BfAttrNone						= 0x00,
		BfIsBlocked                     = 0x01,
		BfIsAttr_1                      = 0x02,
		BfIsAttr_2                      = 0x04,
		BfIsAttr_3                      = 0x08,
		BfIsAttr_4                      = 0x10,
		BfIsAttr_5                      = 0x20,
		BfIsAttr_6                      = 0x40,
		BfIsAttr_7                      = 0x80,
		BfValidAttrSubmask              = 0xff
	}
	#endregion

	/// <summary>
	/// Splits a dword ratings value into its four bytes
	/// </summary>
	public static byte[] DecodeDword(uint input)
	{
		// BitArray keeps the int's bits lowest first and CopyTo packs them back eight to a byte,
		// so arr[0] holds the least significant byte; 0x00120401 gives {0x01, 0x04, 0x12, 0x00}.
		byte[] arr = new byte[4];

		BitArray b = new BitArray(new int[]{(int)input});
		b.CopyTo(arr, 0);

		return arr;
	}

	/// <summary>
	/// Reverses DecodeDword: arr[0] becomes the low byte of the result, so
	/// EncodeDword(DecodeDword(x)) returns x.
	/// </summary>
	public static uint EncodeDword(byte[] arr)
	{
		BitArray b = new BitArray(arr);
		int[] a = new int[1];
		b.CopyTo(a, 0);

		return (uint)a[0];
	}

	public string ProcessRatings(uint input)
	{
		return ProcessRatings(DecodeDword(input));
	}

	public string ProcessRatings(byte[] bytes)
	{
		// A system value of 8 or more prints "Unknown" with no dash and no level. Systems 4 to 7
		// print their name and a dash but no level, since no branch below handles them.
		StringBuilder resp = new StringBuilder();

		//Level 1: Determine the ratings system
		if (bytes[0] >= (byte)RatingsConverter.EnTvRat_System.MPAA && bytes[0] < (byte)RatingsConverter.EnTvRat_System.TvRat_kSystems)
			resp.AppendFormat("{0}-", ((RatingsConverter.EnTvRat_System) bytes[0]).ToString());
		else
			resp.AppendFormat("Unknown");


		//Level 2: Determine the ratings level
		if (bytes[0] == (byte)RatingsConverter.EnTvRat_System.MPAA)
			resp.Append(ProcessMpaa(bytes[1]));

		else if (bytes[0] == (byte)RatingsConverter.EnTvRat_System.TV)
			resp.Append(ProcessUSTV(bytes[1]));
		
		else if (bytes[0] == (byte)RatingsConverter.EnTvRat_System.Canadian_English)
			resp.Append(ProcessCAE(bytes[1]));

		else if (bytes[0] == (byte)RatingsConverter.EnTvRat_System.Canadian_French)
			resp.Append(ProcessCAF(bytes[1]));

		//simple attributes
		resp.Append(ProcessAttributes(bytes[2]));

		return resp.ToString();
	}

	private string ProcessMpaa(byte val) 
	{ 
		// The lower bound is always true for a byte, so only values above 7 give "Invalid"; for
		// example, 3 maps to MPAA_PG13 and returns "PG13".
		if (val >= (byte)RatingsConverter.EnTvRat_MPAA.MPAA_NotApplicable && val <= (byte)RatingsConverter.EnTvRat_MPAA.MPAA_NotRated)
			return ((RatingsConverter.EnTvRat_MPAA) val).ToString().Replace("MPAA_", "");
		else
			return "Invalid";
	}
	private string ProcessUSTV(byte val) 
	{ 
		if (val >= (byte)RatingsConverter.EnTvRat_US_TV.US_TV_None && val <= (byte)RatingsConverter.EnTvRat_US_TV.US_TV_None7)
			return ((RatingsConverter.EnTvRat_US_TV) val).ToString().Replace("US_TV_", "");
		else
			return "Invalid";
	}
	private string ProcessCAE(byte val) 
	{ 
		if (val >= (byte)RatingsConverter.EnTvRat_CAE_TV.CAE_TV_Exempt && val <= (byte)RatingsConverter.EnTvRat_CAE_TV.CAE_TV_Reserved)
			return ((RatingsConverter.EnTvRat_CAE_TV) val).ToString().Replace("CAE_TV_", "");
		else
			return "Invalid";
	}
	private string ProcessCAF(byte val) 
	{ 
		if (val >= (byte)RatingsConverter.EnTvRat_CAF_TV.CAF_TV_Exempt && val <= (byte)RatingsConverter.EnTvRat_CAF_TV.CAF_TV_Reserved)
			return ((RatingsConverter.EnTvRat_CAF_TV) val).ToString().Replace("CAF_TV_", "");
		else
			return "Invalid";
	}
	/// <summary>
	/// Reads the byte with the US TV bit layout, whatever the system in byte 0.
	/// </summary>
	private string ProcessAttributes(byte val) 
	{
		// Zero means no attributes and yields an empty suffix; values whose set bits are all in
		// 0xE0 return "-Invalid".
		if (val == 0)
			return "";

		StringBuilder resp = new StringBuilder();
		StringBuilder attrs = new StringBuilder();

		//bail early if none of the US-specific bits are set
		if ((val & (byte)RatingsConverter.BfEnTvRat_Attributes_US_TV.US_TV_ValidAttrSubmask) == 0)
			return "-Invalid";

		//append(in order of recommended display?) the valid attribute characters; the blocked flag
		//is no content descriptor and stands on its own
		if ((val & (byte)RatingsConverter.BfEnTvRat_Attributes_US_TV.US_TV_IsBlocked) != 0)
			resp.Append("-Blocked");
		// Letters are appended in the order L, D, S, V, not in bit order; for example, 0x12 gives
		// "DV" and 0x09 gives "-Blocked-L".
		if ((val & (byte)RatingsConverter.BfEnTvRat_Attributes_US_TV.US_TV_IsAdultLanguage) != 0)
			attrs.Append("L");
		if ((val & (byte)RatingsConverter.BfEnTvRat_Attributes_US_TV.US_TV_IsSexuallySuggestiveDialog) != 0)
			attrs.Append("D");
		if ((val & (byte)RatingsConverter.BfEnTvRat_Attributes_US_TV.US_TV_IsSexualSituation) != 0)
			attrs.Append("S");
		if ((val & (byte)RatingsConverter.BfEnTvRat_Attributes_US_TV.US_TV_IsViolent) != 0)
			attrs.Append("V");

		//Append attrs to resp if we found any (none when only the blocked flag is set)
		if (attrs.Length > 0)
			resp.AppendFormat("-{0}", attrs.ToString());

		return resp.ToString();
	}
}
