using System;

namespace MceHost.Performance
{
  /// <summary>
  /// Immutable once built, so listeners cannot alter the message or flag.
  /// </summary>
  public class XPerfFeedbackEventArgs : EventArgs
  {
    private string _Message = "";
    private bool _IsError = false;

    /// <summary>
    /// Create new instance
    /// </summary>
    public XPerfFeedbackEventArgs(string message, bool isError)
    {
      // Stored as given, so a null message stays null and the empty default is always replaced.
      _Message = message;
      _IsError = isError;
    }

    /// <summary>
    /// Create new instance
    /// </summary>
    public XPerfFeedbackEventArgs(string message)
      : this(message, false)
    {
    }

    /// <summary>
    /// Get associated message
    /// </summary>
    public string Message
    {
      get { return _Message; }
    }

    /// <summary>
    /// True if message is an error
    /// </summary>
    public bool IsError
    {
      get { return _IsError; }
    }

  }
}
