/*
 * Converts raw event names into the XML tag names that FPDSink, FPDEventCollection and GetFeedback
 * use as keys, and converts session name strings into VALIDSESSIONS values. The static constructor
 * fills the tag table once, before the class is first used. GetTagAsXMLTag looks names up there
 * and falls back to "unknownTag". GetSessionID compares a lowercased string against fixed names,
 * and GetSessionString gives the enum member name.
 */
using System;
using System.Collections;
using ehFPDEventLib;

namespace ehFPDEventLib
{
	public class FPDUtils
	{
		private static Hashtable tagTable;
		
		static FPDUtils()
		{
			tagTable = new Hashtable();

			// Every Add sits in one try block and Hashtable.Add throws on a duplicate key, so a
			// repeated key stops the filling at that point. Every entry after it is then left
			// unmapped, and the only trace is a console line.
			try
			{
				//-------------------------------
				// creates tag mapping table
				//-------------------------------
				tagTable.Add("CD", "mediaTypeCD");
				tagTable.Add("DVD", "mediaTypeDVD");
				tagTable.Add("Ejecting", "ejecting");
				tagTable.Add("Error", "error");
				tagTable.Add("FF1", "ff1");
				tagTable.Add("FF2", "ff2");
				tagTable.Add("FF3", "ff3");
				tagTable.Add("FS_DVD", "DVD");
				tagTable.Add("FS_Guide", "guide");
				tagTable.Add("FS_Home", "home");
				tagTable.Add("FS_Music", "music");
				tagTable.Add("FS_Photos", "photos");
				tagTable.Add("FS_RecordedShows", "recordedTV");
				tagTable.Add("FS_TV", "TV");
				tagTable.Add("FS_Unknown", "unknown");
				tagTable.Add("FS_Videos", "videos");
				tagTable.Add("MediaTime", "mediaTime");
				tagTable.Add("MediaTypes", "mediaTypes");
				// The mapped values "mute" and "volume" are the keys FPDSink keeps in its global
				// state table for S_Global events.
				tagTable.Add("Mute", "mute");
				tagTable.Add("Next", "next");
				tagTable.Add("Pause", "pause");
				tagTable.Add("Play", "play");
				tagTable.Add("Prev", "prev");
				tagTable.Add("PVR", "pvr");
				tagTable.Add("Recording", "recording");
				tagTable.Add("RepeatSet", "repeat");
				tagTable.Add("Rewind1", "rwd1");
				tagTable.Add("Rewind2", "rwd2");
				tagTable.Add("Rewind3", "rwd3");
				tagTable.Add("Shuffle", "shuffle");
				tagTable.Add("Stop", "stop");
				tagTable.Add("StreamingContentAudio", "contentAudio");
				tagTable.Add("StreamingContentVideo", "contentVideo");
				tagTable.Add("TitleNumber", "titleNumber");
				tagTable.Add("TotalTracks", "totalTracks");
				tagTable.Add("TrackDuration", "trackDuration");
				tagTable.Add("TrackNumber", "trackNumber");
				// GetFeedback and FPDEventCollection search for the exact string "trackTime", so
				// TrackTime events must map to this value.
				tagTable.Add("TrackTime", "trackTime");
				tagTable.Add("TVTuner", "tvTuner");
				tagTable.Add("Volume", "volume");
				tagTable.Add("MediaName", "albumName");
				tagTable.Add("ArtistName", "artistName");
				tagTable.Add("TrackName", "trackName");

				//photos
				tagTable.Add("Photos", "_photos");
				tagTable.Add("CurrentPicture", "currentPicture");
				tagTable.Add("TransitionTime", "transitionTime");
				tagTable.Add("GuideLoaded", "guideLoaded");
				tagTable.Add("SlowMotion1", "slowMotion1");
				tagTable.Add("SlowMotion2", "slowMotion2");
				tagTable.Add("SlowMotion3", "slowMotion3");
				tagTable.Add("NextFrame", "nextFrame");
				tagTable.Add("PrevFrame", "prevFrame");

				//radio
				tagTable.Add("Radio", "radioSession");
				tagTable.Add("RadioFrequency", "radioFrequency");
				tagTable.Add("FS_Radio", "radio");
				tagTable.Add("Visualization", "visualization");

				//phonecall
				tagTable.Add("PhoneCall", "phoneCall");
				tagTable.Add("CallingPartyNumber", "callingPartyNumber");
				tagTable.Add("CallingPartyName", "callingPartyName");
				tagTable.Add("ParentalAdvisoryRating", "parentalAdvisoryRating");
				tagTable.Add("RequestForTuner", "requestForTuner");

				//extensibility
				tagTable.Add("FS_Extensibility", "extensibility");

				//discwriter
				tagTable.Add("DiscWriter_Start", "discWriterStart");
				tagTable.Add("DiscWriter_SelectedFormat", "discWriterSelectedFormat");
				tagTable.Add("DiscWriter_ProgressTimeChanged", "discWriterProgressTimeChanged");
				tagTable.Add("DiscWriter_ProgressPercentageChanged", "discWriterProgressPercentageChanged");
				tagTable.Add("DiscWriter_Stop", "discWriterStop");

				//new ones
				tagTable.Add("SessionBegin", "sessionBegin");
				// StreamTraceEvent maps every name, so the tags FPDSessionTracker handles
				// specially still need entries here.
				tagTable.Add("SessionEnd", "sessionEnd");
				tagTable.Add("NewTag", "newTag");
				tagTable.Add("UnknownTag", "unknownTag");
			}
			catch(Exception e)
			{
				System.Console.WriteLine("ehFPDEventLib FPDUtils Error: {0}", e.ToString());
			}
		}

