namespace Telratro.Core.Business
{
	/// <summary>
	/// How the account's files are encrypted: with a key the server keeps (Auto) or with the
	/// user's own pass phrase (Manual); None until the user chose. The names travel as JSON.
	/// </summary>
	public enum SecurityType
	{
		None = 0,
		Auto = 1,
		Manual = 2
	}
}
