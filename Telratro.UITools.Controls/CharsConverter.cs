using System;
using System.ComponentModel;
using System.Globalization;

namespace Telratro.UITools.Controls
{
    /// <summary>
    /// Reads a char[] from a string, one element per character, as in XAML's Separators=";,".
    /// </summary>
    public class CharsConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            return text != null ? text.ToCharArray() : base.ConvertFrom(context, culture, value);
        }
    }
}
