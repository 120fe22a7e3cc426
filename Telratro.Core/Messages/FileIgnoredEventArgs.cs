using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// A file is left out of the sync; Message tells the user why.
	/// </summary>
	public class FileIgnoredEventArgs : EventArgs
	{
		public FileIgnoredEventArgs(string fileName, string message, bool showMessageBox)
		{
			FileName = fileName;
			Message = message;
			ShowMessageBox = showMessageBox;
		}

		public string FileName { get; }

		public string Message { get; }

		public bool ShowMessageBox { get; }

		public bool SuppressNotification { get; set; }
	}
}
