using System;

namespace Telratro.Utils
{
    public static class VersionExtensions
    {
        /// <summary>
        /// Writes at least <paramref name="minFieldCount"/> fields of the version and drops the
        /// trailing zero fields beyond them (1.2.0.0 gives "1.2", 1.2.3.0 gives "1.2.3").
        /// </summary>
        public static string ToShortString(this Version version, int minFieldCount)
        {
            var fields = new[] { version.Major, version.Minor, version.Build, version.Revision };
            int count = 4;
            while (count > minFieldCount && fields[count - 1] <= 0)
            {
                count--;
            }
            return version.ToString(Math.Max(1, Math.Min(count, FieldCount(version))));
        }

        private static int FieldCount(Version version)
        {
            return version.Revision >= 0 ? 4 : version.Build >= 0 ? 3 : 2;
        }
    }
}
