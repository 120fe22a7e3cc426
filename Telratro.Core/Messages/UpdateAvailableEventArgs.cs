/*
 * Event data that carries a SoftwareUpdateInfo; the getter-only property is fixed at construction.
 */
using System;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	public class UpdateAvailableEventArgs : EventArgs
	{
		public UpdateAvailableEventArgs(SoftwareUpdateInfo updateInfo)
		{
			UpdateInfo = updateInfo;
		}

		public SoftwareUpdateInfo UpdateInfo { get; }
	}
}
