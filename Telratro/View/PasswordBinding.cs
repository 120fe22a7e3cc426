/*
 * Mirrors a PasswordBox's text to an attached Password property and back. A value that arrives
 * through the binding reaches OnPasswordChanged, which writes it into the box. Typing raises
 * PasswordChanged, and the class handler copies the text into the attached property, but only on
 * boxes where that property is data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telratro.View
{
    /// <summary>
    /// A bindable password for a PasswordBox, whose own Password is no dependency property:
    /// view:PasswordBinding.Password="{Binding Password}" (two-way).
    /// </summary>
    public static class PasswordBinding
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBinding), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        /// <summary>
        /// The explicit static constructor runs on first use of a static member, such as
        /// PasswordProperty, so the class handler is registered before any box is bound.
        /// </summary>
        static PasswordBinding()
        {
            // Typing reaches the binding of every bound PasswordBox, whatever its first value was.
            EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent, new RoutedEventHandler(OnPasswordBoxChanged));
        }

        public static string GetPassword(DependencyObject element)
        {
            return (string)element.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject element, string value)
        {
            element.SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordBox)d;
            // A null from the source clears the box.
            var password = (string)e.NewValue ?? string.Empty;
            // Skipping equal values stops text that came from the box itself from being written
            // back into it.
            if (box.Password != password)
                box.Password = password;
        }

        private static void OnPasswordBoxChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            if (BindingOperations.IsDataBound(box, PasswordProperty))
                SetPassword(box, box.Password);
        }
    }
}
