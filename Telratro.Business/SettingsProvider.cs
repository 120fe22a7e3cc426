/*
 * Loads, caches and saves the application settings as an XML file in the app data folder, and
 * keeps the per-user records of connected members inside them. The Settings property loads lazily
 * through ReloadSettings, which falls back to defaults when the file is missing or unreadable and
 * then overlays values from the app config. Any change worth keeping is written back through
 * SaveSettings, and the member methods edit the cached object in place and save the whole file
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using Telratro.Core;
using Telratro.Core.FileSystem;
using static Telratro.Core.Services;
using Telratro.Utils;
using Environment = System.Environment;
using LongPath = Pri.LongPath;

namespace Telratro.Business
{
    public class SettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Holds the cached settings, which stay null until first loaded. The member methods read
        /// this field directly, so the settings must already be loaded before they are called.
        /// </summary>
        private Settings _settings;

        #region ISettingsProvider members

        public Settings Settings
        {
            get
            {
                if (_settings == null)
                    ReloadSettings();

                return _settings;
            }
        }

        public void ReloadSettings()
        {
            string filePath = SettingsFilePath;
            bool shouldSave = false;
            bool settingsFromAppConfig = false;
            IFileItem file = FileSystem.GetFile(filePath);
            if (file.Exists())
            {
                try
                {
                    using (var stream = file.OpenRead())
                    using (var reader = XmlReader.Create(stream))
                    {
                        _settings = (Settings) _serializer.Deserialize(reader);
                        // App config values are applied over what the file held; a true result
                        // means ServerUri or FeedbackEmail changed and the file must be saved.
                        settingsFromAppConfig = FillFromAppConfig(_settings);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // failed to deserialize the file; recreate settings file
                    _log.Error("Error loading settings, recreating", ex);
                    shouldSave = true;
                }
            }
            else
            {
                shouldSave = true;
            }

            // Defaults replace the cache only after a missing file or a deserialization failure;
            // other exceptions, such as errors on opening the file, propagate and leave the cache
            // unchanged.
            if (shouldSave)
                _settings = CreateDefaultSettings();

            if (shouldSave || settingsFromAppConfig)
                SaveSettings();
        }

        public string GetDefaultSyncDirectory()
        {
            string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return LongPath.Path.Combine(documentsFolder, SoftwareInfo.RootFolderName);
        }

        public void SaveSettings()
        {
            string filePath = SettingsFilePath;
            string directory = LongPath.Path.GetDirectoryName(filePath);
            if (directory != null)
                FileSystem.GetDirectory(directory).Create();

            var xmlWriterSettings = new XmlWriterSettings { Indent = true };
            // Saves from other threads (a logout raised by the server beside the user's own) wait
            // their turn instead of failing on the file that the first one holds open.
            lock (_serializer)
            using (var stream = FileSystem.GetFile(filePath).OpenWrite())
            {
                // Clears any existing content first, so a shorter document leaves no trailing
                // bytes of the previous file.
                stream.SetLength(0);
                using (var writer = XmlWriter.Create(stream, xmlWriterSettings))
                {
                    var ns = new XmlSerializerNamespaces();
                    // An empty prefix mapped to an empty namespace keeps the serializer from
                    // writing xsi and xsd declarations on the root element.
                    ns.Add("", "");
                    _serializer.Serialize(writer, Settings, ns);
                }
            }
        }

        public MemberSetting GetConnectedMembersInfo(long userId)
        {
            // The result is taken before the container is created, so it is null whenever the
            // settings had no ConnectedMembers; the empty container then lets
            // SaveConnectedMembersInfo add an entry right away.
            var result = _settings.ConnectedMembers?.Members?.Where(x => x.UserId == userId).FirstOrDefault();

            if (_settings.ConnectedMembers == null)
            {
                _settings.ConnectedMembers = new ConnectionSettings();
                _settings.ConnectedMembers.Members = new List<MemberSetting>();
            }

            return result;
        }

        public MemberSetting SaveConnectedMembersInfo(long userId, string syncFolderPath)
        {
            var connectedMember = GetConnectedMembersInfo(userId);

            if (connectedMember == null)
            {
                _settings.ConnectedMembers.Members.Add(new MemberSetting { UserId = userId });
                connectedMember = _settings.ConnectedMembers?.Members?.Where(x => x.UserId == userId).FirstOrDefault();
            }

            if (connectedMember != null)
            {
                connectedMember.DirectoryEnable = true;
                connectedMember.SyncPath = syncFolderPath;

                // Connecting a member also makes its folder the global SyncFolder, which the
                // rename and move actions combine paths with.
                _settings.SyncFolder = syncFolderPath;

                SaveSettings();
            }

            return connectedMember;
        }

        public void UpdatePathOfConnectedMembersInfo(long userId, string newSyncPath)
        {
            var existingConnectedMember = _settings.ConnectedMembers?.Members?.Where(x => x.UserId == userId).FirstOrDefault();

            // An unknown user is ignored and nothing is saved.
            if (existingConnectedMember != null)
            {
                existingConnectedMember.SyncPath = newSyncPath;

                SaveSettings();
            }
        }

        public void DisableDirectoryOfConnectedMembersInfo(long userId)
        {
            var existingConnectedMember = _settings.ConnectedMembers?.Members?.Where(x => x.UserId == userId).FirstOrDefault();

            if (existingConnectedMember != null)
            {
                existingConnectedMember.DirectoryEnable = false;

                SaveSettings();
            }
        }

        public void EnableDirectoryOfConnectedMembersInfo(MemberSetting connectedMember)
        {
            // The change reaches the file only when connectedMember is the instance stored in the
            // settings, as GetConnectedMembersInfo returns it.
            if (connectedMember != null)
            {
                connectedMember.DirectoryEnable = true;

                SaveSettings();
            }
        }

        public bool IsSyncPathTaken(long userId, string syncPath)
        {
            // Paths are compared with ordinal string equality, so "C:\Sync" and "c:\sync" count as
            // different, and the caller's own entry never counts as taken.
            return _settings.ConnectedMembers != null && _settings.ConnectedMembers.Members.Any(x => x.SyncPath == syncPath && x.UserId != userId);
        }
        #endregion

        private static Settings CreateDefaultSettings()
        {
            var settings = new Settings();
            FillFromAppConfig(settings);
            return settings;
        }

        private static bool FillFromAppConfig(Settings settings)
        {
            // The non-short-circuit | runs both setters even after the first one reports a change.
            // Only these two values decide whether the file is saved; the URLs and flags below are
            // overwritten on every load without marking a change.
            bool settingsChanged = false
            | SetSettingFromAppConfig(() => settings.ServerUri, "defaultServerUrl")
            | SetSettingFromAppConfig(() => settings.FeedbackEmail, "feedbackEmail");
            settings.NewAccountUrl = GetSettingFromAppConfig<string>("newAccountUrl");
            settings.ResetPasswordUrl = GetSettingFromAppConfig<string>("resetPasswordUrl");
            settings.MoreStorageUrl = GetSettingFromAppConfig<string>("moreStorageUrl");
            settings.MoreInfoUrl = GetSettingFromAppConfig<string>("moreInfoUrl");
            settings.HasVersionNotes = GetSettingFromAppConfig<bool>("hasVersionNotes", true);
            settings.CanSendToFriend = GetSettingFromAppConfig<bool>("canSendToFriend", true);

            var oauth = new OAuthSettings
            {
                AuthorizationUrl = GetSettingFromAppConfig<string>("oauth.authorizationUrl"),
                FinishUrl = GetSettingFromAppConfig<string>("oauth.finishUrl")
            };

            // OAuth is replaced only when both URLs are configured; otherwise the OAuth value the
            // settings already held stays as it was.
            if (!oauth.AuthorizationUrl.IsNullOrEmpty() && !oauth.FinishUrl.IsNullOrEmpty())
                settings.OAuth = oauth;

            return settingsChanged;
        }

        /// <summary>
        /// expr must be a lambda that reads one property, such as () =&gt; settings.ServerUri, or
        /// the casts fail. The object part is evaluated by compiling it, the property is read and
        /// compared with the config value by the default equality comparer, and it is set only when
        /// the two differ.
        /// </summary>
        private static bool SetSettingFromAppConfig<T>(Expression<Func<T>> expr, string configKey, T defaultValue = default(T))
        {
            var memberExpr = (MemberExpression) expr.Body;
            var sourceProp = (PropertyInfo) memberExpr.Member;

            var dest = Evaluate<Settings>(memberExpr.Expression);
            var newValue = GetSettingFromAppConfig(configKey, defaultValue);
            var currentValue = (T) sourceProp.GetValue(dest, null);
            if (!EqualityComparer<T>.Default.Equals(currentValue, newValue))
            {
                sourceProp.SetValue(dest, newValue, null);
                return true;
            }

            return false;
        }

        private static T Evaluate<T>(Expression expr)
        {
            LambdaExpression e = Expression.Lambda<Func<T>>(expr);
            Func<T> func = (Func<T>) e.Compile();
            return func();
        }

        private static T GetSettingFromAppConfig<T>(string name, T defaultValue = default(T))
        {
            string settingsValueString = ConfigurationManager.AppSettings[name];
            if (settingsValueString != null)
                settingsValueString = settingsValueString.Trim();

            // A string setting is returned exactly as read, so a missing key gives null, a blank
            // one gives "", and defaultValue is never used.
            if (typeof(T) == typeof(string))
                return (T) (object) settingsValueString;

            // Other types are converted from the trimmed text, so " true " gives true for a bool;
            // a blank or missing value gives defaultValue, and text that cannot be converted makes
            // Convert.ChangeType throw.
            if (!settingsValueString.IsNullOrEmpty())
                return (T) Convert.ChangeType(settingsValueString, typeof(T));

            return defaultValue;
        }

        private static string SettingsFilePath => LongPath.Path.Combine(SoftwareInfo.AppDataPath, "settings.xml");
        /// <summary>
        /// One static serializer serves every instance, so the lock SaveSettings takes on it also
        /// serializes saves across instances.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(Settings));

        private static readonly ILog _log = LogManager.GetLogger(typeof(SettingsProvider));
    }
}
