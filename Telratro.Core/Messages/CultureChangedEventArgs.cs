using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// The language of the user interface changed.
	/// </summary>
	public class CultureChangedEventArgs : EventArgs
	{
	}
}
