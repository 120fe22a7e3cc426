namespace Telratro.Core.Messages
{
	/// <summary>
	/// Progress of the current transfer, from 0 to 1; null while it is not known. Each report is
	/// kept in CurrentProgress and raises ProgressChanged.
	/// </summary>
	public class TransferProgress : IProgress<double?>
	{
		public double? CurrentProgress { get; private set; }

		public event ProgressEventHandler ProgressChanged;

		public void Report(double? value)
		{
			CurrentProgress = value;
			ProgressChanged?.Invoke(this, value);
		}
	}
}
