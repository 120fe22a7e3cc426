using System;

namespace Telratro.Core.Business
{
	/// <summary>
	/// A file or folder as the sync engine knows it: its server id and parent, its place under the
	/// sync folder, its metadata and hashes, and its sync state.
	/// </summary>
	public class SyncItem
	{
		/// <summary>
		/// The server's id; 0 while the server does not know the item.
		/// </summary>
		public long Id { get; set; }

		public long? ParentId { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Path under the sync folder; empty for the root.
		/// </summary>
		public string RelativePath { get; set; }

		public string MimeType { get; set; }

		public bool IsDirectory { get; set; }

		public bool IsSharedFolder { get; set; }

		public bool IsSharedFolderChild { get; set; }

		public bool IsWritableShare { get; set; }

		public long Size { get; set; }

		public DateTime ModificationDateUtc { get; set; }

		public byte[] MD5 { get; set; }

		public byte[] SHA1 { get; set; }

		public ItemState State { get; set; }

		// Columns of the SyncItem table under the names its statements use; Hash and WillNotify
		// belong to the first schema and are no longer used.
		public DateTime? ModifiedAt { get { return ModificationDateUtc; } set { ModificationDateUtc = value ?? default(DateTime); } }
		public bool IsShared => IsSharedFolder;
		public bool WillNotify => false;
		public int? Hash => null;

		/// <summary>
		/// A shallow copy: the hash arrays are shared, which is safe as they are replaced, never
		/// changed in place.
		/// </summary>
		public SyncItem Clone()
		{
			return (SyncItem) MemberwiseClone();
		}

		public override string ToString()
		{
			return RelativePath;
		}
	}
}
