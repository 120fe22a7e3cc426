using System;
using System.Reflection;

namespace Telratro.Utils.Reflection
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The member's attribute of type <typeparamref name="T"/>, or null when it has none.
        /// </summary>
        public static T GetAttribute<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(member, typeof(T), inherit);
        }
    }
}
