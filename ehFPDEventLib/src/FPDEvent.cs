namespace ehFPDEventLib
{
	/// <summary>
	/// One expected or received display event. Test code builds expected ones and compares them
	/// with received ones by name, value and session.
	/// </summary>
	public class FPDEvent
	{
		public string eFPD;					//FPD event e.g. play, stop...
		public string sValue;				//value e.g. 1, 0, false...
		public VALIDSESSIONS eSession;		//name of session
		public bool bRelative;				//is it relative or absolute?
		public int nWait;					//time to wait
		public double dSpeed;				//speed in ms
		public double dDelta;				//error margin for comparison

		
		/// <summary>
		/// FPDEvent constructor
		/// </summary>
		/// <param name="sEventName">event</param>
		/// <param name="sEventValue">value</param>
		public FPDEvent(string sEventName, string sEventValue)
		{
			eFPD = sEventName;
			sValue = sEventValue;
			eSession = VALIDSESSIONS.S_None;
			bRelative = false;
			dSpeed = 0;	
			dDelta = 0;
		}

		/// <summary>
		/// FPD Event constructor
		/// </summary>
		/// <param name="sEventName">event</param>
		/// <param name="sEventValue">value</param>
		/// <param name="sessionName">session</param>
		public FPDEvent(string sEventName, string sEventValue, string sessionName)
		{
			eFPD = sEventName;
			sValue = sEventValue;

			// Session names match case-insensitively. An unrecognized name becomes S_None, which
			// matches a received event of any session.
			eSession = FPDUtils.GetSessionID(sessionName);

			bRelative = false;
			dSpeed = 0;
			dDelta = 0;

		}

		/// <summary>
		/// FPDEvent constructor
		/// </summary>
		/// <param name="sEventName">event</param>
		/// <param name="sEventValue">value</param>
		/// <param name="validSession">FPD VALIDSESSIONS </param>
		public FPDEvent(string sEventName, string sEventValue, VALIDSESSIONS validSession)
		{
			eFPD = sEventName;
			sValue = sEventValue;
			eSession = validSession;

			bRelative = false;
			dSpeed = 0;
			dDelta = 0;
		}


		/// <summary>
		/// event constructor w/ speed and error margin comparisons
		/// </summary>
		/// <param name="sEventName"></param>
		/// <param name="sEventValue"></param>
		/// <param name="sessionName"></param>
		/// <param name="bRelative"></param>
		public FPDEvent(string sEventName, string sEventValue, string sessionName, bool bRelative)
		{
			eFPD = sEventName;
			sValue = sEventValue;
			eSession = FPDUtils.GetSessionID(sessionName);
			// Relative events are judged by how fast the track time advances, not by an exact
			// value; see GetFeedback.
			this.bRelative = bRelative;
			dSpeed = 0;
			dDelta = 0;
		}
	}
}
