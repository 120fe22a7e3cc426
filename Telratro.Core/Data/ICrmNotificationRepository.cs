using Telratro.Core.Business;

namespace Telratro.Core.Data
{
	/// <summary>
	/// The CRM notifications already read, so that none is shown twice.
	/// </summary>
	public interface ICrmNotificationRepository
	{
		/// <summary>
		/// Null when the notification is not stored.
		/// </summary>
		CrmNotification GetById(int id);
		void Add(CrmNotification notification);
		void Clear();
	}
}
