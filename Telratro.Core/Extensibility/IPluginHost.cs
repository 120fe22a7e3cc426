/*
 * Declares what a plugin host exposes: sync progress events, login state and file statistics.
 */
using System;

using Telratro.Core.Messages;
using Telratro.Core.Business;

namespace Telratro.Core.Extensibility
{
	public interface IPluginHost
	{
		event EventHandler<SyncProgressEventArgs> SyncProgress;

		bool IsLoggedIn { get; }
        FileStatistics GetFileStatistics();
	}
}
