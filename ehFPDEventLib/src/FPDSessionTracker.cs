/*
 * Assigns a VALIDSESSIONS value to each incoming event, using a static table from session id to
 * session type. Start tags add or replace the entry for their id, SessionEnd removes it, and a
 * MediaName tag on an id with no entry records an extensibility session. GetSession returns a
 * fixed value for the four special tags; for any other tag it updates the table first and then
 * returns whatever the table holds for the id. IsSessionStartTag decides which tags open a
 * session, and GetSessionFromTag picks the type to store for them.
 */
using System;
using System.Collections;

namespace ehFPDEventLib
{
	public enum VALIDSESSIONS
	{
		S_None,
		S_TV,
		S_RecordedTV,
		S_StreamingMusic,
		S_CD,
		S_Pictures,
		S_StreamingVideo,
		S_DVD,
		S_FMRadio,
		S_TVRecording,
		S_PhoneCall,
		S_Extensibility,
		S_DiscWriter,
		S_Unknown,
		S_Global,
		S_NewSession
	}


	public class FPDSessionTracker
	{
		private static Hashtable hashTable;

		static FPDSessionTracker()
		{
			hashTable = new Hashtable();
		}


		/// <summary>
		/// gets the session 
		/// </summary>
		/// <param name="sessionId"></param>
		/// <param name="tagName"></param>
		/// <param name="tagValue"></param>
		/// <returns></returns>
		public static VALIDSESSIONS GetSession(string sessionId, string tagName, string tagValue)
		{
			//Handle the NewTag and UnknownTag values here.
			if (tagName == "SessionBegin")
			{
				// Nothing is stored for SessionBegin; the id is recorded only when a later start
				// tag arrives.
				return VALIDSESSIONS.S_NewSession;
			}
			else if (tagName == "SessionEnd")
			{
				VALIDSESSIONS session = VALIDSESSIONS.S_Unknown;

				// The id is removed, so later events with it get S_None until a start tag records
				// it again; an id that was never recorded gives S_Unknown.
				if (hashTable.Contains(sessionId))
				{
					session = (VALIDSESSIONS)hashTable[sessionId];
					hashTable.Remove(sessionId);
				}
				return session;
			}
			else if (tagName == "NewTag")
			{
				return VALIDSESSIONS.S_Unknown;
			}
			else if (tagName == "UnknownTag")
			{
				return VALIDSESSIONS.S_Unknown;
			}


			try
			{
				if(IsSessionStartTag(tagName, tagValue))
				{					
					// Removed before adding because Hashtable.Add throws on a duplicate key.
					if(hashTable.Contains(sessionId))
					{
						hashTable.Remove(sessionId);
					}
					hashTable.Add(sessionId, GetSessionFromTag(tagName));
						
				}
				else if("CD" == tagName)
				{
					// "CD" reaches here only when its value parsed as false, for example "False"
					// gives S_StreamingMusic while "True" gives S_CD above. A value such as "yes"
					// makes Convert.ToBoolean throw, which is logged below and leaves the table
					// unchanged.
					if(hashTable.Contains(sessionId))
					{
						hashTable.Remove(sessionId);
					}
					hashTable.Add(sessionId, VALIDSESSIONS.S_StreamingMusic);
				}
				else if("MediaName" == tagName)
				{
					//this is a valid case for extensibility... if it sends a name
					// and no other tag.
					if(!hashTable.Contains(sessionId))
					{
						// Only the first MediaName on an id with no session sets Extensibility; it
						// never replaces a recorded session.
						hashTable.Add(sessionId, VALIDSESSIONS.S_Extensibility);
					}
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine("ehFPDEventLib GetSession Error: {0}", e.ToString());
			}

			if(hashTable.ContainsKey(sessionId))
			{
				return (VALIDSESSIONS)hashTable[sessionId];
			}

			// Ids never recorded, or already ended, fall through to S_None.
			return VALIDSESSIONS.S_None;
		}

		/// <summary>
		/// is this tag a session start tag
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		private static bool IsSessionStartTag(string tag, string val)
		{
			bool isSessionStart = false;
			switch(tag)
			{
				case "FS_Home":
				case "TVTuner":
				case "PVR":
				case "StreamingContentVideo":
				case "DVD":
				case "Photos":
				case "Radio":
				case "Recording":
				case "PhoneCall":
				case "DiscWriter_SelectedFormat":
					isSessionStart = true;
					break;
				case "CD":
					// CD counts as a start only when its value parses as true.
					if(Convert.ToBoolean(val))
						isSessionStart = true;
					else
						isSessionStart = false;
					break;
			}
			return isSessionStart;
		}

		/// <summary>
		/// returns sessions associated with other tags
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		private static VALIDSESSIONS GetSessionFromTag(string tag)
		{
			// Tags not listed below keep S_Unknown.
			VALIDSESSIONS session = VALIDSESSIONS.S_Unknown;

			//-------------------------------
			// gets the session associated w/ the tag
			//-------------------------------
			switch(tag)
			{
				case "FS_Home":
					session=VALIDSESSIONS.S_Global;
					break;
				case "TVTuner":
					session=VALIDSESSIONS.S_TV;
					break;
				case "PVR":
					session=VALIDSESSIONS.S_RecordedTV;
					break;
				case "CD":
					session=VALIDSESSIONS.S_CD;
					break;
				case "StreamingContentAudio": 
					session=VALIDSESSIONS.S_StreamingMusic;
					break;
				case "StreamingContentVideo":
					session=VALIDSESSIONS.S_StreamingVideo;
					break;
				case "DVD":
					session=VALIDSESSIONS.S_DVD;
					break;
				case "Photos":
					session=VALIDSESSIONS.S_Pictures;
					break;
				case "Radio":
					session=VALIDSESSIONS.S_FMRadio;
					break;
				case "Recording":
					session=VALIDSESSIONS.S_TVRecording;
					break;
				case "PhoneCall":
					session=VALIDSESSIONS.S_PhoneCall;
					break;
				case "MediaName":
					session=VALIDSESSIONS.S_Extensibility;
					break;
				case "DiscWriter_SelectedFormat":
					session=VALIDSESSIONS.S_DiscWriter;
					break;
			}
			return session;
		}
	}
}
