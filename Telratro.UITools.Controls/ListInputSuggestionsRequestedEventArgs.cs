using System.Collections;
using System.Windows;

namespace Telratro.UITools.Controls
{
    /// <summary>
    /// Raised as <see cref="SmartListInput.SuggestionsRequestedEvent"/> for the text being typed: a
    /// handler puts the items to offer in <see cref="Suggestions"/>.
    /// </summary>
    public class ListInputSuggestionsRequestedEventArgs : RoutedEventArgs
    {
        public ListInputSuggestionsRequestedEventArgs(string text)
            : base(SmartListInput.SuggestionsRequestedEvent)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public IList Suggestions { get; set; }
    }
}
