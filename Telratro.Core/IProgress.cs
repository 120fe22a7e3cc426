namespace Telratro.Core
{
	/// <summary>
	/// Receives progress values; kept apart from System.IProgress, so files that import both
	/// namespaces write this one qualified.
	/// </summary>
	public interface IProgress<in T>
	{
		void Report(T value);
	}
}
