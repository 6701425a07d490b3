// Stand-in for Microsoft SQL Server: turns the T-SQL forms the data providers send (TOP n, ISNULL,
// database- and schema-qualified table names) into SQLite's.
using System.Text.RegularExpressions;

namespace SqlServer;

public static class SqlRewriter
{
    private static readonly Regex Parts = new(
        @"'(?:[^']|'')*'|\bISNULL\s*\(|(?:(?:\[[^\]]*\]|\w+)\s*\.\s*)+(?<last>\[[^\]]*\]|\w+)",
        RegexOptions.IgnoreCase);

    private static readonly Regex Top = new(@"\bSELECT\s+TOP\s*(?:\(\s*(?<n>\d+)\s*\)|(?<n>\d+))", RegexOptions.IgnoreCase);

    /// <summary>
    /// A dotted name keeps only its last part when that part is a table, so alias.column stays.
    /// </summary>
    public static string Rewrite(string sql, ISet<string> tables)
    {
        sql = Parts.Replace(sql, m =>
        {
            if (m.Value.StartsWith('\''))
                return m.Value;
            if (!m.Groups["last"].Success)
                return "IFNULL(";
            var last = m.Groups["last"].Value;
            return tables.Contains(last.Trim('[', ']')) ? last : m.Value;
        });

        // SELECT TOP n ... becomes SELECT ... LIMIT n at the end of the same query level.
        for (var m = Top.Match(sql); m.Success; m = Top.Match(sql))
        {
            var end = m.Index + m.Length;
            var depth = 0;
            var i = end;
            for (; i < sql.Length; i++)
            {
                if (sql[i] == '\'')
                    i = sql.IndexOf('\'', i + 1) is var close and >= 0 ? close : sql.Length;
                else if (sql[i] == '(')
                    depth++;
                else if (sql[i] == ')' && depth-- == 0)
                    break;
            }
            i = Math.Min(i, sql.Length);
            var limit = $" LIMIT {m.Groups["n"].Value} ";
            sql = sql[..m.Index] + "SELECT" + sql[end..i].TrimEnd().TrimEnd(';') + limit + sql[i..];
        }
        return sql;
    }
}
