/*
 * Event data that carries one CrmNotification, set in the constructor and read-only afterwards.
 */
using System;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	public class CrmNotificationEventArgs : EventArgs
	{
		public CrmNotificationEventArgs(CrmNotification notification)
		{
			Notification = notification;
		}

		public CrmNotification Notification { get; }
	}
}
