using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// An update download started, went on or ended (see IUpdateManager.IsDownloading).
	/// </summary>
	public class UpdateDownloadProgressEventArgs : EventArgs
	{
	}
}
