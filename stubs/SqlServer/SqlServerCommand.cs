// Stand-in for a SQL Server command: runs its T-SQL batch through TSql on the connection's SQLite file.
// It keeps the SqlParameter objects that the code builds in a SqlParameterCollection of its own.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace SqlServerStandIn
{
	public sealed class SqlServerCommand : DbCommand
	{
		readonly SqlParameterCollection _parameters = new SqlCommand().Parameters;

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		protected override DbConnection DbConnection { get; set; }
		protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
		protected override DbTransaction DbTransaction { get; set; }

		public override void Cancel()
		{
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SqlParameter();
		}

		TSql.Result Run()
		{
			return TSql.Run( (SqlServerConnection)DbConnection, CommandText, _parameters );
		}

		public override int ExecuteNonQuery()
		{
			return Run().RowsAffected;
		}

		public override object ExecuteScalar()
		{
			DataTable table = Run().Table;
			return table == null || table.Rows.Count == 0 ? null : table.Rows[0][0];
		}

		protected override DbDataReader ExecuteDbDataReader( CommandBehavior behavior )
		{
			return new SqlServerDataReader( Run().Table ?? new DataTable() );
		}
	}
}
