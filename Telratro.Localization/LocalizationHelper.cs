using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

[assembly: NeutralResourcesLanguage("en")]

namespace Telratro.Localization
{
    /// <summary>
    /// Reads the texts of <see cref="LocalizedStrings"/> by key, for the keys the code builds at run time.
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// The text of <paramref name="key"/> in <see cref="LocalizedStrings.Culture"/> (the UI culture
        /// when unset), or null when there is no such key.
        /// </summary>
        public static string GetString(string key)
        {
            return LocalizedStrings.ResourceManager.GetString(key, LocalizedStrings.Culture);
        }

        /// <summary>
        /// The cultures the texts exist in: the neutral language (English), then each culture whose
        /// satellite assembly sits in a subfolder of this assembly's folder.
        /// </summary>
        public static IEnumerable<CultureInfo> GetAvailableCultures()
        {
            var assembly = typeof(LocalizationHelper).Assembly;
            var neutral = CultureInfo.GetCultureInfo(assembly.GetCustomAttribute<NeutralResourcesLanguageAttribute>().CultureName);
            var cultures = new List<CultureInfo> { neutral };

            var folder = Path.GetDirectoryName(assembly.Location);
            var satelliteName = assembly.GetName().Name + ".resources.dll";
            foreach (var subFolder in Directory.GetDirectories(folder))
            {
                if (!File.Exists(Path.Combine(subFolder, satelliteName)))
                    continue;
                CultureInfo culture;
                try
                {
                    culture = CultureInfo.GetCultureInfo(Path.GetFileName(subFolder));
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }
                if (!cultures.Contains(culture))
                    cultures.Add(culture);
            }
            return cultures;
        }
    }
}
