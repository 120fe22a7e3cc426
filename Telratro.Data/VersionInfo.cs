/// <summary>
/// A version string kept as a compile-time constant.
/// </summary>
internal class VersionInfo
{
	public const string Version = "5.1.1.0";
}
