using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace Telratro.UITools.Markup
{
    public static class Resources
    {
        /// <summary>
        /// Called after a culture switch: gives the open windows the current UI culture as their
        /// Language, which bindings format numbers and dates with, so that the values they read
        /// again for the new language are written in it.
        /// </summary>
        public static void Invalidate()
        {
            var application = Application.Current;
            if (application == null)
            {
                return;
            }
            var language = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
            foreach (Window window in application.Windows)
            {
                window.Language = language;
            }
        }
    }
}
