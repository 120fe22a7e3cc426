using System.Management;

namespace Telratro.Utils.Management
{
    public static class ManagementExtensions
    {
        /// <summary>
        /// Wraps the object so reading a property never throws; null stays null.
        /// </summary>
        public static SafeManagementObject Safe(this ManagementBaseObject obj)
        {
            return obj == null ? null : new SafeManagementObject(obj);
        }
    }
}
