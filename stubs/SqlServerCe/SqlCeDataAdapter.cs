// Stand-in for System.Data.SqlServerCe.SqlCeDataAdapter (SQL Server Compact, Windows-only):
// DbDataAdapter filling from the SqlCeCommand's reader (SQLite underneath).
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter() { }

        public new SqlCeCommand SelectCommand
        {
            get { return (SqlCeCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }
}
