namespace Telratro.ShellIntegration.Properties
{
	/// <summary>
	/// The extension's texts. The Add formats take the product name.
	/// </summary>
	internal static class Resources
	{
		internal static string GetAccessLinkMenuCaption => "Get access link";

		internal static string ShareByEmailMenuCaption => "Share by e-mail";

		internal static string AddItemCaptionFormat => "Add this item to {0}";

		internal static string AddItemsCaptionFormat => "Add these items to {0}";

		internal static string ImportPhotosAndVideos => "Import photos and videos";
	}
}
