/*
 * Exposes the cultures the application offers, the current and preferred culture, and language
 * choices for selection lists.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Telratro.ViewModel.UiServices
{
    public interface ICultureService
    {
        IList<CultureInfo> AvailableCultures { get; }

        CultureInfo CurrentCulture { get; set; }

        ListChoice[] Languages { get; }

        CultureInfo PreferredCulture { get; }
    }
}
