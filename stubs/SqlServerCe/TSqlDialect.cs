// Part of the SQL Server Compact stand-in (System.Data.SqlServerCe): adapts the T-SQL that SQL Server
// Compact takes to SQLite, leaving the callers' SQL as written. Adapted: IDENTITY(1,1) keys,
// nvarchar(MAX), text columns of a case-insensitive database (COLLATE NOCASE), SCOPE_IDENTITY(),
// GETUTCDATE(), "IF @@ROWCOUNT = 0 INSERT ...", OFFSET ... FETCH NEXT ..., RIGHT, LEN, + on strings,
// -- comments.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class TSqlDialect
    {
        private static readonly string[] StringFunctions = { "RIGHT", "LEFT", "LOWER", "UPPER", "SUBSTRING", "LTRIM", "RTRIM", "REPLACE" };
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public static string ToSqlite(string sql, DbParameterCollection parameters, bool caseSensitive)
        {
            var tokens = Tokenize(sql ?? string.Empty);
            sql = Emit(tokens, 0, tokens.Count, parameters);

            // This stub rewrites only the exact form bigint IDENTITY(1,1) PRIMARY KEY, unlike SQL
            // Server Compact, which accepts IDENTITY with any seed and increment on int or bigint
            // columns.
            sql = Regex.Replace(sql, @"\bbigint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", string.Empty, Options);
            // SQLite's NOCASE folds only ASCII letters, unlike SQL Server Compact's
            // case-insensitive collation, which also treats accented and other non-ASCII letters
            // of either case as equal.
            if (!caseSensitive && Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\s+TABLE\b", Options))
                sql = Regex.Replace(sql, @"\b(nvarchar|nchar|ntext)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", Options);
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Options);
            // In this stub GETUTCDATE() yields text with milliseconds, unlike SQL Server Compact,
            // which returns a datetime value.
            sql = Regex.Replace(sql, @"\bGETUTCDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now')", Options);
            // @@ROWCOUNT is the row count of the statement before, which is what changes() gives.
            sql = Regex.Replace(sql, @"\bIF\s+@@ROWCOUNT\s*=\s*0\s+(INSERT\s+INTO\s+\w+\s*\([^)]*\))\s*VALUES\s*\((.*)\)\s*(;|$)",
                                "$1 SELECT $2 WHERE changes() = 0;", Options);
            sql = Regex.Replace(sql, @"\bOFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY\b", "LIMIT $2 OFFSET $1", Options);
            return sql;
        }

        /// <summary>
        /// Splits into string literals, words, @parameters, runs of white space and single
        /// characters; -- comments become a line break.
        /// </summary>
        private static List<string> Tokenize(string sql)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < sql.Length)
            {
                int start = i;
                char c = sql[i];
                if (c == '\'')
                {
                    i++;
                    while (i < sql.Length && (sql[i] != '\'' || (i + 1 < sql.Length && sql[i + 1] == '\'' && ++i > 0)))
                        i++;
                    i = Math.Min(i + 1, sql.Length);
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                        i++;
                    tokens.Add("\n");
                    continue;
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i]))
                        i++;
                }
                else if (c == '@' || c == '_' || char.IsLetterOrDigit(c))
                {
                    i++;
                    while (i < sql.Length && (sql[i] == '@' || sql[i] == '_' || char.IsLetterOrDigit(sql[i])))
                        i++;
                }
                else
                {
                    i++;
                }
                tokens.Add(sql.Substring(start, i - start));
            }
            return tokens;
        }

        private static string Emit(List<string> tokens, int from, int to, DbParameterCollection parameters)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to; i++)
            {
                string token = tokens[i];
                int open = Next(tokens, i + 1, to);
                bool isLen = token.Equals("LEN", StringComparison.OrdinalIgnoreCase);
                if ((isLen || token.Equals("RIGHT", StringComparison.OrdinalIgnoreCase)) && open < to && tokens[open] == "(")
                {
                    int close = Match(tokens, open, to);
                    var args = Arguments(tokens, open + 1, close).Select(a => Emit(tokens, a.Item1, a.Item2, parameters)).ToList();
                    // LEN ignores trailing blanks; RIGHT(s, n) is the last n characters (all of s when n is larger).
                    sb.Append(isLen
                        ? "length(rtrim(" + args[0] + "))"
                        : "substr(" + args[0] + ", max(1, length(" + args[0] + ") - (" + args[1] + ") + 1))");
                    i = close;
                }
                else if (token == "+" && (IsString(tokens, Previous(tokens, i - 1, from), parameters, true) ||
                                          IsString(tokens, open < to ? open : -1, parameters, false)))
                {
                    // A + becomes || only when a neighbour is visibly text. In this stub two
                    // string columns joined by + keep the +, which SQLite treats as numeric
                    // addition, unlike SQL Server Compact, which concatenates them.
                    sb.Append("||");
                }
                else
                {
                    sb.Append(token);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Whether the operand next to a + is text: a literal, a parameter holding a string or a call
        /// of a string function (ending at index when left, starting there when right).
        /// </summary>
        private static bool IsString(List<string> tokens, int index, DbParameterCollection parameters, bool left)
        {
            if (index < 0)
                return false;
            string token = tokens[index];
            if (token.StartsWith("'"))
                return true;
            if (token.StartsWith("@") && !token.StartsWith("@@"))
                return parameters.Cast<DbParameter>().Any(p => p.ParameterName.TrimStart('@', ':', '$').Equals(token.Substring(1), StringComparison.OrdinalIgnoreCase) && p.Value is string);
            if (left && token == ")")
            {
                int depth = 0;
                for (int j = index; j >= 0; j--)
                {
                    depth += tokens[j] == ")" ? 1 : tokens[j] == "(" ? -1 : 0;
                    if (depth == 0)
                    {
                        int name = Previous(tokens, j - 1, 0);
                        return name >= 0 && StringFunctions.Contains(tokens[name], StringComparer.OrdinalIgnoreCase);
                    }
                }
            }
            return !left && StringFunctions.Contains(token, StringComparer.OrdinalIgnoreCase);
        }

        private static int Next(List<string> tokens, int i, int to)
        {
            while (i < to && string.IsNullOrWhiteSpace(tokens[i]))
                i++;
            return i;
        }

        private static int Previous(List<string> tokens, int i, int from)
        {
            while (i >= from && string.IsNullOrWhiteSpace(tokens[i]))
                i--;
            return i >= from ? i : -1;
        }

        private static int Match(List<string> tokens, int open, int to)
        {
            int depth = 0;
            for (int i = open; i < to; i++)
            {
                depth += tokens[i] == "(" ? 1 : tokens[i] == ")" ? -1 : 0;
                if (depth == 0)
                    return i;
            }
            throw new SqlCeException("Unbalanced parentheses in the command text.", 25501);
        }

        private static IEnumerable<Tuple<int, int>> Arguments(List<string> tokens, int from, int to)
        {
            int depth = 0, start = from;
            for (int i = from; i < to; i++)
            {
                depth += tokens[i] == "(" ? 1 : tokens[i] == ")" ? -1 : 0;
                if (depth == 0 && tokens[i] == ",")
                {
                    yield return Tuple.Create(start, i);
                    start = i + 1;
                }
            }
            yield return Tuple.Create(start, to);
        }
    }
}
