// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): an OData query on a
// local table, as far as the app writes them: "$filter=<Column> eq '<text>'" terms joined by "and".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.WindowsAzure.MobileServices.Query
{
    public sealed class MobileServiceTableQueryDescription
    {
        private readonly List<string> columns = new List<string>();

        private MobileServiceTableQueryDescription(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }

        internal Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public static MobileServiceTableQueryDescription Parse(string tableName, string query)
        {
            var description = new MobileServiceTableQueryDescription(tableName);
            // Only a query made of a single $filter option matches; options the real parser also
            // reads, such as $orderby or $top, stay inside the last term and make it throw.
            var filter = Regex.Match(query ?? "", @"^\??\$filter=(.*)$");
            foreach (var term in filter.Success ? Regex.Split(Uri.UnescapeDataString(filter.Groups[1].Value), @"\s+and\s+") : new string[0])
            {
                var match = Regex.Match(term.Trim().Trim('(', ')'), @"^(\w+)\s+eq\s+'((?:[^']|'')*)'$");
                if (!match.Success)
                {
                    throw new NotSupportedException($"Query '{term}' is not supported by this stand-in.");
                }
                description.Parameters["@q" + description.columns.Count] = match.Groups[2].Value.Replace("''", "'");
                description.columns.Add(match.Groups[1].Value);
            }
            return description;
        }

        internal string ToSqlWhere(IDictionary<string, SQLiteStore.MobileServiceSQLiteStore.ColumnType> definedColumns)
        {
            var unknown = columns.FirstOrDefault(c => !definedColumns.ContainsKey(c));
            if (unknown != null)
            {
                throw new InvalidOperationException($"Column '{unknown}' is not defined on table '{TableName}'.");
            }
            return columns.Count == 0 ? "" : " WHERE " + string.Join(" AND ", columns.Select((c, i) => $"[{c}] = @q{i}"));
        }
    }
}
