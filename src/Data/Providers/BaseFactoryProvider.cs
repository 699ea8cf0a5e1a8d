/*
 * Creates connections through ADO.NET's DbProviderFactories, using the invariant name a subclass
 * gives in FactoryName. The last connection is kept and reused for as long as it stays open.
 */
using System;
using System.Data;
using System.Data.Common;

namespace SolreNia.Data.Providers 
{
	/// <summary>
	/// Summary description for BaseFactoryProvider.
	/// </summary>
	public abstract class BaseFactoryProvider : BaseDatabaseProvider, IDisposable 
	{
		#region properties
		DbConnection _connection;
		#endregion

		#region overridables
		abstract protected string FactoryName { get; }
		#endregion

		#region connection support
		protected override IDbConnection CreateConnection() 
		{
			// An executer that disposes this connection closes it, so the next call opens a new
			// one. While it is open, every caller receives the same instance, so executers alive
			// at once share it.
			if( _connection != null && _connection.State == ConnectionState.Open ) 
			{
				return _connection;
			}
			_connection = CreateFactoryConnection();
			return _connection;
		}
		virtual protected DbConnection CreateFactoryConnection() 
		{
			DbProviderFactory factory = DbProviderFactories.GetFactory( FactoryName );
			_connection = factory.CreateConnection();
			_connection.ConnectionString = BuildConnectionString();
			_connection.Open();
			return _connection;
		}
		#endregion

		#region IDisposable Member
		public void Dispose() 
		{
			if( _connection != null ) 
			{
				if( _connection.State != ConnectionState.Closed ) 
				{
					_connection.Close();
				}
				_connection.Dispose();
				_connection = null;
			}
		}
		#endregion
	}
}