		/// <summary>
		/// returns the xml tag as a string
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public static string GetTagAsXMLTag(string tag)
		{
			string result = "unknownTag";
			try
			{
				// For a name not in the table the indexer returns null and ToString throws. The
				// exception is caught and logged, so for example "Foo" gives "unknownTag"; a null
				// name makes the indexer throw and ends the same way.
				result = tagTable[tag].ToString();
			}
			catch(Exception e)
			{
				System.Console.WriteLine("ehFPDEventLib GetTagAsXMLTag Error: {0}", e.ToString());
			}
			return result;
		}

		/// <summary>
		/// gets FPDSessionType
		/// </summary>
		/// <param name="sessionName"></param>
		/// <returns>VALIDSESSIONS</returns>
		public static VALIDSESSIONS GetSessionID(string sessionName)
		{
			// Matching ignores case, so "S_TV" and "s_tv" both give S_TV. A null name throws here,
			// and any unrecognized string gives S_None.
			string sn = sessionName.ToLower();
			if(sn == "s_tv")
			{
				return VALIDSESSIONS.S_TV;
			}
			else if (sn == "s_recordedtv")
			{
				return VALIDSESSIONS.S_RecordedTV;
			}
			else if (sn == "s_streamingmusic")
			{
				return VALIDSESSIONS.S_StreamingMusic;
			}
			else if (sn == "s_global")
			{
				return VALIDSESSIONS.S_Global;
			}
			else if (sn == "s_cd")
			{
				return VALIDSESSIONS.S_CD;
			}
			else if (sn == "s_pictures")
			{
				return VALIDSESSIONS.S_Pictures;
			}
			else if (sn == "s_streamingvideo")
			{
				return VALIDSESSIONS.S_StreamingVideo;
			}
			else if (sn == "s_dvd")
			{
				return VALIDSESSIONS.S_DVD;
			}
			else if (sn == "s_fmradio")
			{
				return VALIDSESSIONS.S_FMRadio;
			}
			else if (sn == "s_tvrecording")
			{
				return VALIDSESSIONS.S_TVRecording;
			}
			else if (sn == "s_phonecall")
			{
				return VALIDSESSIONS.S_PhoneCall;
			}
			else if(sn == "s_unknown")
			{
				return VALIDSESSIONS.S_Unknown;
			}
			else if(sn == "s_extensibility")
			{
				return VALIDSESSIONS.S_Extensibility;
			}
			else if(sn == "s_discwriter")
			{
				return VALIDSESSIONS.S_DiscWriter;
			}
			return VALIDSESSIONS.S_None;
		}

		/// <summary>
		/// returns a string
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		public static string GetSessionString(VALIDSESSIONS session)
		{
            // Returns the member name, for example S_TV gives "S_TV". GetSessionID maps every name
            // back to the same member except S_NewSession, which comes back as S_None.
            return session.ToString();
		}
	}
}
