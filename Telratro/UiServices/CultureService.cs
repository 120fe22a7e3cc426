/*
 * Lists the cultures the app is localized for, switches the thread's culture and picks a startup
 * culture. Setting CurrentCulture also swaps the UI culture, the localized string culture and the
 * resources, then posts a CultureChangedEventArgs message so listeners can refresh.
 * PreferredCulture reads the saved language, or the OS UI culture when none is saved, and walks up
 * parent cultures until it finds one in the available list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using Telratro.Core;
using Telratro.Core.Messages;
using Telratro.Localization;
using Telratro.UITools.Markup;
using Telratro.Utils;
using Telratro.ViewModel;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    class CultureService : ICultureService
    {
        /// <summary>
        /// Built on first use and wrapped read-only, so the available cultures are enumerated only
        /// once.
        /// </summary>
        private readonly Lazy<IList<CultureInfo>> _availableCultures = new Lazy<IList<CultureInfo>>(() => LocalizationHelper.GetAvailableCultures().ToList().AsReadOnly());
        private readonly LazyService<ISettingsProvider> _settingsProvider = new LazyService<ISettingsProvider>();
        protected internal ISettingsProvider SettingsProvider { get { return _settingsProvider.Value; } }

        public IList<CultureInfo> AvailableCultures { get { return _availableCultures.Value; } }

        public CultureInfo CurrentCulture
        {
            get { return Thread.CurrentThread.CurrentCulture; }
            set
            {
                Thread.CurrentThread.CurrentCulture = value;
                // The refresh and the message run only when the UI culture differs, so assigning
                // the current culture again posts nothing.
                if (!Thread.CurrentThread.CurrentUICulture.Equals(value))
                {
                    Thread.CurrentThread.CurrentUICulture = value;

                    LocalizedStrings.Culture = value;
                    Resources.Invalidate();
                    Messenger.Default.Post(this, new CultureChangedEventArgs());
                }
            }
        }

        public ListChoice[] Languages
        {
            get { return AvailableCultures.OrderBy(c => c.NativeName).Select(c => new ListChoice(c, c.NativeName.Capitalize())).ToArray(); }
        }

        public CultureInfo PreferredCulture
        {
            get
            {
                var culture = SettingsProvider.Settings.Language.IsNullOrEmpty()
                                  ? CultureInfo.CurrentUICulture
                                  : CultureInfo.GetCultureInfo(SettingsProvider.Settings.Language);

                // Walks up parents, e.g. fr-CA to fr; reaching the invariant culture, whose Name
                // is empty, ends the loop, and English is then chosen.
                while (!AvailableCultures.Contains(culture) && !culture.Name.IsNullOrEmpty())
                {
                    culture = culture.Parent;
                }
                if (culture.Name.IsNullOrEmpty())
                {
                    culture = CultureInfo.GetCultureInfo("en");
                }
                return culture;
            }
        }
    }
}
