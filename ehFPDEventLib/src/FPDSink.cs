using System;
using System.Collections;

namespace ehFPDEventLib
{
	/// <summary>
	/// Static store shared by all callers. It holds a queue of received events and the latest value
	/// per tag.
	/// </summary>
	public class FPDSink
	{

		private static Queue eventQueue = new Queue();					//collects info from events
		private static Hashtable stateTable = new Hashtable();			//updates with latest event
		private static Hashtable globalStateTable = new Hashtable();	//maintains the global states.
		private static VALIDSESSIONS validSession = VALIDSESSIONS.S_None; //used to track session change

		public FPDSink()
		{
			// These defaults exist only after an instance has been created; the static methods
			// alone never set them.
			globalStateTable["mute"] = "True";
			globalStateTable["volume"] = "0";
		}

		/// <summary>
		/// adds an event to the collection
		/// </summary>
		/// <param name="aEvent"></param>
		public static void AddEvent(FPDEvent aEvent)
		{
			eventQueue.Enqueue(aEvent);
		}

		/// <summary>
		/// resets the events
		/// </summary>
		public static void ResetEvents()
		{
			eventQueue.Clear();
		}

		/// <summary>
		/// gets FPD events
		/// </summary>
		/// <returns>FPDEventCollection</returns>
		public static FPDEventCollection GetFPDEvents()
		{
			// Drains the queue, so each event is handed to exactly one caller.
			FPDEventCollection fpdEvents = new FPDEventCollection();

			//grab all events, clear queue
			while(eventQueue.Count > 0)
			{
				fpdEvents.Add(eventQueue.Dequeue());

			}
			return fpdEvents;
		}

		/// <summary>
		/// add states
		/// </summary>
		/// <param name="xmlTag"></param>
		/// <param name="tagValue"></param>
		/// <param name="session"></param>
		public static void AddState(string xmlTag, string tagValue, VALIDSESSIONS session)
		{			
			if (session != validSession)
			{
				validSession = session;
			}

			// Only mute and volume from the global session are copied to the global table.
			if (session == VALIDSESSIONS.S_Global)
			{
				switch(xmlTag)
				{
					case "mute":
					case "volume":
						globalStateTable[xmlTag] = tagValue;
						break;
				}

			}
			
			// A later event overwrites the earlier value for the same tag, whatever its session.
			if (stateTable.Contains(xmlTag))
			{
				stateTable[xmlTag] = tagValue;
			}
			else
			{
				stateTable.Add(xmlTag, tagValue);
			}
		}

		/// <summary>
		/// query fpd state
		/// </summary>
		/// <param name="xmlTag"></param>
		/// <returns>string</returns>
		public static string QueryState(string xmlTag)
		{
			// Per-tag state takes priority over global defaults. "None" means the tag was never
			// seen.
			string sResult = "None";

			if (stateTable.Contains(xmlTag))
			{
				return stateTable[xmlTag].ToString();
			}
			else if (globalStateTable.Contains(xmlTag))
			{
				return globalStateTable[xmlTag].ToString();
			}
			return sResult;
		}
	}
}
