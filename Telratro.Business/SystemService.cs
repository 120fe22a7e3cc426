/*
 * Wraps two Windows facilities for the rest of the program: the Win32 SetThreadExecutionState
 * call, which keeps the machine from sleeping and later releases that hold, and WMI queries. The
 * WMI side reads single properties and builds a plain-text machine report. GetSystemInfo builds
 * part of its report through GetWmiField, so it shares that method's rule of returning null
 * instead of failing on a WMI error.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using Telratro.Core;
using Telratro.Utils;
using Telratro.Utils.Management;

namespace Telratro.Business
{
    public class SystemService : ISystemService
    {
        /// <summary>
        /// Mirrors the Win32 execution-state flags, which are passed through to the API unchanged;
        /// only Continuous and SystemRequired are used here.
        /// </summary>
        [Flags]
        private enum ExecutionState : uint
        {
            None = 0,
            SystemRequired = 0x00000001,
            DisplayRequired = 0x00000002,
            UserPresent = 0x00000004,
            AwayModeRequired = 0x00000040,
            Continuous = 0x80000000
        }

        [DllImport("kernel32", EntryPoint = "SetThreadExecutionState")]
        private static extern ExecutionState SetThreadExecutionState(
            ExecutionState flags);

        public void PreventStandby()
        {
            // Continuous makes the request last on this thread until the next call, so the system
            // stays awake until AllowStandby runs.
            SetThreadExecutionState(ExecutionState.Continuous | ExecutionState.SystemRequired);
        }

        public void AllowStandby()
        {
            // Passing Continuous alone clears the earlier SystemRequired request, so the system
            // may sleep again.
            SetThreadExecutionState(ExecutionState.Continuous);
        }

        public string GetWmiField(string wmiClass, string property, string extraWqlClauses = null)
        {
            // ManagementException is swallowed so that a bad class or property name yields null;
            // other exceptions still reach the caller.
            try
            {
                // Builds, for example, "select Caption from Win32_OperatingSystem "; the trailing
                // space lets extraWqlClauses, such as a where clause, be appended directly.
                var wql = String.Format("select {0} from {1} ", property, wmiClass);
                if (!extraWqlClauses.IsNullOrEmpty())
                {
                    wql += extraWqlClauses;
                }
               
                using (var searcher = new ManagementObjectSearcher(wql))
                {
                    // Only the first result is read, because the loop returns on its first pass:
                    // the trimmed value, or null when the property is empty. An empty result set
                    // falls through to null.
                    foreach (var manObj in searcher.Get().Cast<ManagementObject>())
                    {
                        var obj = manObj.Properties[property].Value;
                        if (obj != null)
                            return Convert.ToString(obj).Trim();

                        return null;
                    }
                }
            }
            catch (ManagementException)
            {
            }

            return null;
        }

        public string GetSystemInfo()
        {
            var sb = new StringBuilder();
            using (var q = new ManagementClass("Win32_ComputerSystem"))
            {
                var system = q.GetInstances().Cast<ManagementObject>().FirstOrDefault().Safe();
                if (system != null)
                {
                    sb.AppendLineFormat("Computer: {0} ({1})", system["Model"], system["Manufacturer"]);
                    sb.AppendLineFormat("Machine name: {0}", system["Name"]);
                    sb.AppendLineFormat("Domain: {0}", system["Domain"]);
                    sb.AppendLineFormat("Workgroup: {0}", system["Workgroup"]);
                    sb.AppendLineFormat("Username: {0}", system["Username"]);
                }
            }

            sb.AppendLineFormat("OS: {0} ({1})", GetWmiField("Win32_OperatingSystem", "Caption"),
                Environment.OSVersion.VersionString);

            using (var mc = new ManagementClass("Win32_Processor"))
            {
                int i = 0;
                foreach (var cpuItem in mc.GetInstances())
                {
                    var cpu = cpuItem.Safe();
                    // The counter is pre-incremented, so processors are numbered from 1.
                    sb.AppendLineFormat("CPU {0}: {1} ({2})", ++i, cpu["Name"], cpu["Caption"]);
                }
            }


            sb.AppendLineFormat("Physical memory: {0}", GetWmiField("Win32_ComputerSystem", "TotalPhysicalMemory"));

            return sb.ToString();
        }
    }
}
