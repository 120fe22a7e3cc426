/*
 * An overlay icon class for items with status Ignored. Its COM registration functions pass
 * RegistrationName, leading space included, unchanged to the base class helpers.
 */
using System;
using System.Runtime.InteropServices;
using Telratro.IPC.Messages;

namespace Telratro.ShellIntegration
{
	[ComVisible(true)]
	[Guid("78A2A1F2-1584-4334-A4A0-D6E398C5A5AB")]
	public class IgnoredOverlayIcon : OverlayIconBase
	{
		public const string RegistrationName = " 4TelratroIgnoredOverlayIcon";

		protected override ShellItemStatus Status => ShellItemStatus.Ignored;

		[ComRegisterFunction]
		static void Register(Type t)
		{
			Register(t, RegistrationName);
		}

		[ComUnregisterFunction]
		static void Unregister(Type t)
		{
			Unregister(t, RegistrationName);
		}
	}
}
