using System;

namespace ehFPDEventLib
{
	/// <summary>
	/// Static snapshot of front-panel status, updated on the event callback thread.
	/// </summary>
	public class FPDStatusQuery
	{
		//---------------------------
		// initialize states so we KNOW where
		// we're at all the time.
		// ---------------------------
		private static string currentFSLocation="FS_Unknown";
		private static string currentChannel = "0";
		private static bool isTVTuner = false;
		private static bool isMediaPlaying = false;
		private static bool isErrorDialogUp = false;
		private static FPD fpd;

		public FPDStatusQuery()
		{
		}

		/// <summary>
		/// starts the static fpd.
		/// </summary>
		public static void StartFPD()
		{
			// Each call starts a new listener thread, and StopFPD cleans up only the latest one.
			fpd = new FPD();
		}

		public static void StopFPD()
		{
			fpd.CleanUpFPD();
		}

		/// <summary>
		/// update state
		/// </summary>
		/// <param name="tagName"></param>
		/// <param name="tagValue"></param>
		/// <param name="session"></param>
		public static void UpdateStatus(string tagName, string tagValue, VALIDSESSIONS session)
		{
			// Any FS_ tag counts as a location change and is stored as the raw tag name.
			if(tagName.StartsWith("FS_"))
			{
				currentFSLocation = tagName;
			}
			else
			{
				switch(tagName)
				{
					case "Play":
						isMediaPlaying = true;
						break;
					case "Pause":
						isMediaPlaying = false;
						break;
					case "Stop":
						isMediaPlaying = false;
						break;
					case "Error":
						isErrorDialogUp = Convert.ToBoolean(tagValue);
						break;
				}
			}
			
			// Any non-TV event clears the tuner flag, so the flag reflects only the most recent
			// event.
			if (session ==  VALIDSESSIONS.S_TV)
			{
				//if we get any tvtuner events it's a tvtuner session
				isTVTuner = true;
				if (tagName == "TrackNumber")
				{
					// In a TV session, TrackNumber carries the channel.
					currentChannel = tagValue;
				}
			}
			else
			{
				isTVTuner = false;
			}
		}

		/// <summary>
		/// returns the channel
		/// </summary>
		/// <returns></returns>
		public static string GetCurrentChannel()
		{
			return currentChannel;
		}

		/// <summary>
		/// gets the FS location
		/// </summary>
		/// <returns></returns>
		public static string GetFSCurrentLocation()
		{
			return currentFSLocation;
		}

		/// <summary>
		/// is this a TVTuner session?  
		/// </summary>
		/// <returns></returns>
		public static bool IsTVTunerSession()
		{
			return isTVTuner;
		}

		/// <summary>
		/// is anything playing?
		/// </summary>
		/// <returns></returns>
		public static bool IsMediaPlaying()
		{
			return isMediaPlaying;
		}

		/// <summary>
		/// is the EG up?
		/// </summary>
		/// <returns></returns>
		public static bool IsFSInGuide()
		{
			return currentFSLocation == "FS_Guide";
		}

		/// <summary>
		/// is it the DVD?
		/// </summary>
		/// <returns></returns>
		public static bool IsFSInDVD()
		{
			return currentFSLocation == "FS_DVD";
		}

		/// <summary>
		/// is there an enabled error dialog
		/// </summary>
		/// <returns></returns>
		public static bool IsErrorDialogUp()
		{
			return isErrorDialogUp;
		}
	}
}
