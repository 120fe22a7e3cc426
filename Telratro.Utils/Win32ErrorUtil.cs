using System;
using System.ComponentModel;

namespace Telratro.Utils
{
    /// <summary>
    /// Reads the Win32 error code carried by an exception (a <see cref="Win32Exception"/>, or an
    /// HRESULT of the FACILITY_WIN32 form 0x8007xxxx as IO exceptions carry).
    /// </summary>
    public static class Win32ErrorUtil
    {
        private const int FacilityWin32 = 7;

        /// <summary>
        /// Tells whether the exception carries a Win32 error code.
        /// </summary>
        public static bool IsWin32Error(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }
            if (ex is Win32Exception)
            {
                return true;
            }
            var hr = ex.HResult;
            return ((hr >> 16) & 0x1FFF) == FacilityWin32 && hr < 0;
        }

        /// <summary>
        /// The Win32 error code the exception carries, or 0 when it carries none.
        /// </summary>
        public static int GetWin32ErrorForException(Exception ex)
        {
            var win32Exception = ex as Win32Exception;
            if (win32Exception != null)
            {
                return win32Exception.NativeErrorCode;
            }
            if (!IsWin32Error(ex))
            {
                return 0;
            }
            return ex.HResult & 0xFFFF;
        }

        /// <summary>
        /// The system's message text for a Win32 error code.
        /// </summary>
        public static string GetMessageForWin32Error(int error)
        {
            return new Win32Exception(error).Message;
        }
    }
}
