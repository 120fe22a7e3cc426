namespace Telratro.Core
{
	/// <summary>
	/// Machine-level services: standby prevention while syncing and system information.
	/// </summary>
	public interface ISystemService
	{
		void PreventStandby();
		void AllowStandby();
		/// <summary>
		/// Reads one property of the first WMI object of the class; extraWqlClauses is appended
		/// to the query.
		/// </summary>
		string GetWmiField(string wmiClass, string property, string extraWqlClauses = null);
		string GetSystemInfo();
	}
}
