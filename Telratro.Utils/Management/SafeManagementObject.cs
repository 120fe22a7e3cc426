using System;
using System.Management;

namespace Telratro.Utils.Management
{
    /// <summary>
    /// Reads the properties of a WMI object, giving null for a property that is missing or cannot
    /// be read instead of throwing.
    /// </summary>
    public class SafeManagementObject
    {
        private readonly ManagementBaseObject _inner;

        public SafeManagementObject(ManagementBaseObject inner)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        /// <summary>
        /// The value of the property, or null.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                try
                {
                    return _inner[propertyName];
                }
                catch (ManagementException)
                {
                    return null;
                }
            }
        }
    }
}
