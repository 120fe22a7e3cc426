using System;
using System.Drawing;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// One entry of the extension's submenu; Id is its position there. The submenu is built from Text
	/// alone, so enabled and image are not kept.
	/// </summary>
	public class MenuItem
	{
		public MenuItem(bool enabled, Image? image, string text, uint id)
		{
			Text = text;
			Id = id;
		}

		public string Text { get; }

		public uint Id { get; }

		public bool IsSeparator { get; set; }

		public event EventHandler? Click;

		public void PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
		}
	}
}
