// Part of the stand-in for System.Data.SqlServerCe (SQL Server Compact, Windows-only): takes the
// T-SQL forms SQL CE accepts and hands SQLite what it needs to do the same.
//  - IDENTITY columns become INTEGER PRIMARY KEY AUTOINCREMENT; text columns compare without case
//    (COLLATE NOCASE), as under SQL CE's default collation.
//  - ALTER TABLE ... ALTER COLUMN rebuilds the table with the new column definition.
//  - INFORMATION_SCHEMA.TABLES / COLUMNS become subqueries over sqlite_master.
//  - DATEADD(unit, n, date) becomes strftime with a modifier.
// Square-bracket names and ALTER TABLE ... ADD ... DEFAULT are taken by SQLite as written.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeTranslator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex Ddl = new Regex(@"^\s*(CREATE\s+TABLE|ALTER\s+TABLE)\b", Options);
        private static readonly Regex Identity = new Regex(@"\b(int|integer|bigint)\s+identity\b(\s*\(\s*\d+\s*,\s*\d+\s*\))?", Options);
        private static readonly Regex TextType = new Regex(@"\b(nvarchar|varchar|nchar|char|ntext|text)\b(\s*\(\s*\d+\s*\))?", Options);
        private static readonly Regex AlterColumnStatement = new Regex(@"^\s*ALTER\s+TABLE\s+(\S+)\s+ALTER\s+COLUMN\s+(\S+)\s+(.+?)\s*;?\s*$", Options);
        private static readonly Regex InformationSchemaColumns = new Regex(@"INFORMATION_SCHEMA\s*\.\s*COLUMNS\b", Options);
        private static readonly Regex InformationSchemaTables = new Regex(@"INFORMATION_SCHEMA\s*\.\s*TABLES\b", Options);
        private static readonly Regex DateAdd = new Regex(@"DATEADD\s*\(\s*(\w+)\s*,\s*([^,]+?)\s*,\s*([^)]+?)\s*\)", Options);
        private static readonly Regex Insert = new Regex(@"INSERT\s+INTO\s+([\w\[\]""]+)\s*\(([^)]*)\)\s*VALUES\s*\(([^)]*)\)", Options);
        private static readonly Regex StatementTable = new Regex(@"\b(?:UPDATE|FROM|INTO)\s+([\w\[\]""]+)", Options);

        /// <summary>
        /// Only five of SQL CE's COLUMNS fields are given, and DATA_TYPE is the type as declared,
        /// length included: nvarchar(50) stays nvarchar(50), where SQL CE gives nvarchar and puts
        /// the 50 in CHARACTER_MAXIMUM_LENGTH.
        /// </summary>
        private const string ColumnsView = "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, "
            + "p.type AS DATA_TYPE, CASE p.\"notnull\" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE "
            + "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%')";
        private const string TablesView = "(SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master "
            + "WHERE type = 'table' AND name NOT LIKE 'sqlite%')";

        public static string Translate(string sql)
        {
            if (Ddl.IsMatch(sql))
                sql = TranslateDefinition(sql);
            sql = InformationSchemaColumns.Replace(sql, ColumnsView);
            sql = InformationSchemaTables.Replace(sql, TablesView);
            // The result is text of the form yyyy-mm-dd hh:mm:ss.fff, not the datetime value that
            // SQL CE's DATEADD returns.
            sql = DateAdd.Replace(sql, m => string.Format("strftime('%Y-%m-%d %H:%M:%f', {0}, ({1}) || ' {2}')",
                m.Groups[3].Value, m.Groups[2].Value, DateUnit(m.Groups[1].Value)));
            return sql;
        }

        private static string TranslateDefinition(string sql)
        {
            // The seed and increment of IDENTITY(seed, increment) are dropped: SQLite's
            // AUTOINCREMENT gives each new row one more than the largest key used so far, starting
            // at 1, while SQL CE starts at the seed and steps by the increment.
            sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
            return TextType.Replace(sql, "$0 COLLATE NOCASE");
        }

        private static string DateUnit(string unit)
        {
            switch (unit.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "years";
                case "month": case "mm": case "m": return "months";
                case "day": case "dd": case "d": return "days";
                case "hour": case "hh": return "hours";
                case "minute": case "mi": case "n": return "minutes";
                case "second": case "ss": case "s": return "seconds";
            }
            // Other dateparts that SQL CE's DATEADD accepts, such as quarter, week or millisecond,
            // are refused here with an error.
            throw new SqlCeException("DATEADD: unsupported datepart " + unit);
        }

        public static bool IsAlterColumn(string sql)
        {
            return sql != null && AlterColumnStatement.IsMatch(sql);
        }

        /// <summary>
        /// SQLite has no ALTER COLUMN: the table is made again with the column's new definition,
        /// keeping the column order and the rows (which must fit the new definition, as in SQL CE).
        /// </summary>
        public static int AlterColumn(SqliteConnection connection, string sql)
        {
            Match m = AlterColumnStatement.Match(sql);
            string table = Unquote(m.Groups[1].Value);
            string column = Unquote(m.Groups[2].Value);
            string create = Convert.ToString(Scalar(connection,
                "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE", table, null));
            if (create == "")
                throw new SqlCeException(string.Format("The specified table does not exist. [ {0} ]", table));
            int open = create.IndexOf('(');
            int close = create.LastIndexOf(')');
            List<string> definitions = SplitColumns(create.Substring(open + 1, close - open - 1));
            int index = definitions.FindIndex(d => Unquote(d.Trim().Split(new char[] { ' ', '\t', '\n', '\r' })[0]).Equals(column, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new SqlCeException(string.Format("The column name is not valid. [ Column name = {0} ]", column));
            definitions[index] = column + " " + TranslateDefinition(m.Groups[3].Value);
            string work = table + "_alter_column";
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                Execute(connection, "CREATE TABLE " + work + " (" + string.Join(", ", definitions) + ")");
                Execute(connection, "INSERT INTO " + work + " SELECT * FROM " + table);
                Execute(connection, "DROP TABLE " + table);
                Execute(connection, "ALTER TABLE " + work + " RENAME TO " + table);
                transaction.Commit();
            }
            return 0;
        }

        /// <summary>
        /// Whether the parameter is given to a bit column: in INSERT INTO t(columns) VALUES(...),
        /// or as "column = @parameter" in a statement on one table.
        /// </summary>
        public static bool IsBitParameter(SqliteConnection connection, string sql, string parameter)
        {
            string table = null;
            string column = null;
            Match insert = Insert.Match(sql);
            if (insert.Success)
            {
                string[] columns = insert.Groups[2].Value.Split(',');
                string[] values = insert.Groups[3].Value.Split(',');
                for (int i = 0; i < values.Length && i < columns.Length; i++)
                {
                    if (values[i].Trim().Equals(parameter, StringComparison.OrdinalIgnoreCase))
                    {
                        table = insert.Groups[1].Value;
                        column = columns[i].Trim();
                    }
                }
            }
            if (column == null)
            {
                Match statement = StatementTable.Match(sql);
                Match assignment = Regex.Match(sql, @"([\w\[\]""]+)\s*=\s*" + Regex.Escape(parameter) + @"(?!\w)", RegexOptions.IgnoreCase);
                if (!statement.Success || !assignment.Success)
                    return false;
                table = statement.Groups[1].Value;
                column = assignment.Groups[1].Value;
            }
            string type = Convert.ToString(Scalar(connection,
                "SELECT type FROM pragma_table_info(@t) WHERE name = @c COLLATE NOCASE", Unquote(table), Unquote(column)));
            return type.StartsWith("bit", StringComparison.OrdinalIgnoreCase);
        }

        private static List<string> SplitColumns(string text)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start).Trim());
            return parts;
        }

        private static string Unquote(string name)
        {
            return name.Trim().Trim('[', ']', '"', '`');
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static object Scalar(SqliteConnection connection, string sql, string t, string c)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(new SqliteParameter("@t", t));
                if (c != null) command.Parameters.Add(new SqliteParameter("@c", c));
                return command.ExecuteScalar();
            }
        }
    }
}
