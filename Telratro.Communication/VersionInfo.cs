/// <summary>
/// Holds the version string as a const, which is embedded into referencing code at compile time.
/// </summary>
internal class VersionInfo
{
	public const string Version = "5.1.1.0";
}
