using System;
using System.Collections;

namespace ehFPDEventLib
{
	/// <summary>
	/// List of FPDEvent with display-aware matching.
	/// </summary>
	public class FPDEventCollection : ArrayList
	{
		private int iEventTime;

		/// <summary>
		/// FPDcollection constructor
		/// </summary>
		public FPDEventCollection()
		{
			iEventTime = 0;
		}

		/// <summary>
		/// property
		/// </summary>
		public int EventTime
		{
			get
			{
				return iEventTime;
			}
			set
			{
				iEventTime = value;
			}
		}


		/// <summary>
		/// FPD constructor takes in array list
		/// </summary>
		/// <param name="list"></param>
		public FPDEventCollection(ArrayList list):base(list)
		{
		}


		/// <summary>
		/// overrides Contains from ArrayList
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public override bool Contains(object o)
		{
			bool bFound = false;

			try
			{
				FPDEvent fpdEvent = o as FPDEvent;
				if (fpdEvent == null)
				{
					return false;
				}
			
				object remove = null, eventRemaining = null;
				double curTime, startTime;

				foreach(FPDEvent parsedEvent in this)
				{
					remove = null;
					eventRemaining = null;

					//check event name & value
					if (parsedEvent.eFPD == fpdEvent.eFPD && string.Compare(parsedEvent.sValue, fpdEvent.sValue, true) == 0)
					{
						//check session name
						if(parsedEvent.eSession == fpdEvent.eSession || fpdEvent.eSession == VALIDSESSIONS.S_None)
						{
							bFound = true;
							break;
						}
					}	

					//there is a range we need to check for relative time
					if (parsedEvent.eFPD == "trackTime")
					{
						if (eventRemaining == null)
						{
							eventRemaining = parsedEvent;
						}
						else
						{
							Remove(remove);
							remove = parsedEvent;
						}
					}
												
					if (parsedEvent.eFPD == "trackTime" && fpdEvent.dDelta != 0)
					{
						curTime = Convert.ToDouble(
							parsedEvent.sValue);
						startTime = Convert.ToDouble(
							fpdEvent.sValue);

						if ( (startTime-fpdEvent.dDelta <= curTime) && 
							(curTime <= startTime + fpdEvent.dDelta)) 
						{
							bFound = true;
							break;
						}
					}
				}

			}
			catch(Exception e)
			{
				System.Console.WriteLine("ehFPDTestLib Contains Error: {0}", e.ToString());
			}

			return bFound;
		}

		/// <summary>
		/// gets the first track time so we have a resonable comparison
		/// </summary>
		/// <returns></returns>
		public FPDEvent GetFirstTrackTime()
		{
			FPDEvent firstTime = null;

			foreach (FPDEvent fpdEvent in this)
			{
				if(fpdEvent.eFPD == "trackTime")
				{
					firstTime = fpdEvent;
					break;
				}
			}
			return firstTime;
		}

		/// <summary>
		/// gets the last track time to do calculations
		/// </summary>
		/// <returns></returns>
		public FPDEvent GetLastTrackTime()
		{
			FPDEvent lastTime = null;
			foreach(FPDEvent fpdEvent in this)
			{
				if(fpdEvent.eFPD =="trackTime")
				{
					lastTime = fpdEvent;
				}
			}
			return lastTime;
		}
	}
}
