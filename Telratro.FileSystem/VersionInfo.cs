/// <summary>
/// Holds the version string as a compile-time constant for other code to read.
/// </summary>
internal class VersionInfo
{
    public const string Version = "5.1.1.0";
}
