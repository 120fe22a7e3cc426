using System;

namespace Telratro.Utils.Reflection
{
    /// <summary>
    /// Marks a property whose value depends on another property: a change notification for
    /// <see cref="PropertyName"/> concerns the marked property too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependentAttribute : Attribute
    {
        public DependentAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// The property the marked one depends on.
        /// </summary>
        public string PropertyName { get; }
    }
}
