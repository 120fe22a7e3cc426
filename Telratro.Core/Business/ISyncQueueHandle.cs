using System;

namespace Telratro.Core.Business
{
	/// <summary>
	/// The action being run; Dequeue removes it from the queue, disposing ends the run.
	/// </summary>
	public interface ISyncQueueHandle : IDisposable
	{
		ISyncAction Action { get; }
		bool Dequeue();
	}
}
