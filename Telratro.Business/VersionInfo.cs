/// <summary>
/// Holds the product version string as a compile-time constant.
/// </summary>
internal class VersionInfo
{
    public const string Version = "5.1.1.0";
}
