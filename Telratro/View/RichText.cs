using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Telratro.View
{
    /// <summary>
    /// Fills a TextBlock from text holding XAML inline markup (LineBreak, Hyperlink Name="...", Bold),
    /// as MessageBoxViewModel.Text and LoginViewModel.StatusMessage are written. Text that is not
    /// such markup is shown as it is.
    /// </summary>
    public static class RichText
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(RichText), new PropertyMetadata(null, OnTextChanged));

        public static string GetText(DependencyObject element)
        {
            return (string)element.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject element, string value)
        {
            element.SetValue(TextProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlock)d;
            var text = (string)e.NewValue;
            textBlock.Inlines.Clear();
            if (string.IsNullOrEmpty(text))
                return;
            Inline inline;
            try
            {
                inline = (Span)XamlReader.Parse("<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + text + "</Span>");
            }
            catch (XamlParseException)
            {
                inline = new Run(text);
            }
            textBlock.Inlines.Add(inline);
        }
    }
}
