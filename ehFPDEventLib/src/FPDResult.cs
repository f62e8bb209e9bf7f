/*
 * Holds one GetFeedback outcome: its result type, error message and received events.
 */
namespace ehFPDEventLib
{
	public enum ResultType
	{
		pass,
		failAbort,
		failContinue,
	}
	public class FPDResult
	{
		public ResultType ResultType;
		public string sErrorMessage;

		public FPDEventCollection ActualEvents = new FPDEventCollection();
		public FPDResult()
		{
		}
	}
}
