using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// An error to tell the user about; Message is the text to show (null for a generic one).
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		public ErrorEventArgs(Exception exception, string message = null, bool showMessageBox = false)
		{
			Exception = exception;
			Message = message;
			ShowMessageBox = showMessageBox;
		}

		public Exception Exception { get; }

		public string Message { get; }

		/// <summary>
		/// Asks for a message box rather than a notification (the error keeps recurring).
		/// </summary>
		public bool ShowMessageBox { get; }

		public bool IsWarning { get; set; }

		public bool SuppressNotification { get; set; }
	}
}
