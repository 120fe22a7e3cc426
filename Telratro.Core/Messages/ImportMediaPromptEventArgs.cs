using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// Asks whether to import the media of a device, into which folder, and whether to do it
	/// without asking next time (null: not chosen). The handler sets Import and Handled.
	/// </summary>
	public class ImportMediaPromptEventArgs : EventArgs
	{
		public string SourceRootPath { get; set; }

		public string TargetDirectoryName { get; set; }

		public bool? AutoImportOnDetect { get; set; }

		public bool Import { get; set; }

		public bool Handled { get; set; }
	}
}
