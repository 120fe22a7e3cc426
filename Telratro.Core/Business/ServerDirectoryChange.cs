namespace Telratro.Core.Business
{
	/// <summary>
	/// A server folder whose contents changed: Id is the change's id, ItemId the folder's.
	/// ActionCount counts the sync actions still pending for the change; Recurse asks for the whole
	/// subtree to be rescanned.
	/// </summary>
	public class ServerDirectoryChange
	{
		public long Id { get; set; }

		public long ItemId { get; set; }

		public string Path { get; set; }

		public int ActionCount { get; set; }

		public bool Recurse { get; set; }

		// The table's key column.
		public string RelativePath { get { return Path; } set { Path = value; } }
	}
}
