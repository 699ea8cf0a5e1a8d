// Stand-in for a SQL Server connection: the catalog (Initial Catalog=q) is the SQLite file <catalog>.db
// in the data folder, which is SQLSERVER_STANDIN_DATA or else ./data.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public sealed class SqlServerConnection : DbConnection
	{
		SqliteConnection _sqlite;
		string _connectionString = "";

		public static string DataFolder
		{
			get { return Environment.GetEnvironmentVariable( "SQLSERVER_STANDIN_DATA" ) ?? "data"; }
		}

		internal SqliteConnection Sqlite { get { return _sqlite; } }

		/// <summary>SET PARSEONLY ON holds for the connection, as a session setting does</summary>
		internal bool ParseOnly { get; set; }

		public override string ConnectionString { get { return _connectionString; } set { _connectionString = value ?? ""; } }
		public override string Database
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
				object catalog;
				return builder.TryGetValue( "Initial Catalog", out catalog ) ? (string)catalog : "q";
			}
		}
		public override string DataSource { get { return Path.Combine( DataFolder, Database + ".db" ); } }
		/// <summary>
		/// A fixed version here; SqlClient's SqlConnection reports the version of the server it is
		/// connected to.
		/// </summary>
		public override string ServerVersion { get { return "10.0"; } }
		public override ConnectionState State { get { return _sqlite == null ? ConnectionState.Closed : _sqlite.State; } }

		public override void Open()
		{
			Directory.CreateDirectory( DataFolder );
			_sqlite = new SqliteConnection( "Data Source=" + DataSource + ";Default Timeout=30" );
			_sqlite.Open();
			TSql.Prepare( _sqlite );
		}

		public override void Close()
		{
			if( _sqlite != null )
				_sqlite.Dispose();
			_sqlite = null;
		}

		/// <summary>
		/// Does nothing in this stub, so the connection stays on its catalog file; SqlClient's
		/// SqlConnection switches the current database instead.
		/// </summary>
		public override void ChangeDatabase( string databaseName )
		{
		}

		protected override DbTransaction BeginDbTransaction( IsolationLevel isolationLevel )
		{
			return _sqlite.BeginTransaction( isolationLevel );
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlServerCommand { Connection = this };
		}

		protected override void Dispose( bool disposing )
		{
			Close();
			base.Dispose( disposing );
		}
	}
}
