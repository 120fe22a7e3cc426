/*
 * Event data for a logout, holding its LogoutCause, which is fixed at construction.
 */
using System;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	public class LoggedOutEventArgs : EventArgs
	{
		public LoggedOutEventArgs(LogoutCause cause)
		{
			Cause = cause;
		}

		public LogoutCause Cause { get; }
	}
}
