namespace Telratro.Core.Business
{
	/// <summary>
	/// How the account's files are encrypted: with a key the server keeps (Auto) or with the
	/// user's own pass phrase (Manual); None until the user chose. The names travel as JSON; the
	/// UI's names are aliases. When a value has several names, the converter (and ToString)
	/// writes the one its binary search over the names (sorted by value, in declaration order)
	/// lands on: declaring each alias group in the order below makes that Auto and Manual.
	/// </summary>
	public enum SecurityType
	{
		None = 0,

		AutoKey = Auto,
		Auto = 1,

		CustomKey = Manual,
		Manual = 2,
		E2E = Manual
	}
}
