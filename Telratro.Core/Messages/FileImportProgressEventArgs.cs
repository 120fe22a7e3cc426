using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// Progress of an import; a subscriber sets Abort to stop it. Path is the file being copied.
	/// </summary>
	public class FileImportProgressEventArgs : EventArgs
	{
		public FileImportProgressEventArgs(string importId, FileImportProgressState state, string path, int totalFiles, int copiedFiles, long totalSize, long copiedSize, int errorCount)
		{
			ImportId = importId;
			State = state;
			Path = path;
			TotalFiles = totalFiles;
			CopiedFiles = copiedFiles;
			TotalSize = totalSize;
			CopiedSize = copiedSize;
			ErrorCount = errorCount;
		}

		public string ImportId { get; }

		public FileImportProgressState State { get; }

		public string Path { get; }

		public int TotalFiles { get; }

		public int CopiedFiles { get; }

		public long TotalSize { get; }

		public long CopiedSize { get; }

		public int ErrorCount { get; }

		public bool Abort { get; set; }
	}
}
