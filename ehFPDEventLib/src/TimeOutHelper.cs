using System;

namespace ehFPDEventLib
{
	public class TimeOutHelper
	{
		/// <summary>
		/// calculates time difference in ms
		/// </summary>
		/// <param name="then"></param>
		/// <returns></returns>
		public static int GetTimeDiff(DateTime then)
		{
			return (int)(DateTime.Now.Subtract(then)).TotalMilliseconds;
		}
	}
}
