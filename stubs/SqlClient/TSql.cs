// Stand-in for SQL Server's client (System.Data.SqlClient): the T-SQL that the add-in sends is
// rewritten here into PostgreSQL, only for the forms that the add-in's SQL uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal static class TSql
    {
        const RegexOptions I = RegexOptions.IgnoreCase;

        /// <summary>
        /// Replaces every string literal by a marker (\u0001n\u0002) so that the rules below only see
        /// SQL code; N'..' loses its N. Returns the literals, quotes included.
        /// </summary>
        static string Mask(string sql, List<string> literals)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] != '\'') { sb.Append(sql[i]); continue; }
                int j = i + 1;
                while (j < sql.Length && !(sql[j] == '\'' && (j + 1 >= sql.Length || sql[j + 1] != '\''))) j += sql[j] == '\'' ? 2 : 1;
                if (sb.Length > 0 && char.ToUpperInvariant(sb[sb.Length - 1]) == 'N' && (sb.Length == 1 || !IsWord(sb[sb.Length - 2])))
                    sb.Length--;
                sb.Append('\u0001').Append(literals.Count).Append('\u0002');
                literals.Add(sql.Substring(i, Math.Min(j + 1, sql.Length) - i));
                i = j;
            }
            return sb.ToString();
        }

        static string Unmask(string sql, List<string> literals) =>
            Regex.Replace(sql, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);

        static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@';

        /// <summary>
        /// Takes "IF [NOT] EXISTS (query) BEGIN a END [ELSE [BEGIN] b [END] | ELSE b]" off the front of
        /// sql (PostgreSQL has no IF outside functions: the command runs the parts one after the
        /// other). An ELSE without BEGIN ends where the next IF starts. Rest is what follows.
        /// </summary>
        internal static bool SplitIf(string sql, out string condition, out bool negate, out string thenPart, out string elsePart, out string rest)
        {
            condition = thenPart = elsePart = null;
            rest = sql;
            var literals = new List<string>();
            string m = Mask(sql, literals);
            var head = Regex.Match(m, @"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", I);
            negate = head.Groups[1].Success;
            if (!head.Success) return false;
            int close = Closing(m, head.Length - 1);
            condition = Unmask(m.Substring(head.Length, close - head.Length), literals);
            m = m.Substring(close + 1);
            thenPart = Unmask(Block(ref m), literals);
            var els = Regex.Match(m, @"^\s*ELSE\b", I);
            if (els.Success)
            {
                m = m.Substring(els.Length);
                if (Regex.IsMatch(m, @"^\s*BEGIN\b", I))
                    elsePart = Unmask(Block(ref m), literals);
                else
                {
                    var next = Regex.Match(m, @"\bIF\s+(NOT\s+)?EXISTS\s*\(", I);
                    int end = next.Success ? next.Index : m.Length;
                    elsePart = Unmask(m.Substring(0, end), literals);
                    m = m.Substring(end);
                }
            }
            rest = Unmask(m, literals);
            return true;
        }

        /// <summary>Takes "BEGIN ... END" (CASE ... END nested inside) off the front of text.</summary>
        static string Block(ref string text)
        {
            var begin = Regex.Match(text, @"^\s*BEGIN\b", I);
            if (!begin.Success) throw new InvalidOperationException("IF without BEGIN: " + text);
            int depth = 1;
            foreach (Match w in Regex.Matches(text.Substring(begin.Length), @"\b(BEGIN|CASE|END)\b", I))
            {
                depth += w.Value.Equals("END", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                if (depth == 0)
                {
                    string body = text.Substring(begin.Length, w.Index);
                    text = text.Substring(begin.Length + w.Index + w.Length);
                    return body;
                }
            }
            throw new InvalidOperationException("BEGIN without END: " + text);
        }

        static int Closing(string text, int open)
        {
            int depth = 0;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')' && --depth == 0) return i;
            }
            throw new InvalidOperationException("Unbalanced parenthesis: " + text);
        }

        /// <summary>Rewrites one T-SQL text (no IF) into PostgreSQL.</summary>
        /// <param name="boolColumns">Lower-case names of the boolean columns of the database.</param>
        internal static string Translate(string sql, ICollection<string> boolColumns)
        {
            var literals = new List<string>();
            string m = Mask(sql, literals);

            // DECLARE @t table(..) INSERT .. OUTPUT INSERTED.x INTO @t VALUES (..); SELECT x FROM @t
            m = Regex.Replace(m, @"\bDECLARE\s+@\w+\s+table\s*\((?:[^()]|\([^()]*\))*\)", "", I);
            m = Regex.Replace(m, @"(\bOUTPUT\s+inserted\.\S+)\s+INTO\s+@\w+", "$1", I);
            m = Regex.Replace(m, @";\s*SELECT\s*\[?\w+\]?\s+FROM\s+@\w+\s*;?", "", I);
            // "; SELECT CAST(scope_identity() AS int)": its value is never read; ids are uuids
            m = Regex.Replace(m, @";?\s*SELECT\s+CAST\s*\(\s*scope_identity\s*\(\s*\)\s+AS\s+int\s*\)\s*;?", "", I);
            m = Regex.Replace(m, @"\[([^\]]*)\]", "$1");
            m = Regex.Replace(m, @"\b(\w+\.)?dbo\.", "", I);
            m = Regex.Replace(m, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", I);
            m = Regex.Replace(m, @"\bDELETE\s+(?!FROM\b)", "DELETE FROM ", I);
            m = Regex.Replace(m, @"\bISNULL\s*\(", "COALESCE(", I);
            m = Regex.Replace(m, @"\bGETDATE\s*\(\s*\)", "LOCALTIMESTAMP", I);
            m = Regex.Replace(m, @"\bDATALENGTH\s*\(", "octet_length(", I);
            // SQL Server's default collation compares without case
            m = Regex.Replace(m, @"\bLIKE\b", "ILIKE", I);
            // SQL Server counts in int, PostgreSQL in bigint
            m = Regex.Replace(m, @"\bCOUNT\s*\(\s*\*\s*\)", "CAST(COUNT(*) AS int)", I);
            m = Regex.Replace(m, @"\bINFORMATION_SCHEMA\.COLUMNS\b",
                "(SELECT (upper(left(column_name, 1)) || substr(column_name, 2)) COLLATE ci AS column_name, table_name::text COLLATE ci AS table_name " +
                "FROM information_schema.columns WHERE table_schema = current_schema()) AS columns", I);

            // statements written one after the other without ';'
            m = Regex.Replace(m, @"([^;\s(])(\s+)(?=INSERT\s+INTO\b)", "$1;$2", I);
            // ORDER BY after UNION names the result's columns, not the tables'
            var union = Regex.Match(m, @"\bUNION\b(?!.*\bUNION\b).*?\bORDER\s+BY\b", I | RegexOptions.Singleline);
            if (union.Success)
                m = m.Substring(0, union.Index + union.Length) + Regex.Replace(m.Substring(union.Index + union.Length), @"\b\w+\.(\w+)", "$1");

            // SELECT TOP (n) .. -> SELECT .. LIMIT n
            var top = Regex.Match(m, @"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s*", I);
            if (top.Success)
            {
                m = m.Remove(top.Index, top.Length).Insert(top.Index, "SELECT " + top.Groups[1].Value);
                int open = top.Index - 1, depth = 0;
                for (; open >= 0 && !(m[open] == '(' && depth == 0); open--)
                    depth += m[open] == ')' ? 1 : m[open] == '(' ? -1 : 0;
                m = open < 0 ? AtEnd(m, top.Index, " LIMIT " + top.Groups[2].Value) : m.Insert(Closing(m, open), " LIMIT " + top.Groups[2].Value);
            }
            // INSERT .. OUTPUT inserted.x VALUES (..) -> INSERT .. VALUES (..) RETURNING x
            Match output;
            while ((output = Regex.Match(m, @"\s*\bOUTPUT\s+inserted\.(\w+)", I)).Success)
                m = AtEnd(m.Remove(output.Index, output.Length), output.Index, " RETURNING " + output.Groups[1].Value);

            // bit columns compared with or set to 1/0
            m = Regex.Replace(m, @"(?<![\w.@])((?:\w+\.)?(\w+))(\s*(?:=|<>|!=)\s*)([01])(?![\w.])",
                x => boolColumns.Contains(x.Groups[2].Value.ToLowerInvariant()) ? x.Groups[1].Value + x.Groups[3].Value + (x.Groups[4].Value == "1" ? "true" : "false") : x.Value);
            m = Regex.Replace(m, @"(\bINSERT\s+INTO\s+[\w.]+\s*\()([^()]*)(\)\s*VALUES\s*\()([^()]*)\)", x =>
            {
                string[] cols = x.Groups[2].Value.Split(','), vals = x.Groups[4].Value.Split(',');
                for (int i = 0; i < cols.Length && cols.Length == vals.Length; i++)
                    if (boolColumns.Contains(cols[i].Trim().ToLowerInvariant()) && (vals[i].Trim() == "0" || vals[i].Trim() == "1"))
                        vals[i] = vals[i].Trim() == "1" ? " true" : " false";
                return x.Groups[1].Value + x.Groups[2].Value + x.Groups[3].Value + string.Join(",", vals) + ")";
            }, I);
            // a date or uuid compared with '' (SQL Server reads '' as 1900-01-01) is compared as text
            m = Regex.Replace(m, @"((?:\b(?:WHERE|AND|OR|ON|WHEN)\s+|\()\s*(?:\w+\.)?\w+)(\s*(?:=|<>|!=)\s*)(\u0001(\d+)\u0002)",
                x => literals[int.Parse(x.Groups[4].Value)] == "''" ? x.Groups[1].Value + "::text" + x.Groups[2].Value + x.Groups[3].Value : x.Value, I);

            return Unmask(m, literals);
        }

        /// <summary>Inserts text at the end of the statement that holds position pos (before its ';').</summary>
        static string AtEnd(string sql, int pos, string text)
        {
            int end = sql.IndexOf(';', pos);
            if (end < 0) end = sql.Length;
            while (end > pos && char.IsWhiteSpace(sql[end - 1])) end--;
            return sql.Insert(end, text);
        }
    }
}
