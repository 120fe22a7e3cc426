using System.Text;

namespace Telratro.Utils
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the formatted text followed by a line terminator.
        /// </summary>
        public static StringBuilder AppendLineFormat(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendFormat(format, args).AppendLine();
        }
    }
}
