using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Telratro.UITools.Converters
{
    /// <summary>
    /// Converts an index into the item of <see cref="Items"/> at that index, e.g. a step number
    /// into its image. An index out of range gives no value (UnsetValue).
    /// </summary>
    public class IndexConverter : IValueConverter
    {
        private readonly Collection<object> _items = new Collection<object>();

        public Collection<object> Items
        {
            get { return _items; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int))
            {
                return DependencyProperty.UnsetValue;
            }
            var index = (int)value;
            return index >= 0 && index < _items.Count ? _items[index] : DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
