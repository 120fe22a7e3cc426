using System;
using System.Linq;
using Telratro.Localization;

namespace Telratro.ViewModel
{
    /// <summary>
    /// Value and display text pair for binding enum values to choice lists.
    /// </summary>
    public class ListChoice
    {
        private readonly object _value;
        private readonly string _text;

        public ListChoice(object value, string text)
        {
            _value = value;
            _text = text;
        }

        public object Value
        {
            get { return _value; }
        }

        public string Text
        {
            get { return _text; }
        }

        /// <summary>
        /// Each member's text comes from the resource "EnumType_Member"; if a resource is missing,
        /// the key is shown in brackets, e.g. "[Color_Red]".
        /// </summary>
        public static ListChoice[] GetChoicesForEnum<TEnum>(bool sortByText = false, bool prependEmpty = false)
        {
            var choices = from n in Enum.GetNames(typeof(TEnum))
                          let value = (TEnum)Enum.Parse(typeof(TEnum), n)
                          let resourceKey = string.Format("{0}_{1}", typeof(TEnum).Name, n)
                          let text = LocalizationHelper.GetString(resourceKey) ?? string.Format("[{0}]", resourceKey)
                          select new ListChoice(value, text);
            if (sortByText)
                choices = choices.OrderBy(lc => lc.Text);
            if (prependEmpty)
                choices = new[] { new ListChoice(null, string.Empty) }.Concat(choices);
            return choices.ToArray();
        }
    }
}
