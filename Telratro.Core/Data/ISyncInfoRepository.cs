/*
 * Declares reading, writing and resetting one SyncInfo value.
 */
using Telratro.Core.Business;

namespace Telratro.Core.Data
{
	public interface ISyncInfoRepository
	{
		SyncInfo GetInfo(  );
		void SetInfo( SyncInfo info );
		void Reset();
	}
}
