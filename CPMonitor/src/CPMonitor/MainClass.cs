/*
 * Runs the NewUI window as a Windows Forms application, with a UI-thread exception handler that
 * ignores null-reference and disposed-object exceptions and rethrows all others.
 */
namespace CPMonitor
{
	using System;
	using System.Windows.Forms;
    using System.Threading;
	public class MainClass
	{
		
		[STAThread]
		public static void Main()
		{
            // Subscribed before Application.Run so exceptions raised on the UI thread reach
            // OnThreadException.
            Application.ThreadException +=
        new ThreadExceptionEventHandler(OnThreadException);

            Application.Run(new NewUI());
		}

        public static void OnThreadException(object sender, ThreadExceptionEventArgs t)
        {
            Exception ex = t.Exception;
            if (ex is NullReferenceException || ex is ObjectDisposedException)
            {
                // These exceptions are ignored.
            }
            else
            {
                throw ex;
            }
        }
	}
}
