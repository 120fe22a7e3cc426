using System.Windows;

namespace Telratro.UITools.Controls
{
    /// <summary>
    /// Raised as <see cref="SmartListInput.ItemValidatingEvent"/> for the text typed before a
    /// separator: a handler that accepts it sets <see cref="IsValid"/> and the item to insert in
    /// <see cref="Value"/>.
    /// </summary>
    public class ListInputItemValidationEventArgs : RoutedEventArgs
    {
        public ListInputItemValidationEventArgs(string text)
            : base(SmartListInput.ItemValidatingEvent)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public bool IsValid { get; set; }

        public object Value { get; set; }
    }
}
