using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// The program must quit, e.g. for the update's installer.
	/// </summary>
	public class ExitRequiredEventArgs : EventArgs
	{
	}
}
