namespace Telratro.Core
{
	/// <summary>
	/// Loads and saves the <see cref="Settings"/>; the connected-members methods keep one sync
	/// folder per account that used this machine.
	/// </summary>
	public interface ISettingsProvider
	{
		Settings Settings { get; }
		void ReloadSettings();
		void SaveSettings();
		string GetDefaultSyncDirectory();

		MemberSetting GetConnectedMembersInfo(long userId);
		MemberSetting SaveConnectedMembersInfo(long userId, string syncFolderPath);
		void UpdatePathOfConnectedMembersInfo(long userId, string newSyncPath);
		void DisableDirectoryOfConnectedMembersInfo(long userId);
		void EnableDirectoryOfConnectedMembersInfo(MemberSetting connectedMember);
		bool IsSyncPathTaken(long userId, string syncPath);
	}
}
