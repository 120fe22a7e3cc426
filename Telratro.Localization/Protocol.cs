namespace Telratro.Localization
{
    /// <summary>
    /// Aliased as Prt by EmailShareViewModel, which reads no member of it.
    /// </summary>
    public static class Protocol
    {
    }
}
