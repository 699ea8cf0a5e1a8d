// Part of the SQL Server stand-in: runs a T-SQL batch on SQLite. It splits the batch into statements,
// runs IF/ELSE and BEGIN..END itself and rewrites the T-SQL forms that Core sends (three-part and
// bracketed names, sys.* catalog views, OBJECT_ID, GETDATE, NEWID, NVARCHAR(MAX), COLLATE,
// ALTER TABLE ADD with a NEWID() default, DROP INDEX .. ON, OPENROWSET(BULK ..), SET PARSEONLY, DECLARE/SET of
// variables, SELECT .. INTO, DEFAULT in VALUES) and serves the assembly's own table-valued functions.
// A schema s of catalog q becomes the table name prefix "s.": q.Repository.Rules is "Repository.Rules".
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Server;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public static class TSql
	{
		public sealed class Result
		{
			public DataTable Table;
			public int RowsAffected = -1;
		}

		sealed class Tok
		{
			public readonly string Kind, Text;
			public Tok( string kind, string text ) { Kind = kind; Text = text; }
			public string Up { get { return Kind == "w" ? Text.ToUpperInvariant() : null; } }
			public bool Is( string text ) { return Kind == "p" ? Text == text : Up == text; }
		}

		sealed class Context
		{
			public SqlServerConnection Owner;
			public SqliteConnection Connection;
			public Dictionary<string, object> Variables = new Dictionary<string, object>( StringComparer.OrdinalIgnoreCase );
			public List<SqliteParameter> Extra = new List<SqliteParameter>();
			public Result Result = new Result();
		}

		static readonly Regex Lexer = new Regex( @"\s+|--[^\n]*|/\*[\s\S]*?\*/|(?<s>N?'(?:[^']|'')*')|(?<q>\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*"")|(?<v>@@?\w+)|(?<n>\d+(?:\.\d+)?(?:[eE][-+]?\d+)?)|(?<w>[#\w$]+)|(?<p><>|!=|<=|>=|\|\||.)" );
		static readonly string[] Kinds = { "s", "q", "v", "n", "w", "p" };
		static readonly HashSet<string> Starts = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "IF", "ELSE", "BEGIN", "END", "USE", "DECLARE", "SET", "EXEC", "EXECUTE", "DISABLE", "ENABLE" };
		static readonly HashSet<string> Keywords = new HashSet<string> { "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "ON", "SET", "EXCEPT", "INTERSECT", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "FULL", "AS", "SELECT", "VALUES", "FROM", "WITH" };
		static readonly Dictionary<string, string> TextTypes = new Dictionary<string, string> { { "NVARCHAR", "TEXT" }, { "VARCHAR", "TEXT" }, { "NTEXT", "TEXT" }, { "SYSNAME", "TEXT" }, { "UNIQUEIDENTIFIER", "TEXT" }, { "SQL_VARIANT", "" }, { "VARBINARY", "BLOB" }, { "IMAGE", "BLOB" } };

		/// <summary>T-SQL's NEWID() as SQLite function: a new uniqueidentifier in its text form</summary>
		[SqliteFunction( Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar )]
		public sealed class NewId : SqliteFunction
		{
			public override object Invoke( object[] args )
			{
				// SQL Server's NEWID() returns a uniqueidentifier value; this returns upper-case
				// text, so the ids are compared and sorted as strings.
				return Guid.NewGuid().ToString().ToUpperInvariant();
			}
		}

		/// <summary>SQL Server's case-insensitive collation: compares by the culture, ignoring case, also beyond A-Z</summary>
		[SqliteFunction( Name = "CI", FuncType = FunctionType.Collation )]
		public sealed class CaseInsensitive : SqliteFunction
		{
			public override int Compare( string param1, string param2 )
			{
				return string.Compare( param1, param2, StringComparison.CurrentCultureIgnoreCase );
			}
		}

		static TSql()
		{
			SqliteFunction.RegisterFunction( typeof( NewId ) );
			SqliteFunction.RegisterFunction( typeof( CaseInsensitive ) );
		}

		/// <summary>Creates the sys.* catalog views that Core's statements probe, for one connection</summary>
		public static void Prepare( SqliteConnection connection )
		{
			// In these views object_id is the object's name as text, whereas SQL Server's
			// object_id is an int; OBJECT_ID below gives the same name, so the two still match.
			Execute( connection,
				"CREATE TEMP VIEW \"sys.objects\" AS SELECT name COLLATE CI AS name, name COLLATE CI AS object_id, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END AS type FROM main.sqlite_master WHERE type IN ('table','view','trigger');" +
				"CREATE TEMP VIEW \"sys.columns\" AS SELECT m.name COLLATE CI AS object_id, c.name COLLATE CI AS name FROM main.sqlite_master m, pragma_table_info(m.name) c WHERE m.type IN ('table','view');" +
				"CREATE TEMP VIEW \"sys.indexes\" AS SELECT name COLLATE CI AS name, tbl_name COLLATE CI AS object_id FROM main.sqlite_master WHERE type = 'index';" +
				"CREATE TEMP VIEW \"sys.triggers\" AS SELECT name COLLATE CI AS name, name COLLATE CI AS object_id FROM main.sqlite_master WHERE type = 'trigger';" );
		}

		/// <summary>Runs a batch; its @variables start with the parameters' values and hand on to the output parameters</summary>
		public static Result Run( SqlServerConnection connection, string sql, SqlParameterCollection parameters )
		{
			Context context = new Context { Owner = connection, Connection = connection.Sqlite };
			foreach( SqlParameter p in parameters )
				context.Variables[p.ParameterName] = p.Value ?? DBNull.Value;
			List<List<Tok>> statements = Split( Lex( sql ) );
			for( int i = 0; i < statements.Count; )
				Unit( context, statements, ref i, true );
			foreach( SqlParameter p in parameters )
				if( p.Direction != ParameterDirection.Input && !( context.Variables[p.ParameterName] is DBNull ) )
					p.Value = p.SqlDbType == SqlDbType.Bit ? Convert.ToBoolean( context.Variables[p.ParameterName] ) : context.Variables[p.ParameterName];
			return context.Result;
		}

		static List<Tok> Lex( string sql )
		{
			List<Tok> tokens = new List<Tok>();
			foreach( Match m in Lexer.Matches( sql ) )
				foreach( string kind in Kinds )
					if( m.Groups[kind].Success )
					{
						tokens.Add( new Tok( kind, m.Value ) );
						break;
					}
			return tokens;
		}

		/// <summary>Splits a batch at ';' and where a new statement begins without one</summary>
		static List<List<Tok>> Split( List<Tok> tokens )
		{
			List<List<Tok>> statements = new List<List<Tok>>();
			List<Tok> current = new List<Tok>();
			int depth = 0, cases = 0;
			foreach( Tok t in tokens )
			{
				depth += t.Is( "(" ) ? 1 : t.Is( ")" ) ? -1 : 0;
				if( depth == 0 && t.Is( ";" ) )
				{
					Flush( statements, ref current );
					continue;
				}
				if( t.Is( "CASE" ) )
					cases++;
				else if( t.Is( "END" ) && cases > 0 )
					cases--;
				else if( depth == 0 && cases == 0 && Starts.Contains( t.Up ?? "" ) && current.Count > 0 && StartsStatement( current, t.Up ) )
					Flush( statements, ref current );
				current.Add( t );
			}
			Flush( statements, ref current );
			return statements;
		}

		static bool StartsStatement( List<Tok> current, string word )
		{
			string first = current[0].Up;
			Tok last = current[current.Count - 1];
			if( first == "CREATE" && current.Count > 1 && current[1].Is( "TRIGGER" ) )
				return false;
			if( word == "SELECT" )
				return !( first == "WITH" || last.Is( "UNION" ) || last.Is( "ALL" ) || last.Is( "AS" ) || last.Is( "EXCEPT" ) || last.Is( "INTERSECT" ) || first == "INSERT" && !current.Any( t => t.Is( "VALUES" ) || t.Is( "SELECT" ) ) );
			if( word == "SET" )
				return first != "UPDATE";
			if( word == "DROP" )
				return first != "ALTER";
			return true;
		}

		static void Flush( List<List<Tok>> statements, ref List<Tok> current )
		{
			if( current.Count > 0 )
				statements.Add( current );
			current = new List<Tok>();
		}

		/// <summary>Runs one statement, or an IF with its branches, or a BEGIN..END block</summary>
		static void Unit( Context context, List<List<Tok>> statements, ref int i, bool run )
		{
			List<Tok> s = statements[i++];
			if( s.Count == 1 && s[0].Is( "BEGIN" ) )
			{
				while( i < statements.Count && !( statements[i].Count == 1 && statements[i][0].Is( "END" ) ) )
					Unit( context, statements, ref i, run );
				i++;
				return;
			}
			if( s[0].Is( "IF" ) )
			{
				// With PARSEONLY on, the condition and both branches are only compiled
				string condition = "SELECT CASE WHEN " + Translate( context, s.Skip( 1 ).ToList() ) + " THEN 1 ELSE 0 END";
				bool parse = context.Owner.ParseOnly, value = false;
				// EXPLAIN makes SQLite prepare the statement, which also fails on unknown tables
				// or columns; SQL Server's PARSEONLY checks only the syntax.
				if( run && parse )
					Execute( context, "EXPLAIN " + condition );
				else if( run )
					value = Convert.ToInt64( Query( context, condition ).Rows[0][0] ) == 1;
				Unit( context, statements, ref i, run && ( value || parse ) );
				if( i < statements.Count && statements[i].Count == 1 && statements[i][0].Is( "ELSE" ) )
				{
					i++;
					Unit( context, statements, ref i, run && ( !value || parse ) );
				}
				return;
			}
			if( run )
				Simple( context, s );
		}

		static void Simple( Context context, List<Tok> s )
		{
			string head = s[0].Up;
			// These statements are skipped without effect, whereas SQL Server switches the
			// database, creates the schema or drops the constraint.
			if( head == "USE" || head == "CREATE" && s[1].Is( "SCHEMA" ) || head == "ALTER" && s.Any( t => t.Is( "CONSTRAINT" ) ) && s.Any( t => t.Is( "DROP" ) ) )
				return;
			if( head == "DECLARE" )
			{
				// The declared type and any initial value after it are ignored, so the variable
				// starts as NULL or keeps its parameter's value; SQL Server assigns the initial
				// value.
				if( !context.Variables.ContainsKey( s[1].Text ) )
					context.Variables[s[1].Text] = DBNull.Value;
				return;
			}
			if( head == "SET" && s.Count > 2 && s[1].Kind == "v" && s[2].Is( "=" ) )
			{
				string value = "SELECT " + Translate( context, s.Skip( 3 ).ToList() );
				if( context.Owner.ParseOnly )
					Execute( context, "EXPLAIN " + value );
				else
					context.Variables[s[1].Text] = Query( context, value ).Rows[0][0];
				return;
			}
			if( head == "SET" )
			{
				if( s.Count > 2 && s[1].Is( "PARSEONLY" ) )
					context.Owner.ParseOnly = s[2].Is( "ON" );
				// Every other SET option, such as NOCOUNT, is ignored here, while SQL Server
				// applies it to the session.
				return;
			}
			int into = s.FindIndex( t => t.Is( "INTO" ) );
			string after = null;
			if( head == "SELECT" && into > 0 )
			{
				// SELECT .. INTO t FROM ..: CREATE TABLE t with the source columns' declared types, then INSERT INTO t SELECT ..
				int end = into + 2;
				while( end < s.Count && s[end].Is( "." ) )
					end += 2;
				string select = Translate( context, s.Take( into ).Concat( s.Skip( end ) ).ToList() );
				s = new[] { new Tok( "w", "CREATE" ), new Tok( "w", "TABLE" ) }.Concat( s.Skip( into + 1 ).Take( end - into - 1 ) ).ToList();
				string table = Translate( context, s ).Substring( "CREATE TABLE ".Length );
				using( SqliteCommand command = Command( context, select ) )
				using( SqliteDataReader reader = command.ExecuteReader( CommandBehavior.SchemaOnly ) )
					s.Add( new Tok( "p", "(" + string.Join( ", ", Enumerable.Range( 0, reader.FieldCount ).Select( i => Quote( reader.GetName( i ) ) + " " + reader.GetDataTypeName( i ) ) ) + ")" ) );
				after = "INSERT INTO " + table + select;
			}
			if( head == "INSERT" && s.Any( t => t.Is( "DEFAULT" ) ) )
				s = LeaveOutDefaults( s );
			if( head == "CREATE" && s.Count > 1 && s[1].Is( "TRIGGER" ) || head == "DISABLE" || head == "ENABLE" )
				throw new NotSupportedException( "Triggers are not rebuilt by the SQL Server stand-in." );
			if( head == "CREATE" && s.Count > 1 && s[1].Is( "ASSEMBLY" ) )
				throw new NotSupportedException( "CREATE ASSEMBLY is not rebuilt by the SQL Server stand-in." );
			int add = s.FindIndex( t => t.Is( "ADD" ) );
			if( head == "ALTER" && add > 0 )
			{
				// ALTER TABLE t ADD c type [COLLATE x] [CONSTRAINT n] [DEFAULT NEWID()] [NOT NULL]: SQLite adds a
				// column only with a constant default, so the new ids are written by an UPDATE
				List<Tok> column = s.Skip( add + 1 ).ToList();
				int constraint = column.FindIndex( t => t.Is( "CONSTRAINT" ) );
				if( constraint >= 0 )
					column.RemoveRange( constraint, 2 );
				int notNull = column.FindIndex( t => t.Is( "NOT" ) );
				// NOT NULL is dropped, so the added column accepts NULL here, unlike SQL Server,
				// which enforces it; the constraint's name is dropped too.
				if( notNull >= 0 )
					column.RemoveRange( notNull, 2 );
				int newId = column.FindIndex( t => t.Is( "NEWID" ) );
				string table = Translate( context, s.Take( add ).ToList() ).Substring( "ALTER TABLE ".Length );
				if( newId > 0 )
				{
					column.RemoveRange( newId - 1, 4 );
					after = "UPDATE " + table + " SET " + Translate( context, column.Take( 1 ).ToList() ) + " = NEWID()";
				}
				s = s.Take( add ).Concat( new[] { new Tok( "w", "ADD" ), new Tok( "w", "COLUMN" ) } ).Concat( column ).ToList();
			}
			string sql = Translate( context, s );
			if( context.Owner.ParseOnly )
			{
				Execute( context, "EXPLAIN " + sql );
				return;
			}
			if( Regex.IsMatch( sql, @"^\s*(SELECT|WITH)\b", RegexOptions.IgnoreCase ) )
			{
				DataTable table = Query( context, sql );
				// Only the first result table is kept and later SELECTs run without being
				// returned; SQL Server returns one result set per SELECT.
				if( context.Result.Table == null )
					context.Result.Table = table;
				return;
			}
			int count = Execute( context, sql );
			if( after != null )
				Execute( context, after );
			if( head == "INSERT" || head == "UPDATE" || head == "DELETE" )
				context.Result.RowsAffected = Math.Max( context.Result.RowsAffected, 0 ) + count;
		}

		/// <summary>Rewrites the tokens of one statement or expression into SQLite</summary>
		static string Translate( Context context, List<Tok> s )
		{
			StringBuilder sql = new StringBuilder();
			string head = s.Count > 0 ? s[0].Up : null;
			bool ddl = head == "CREATE" || head == "ALTER";
			bool index = ( head == "CREATE" || head == "DROP" ) && s.Any( t => t.Is( "INDEX" ) );
			Dictionary<int, bool> from = new Dictionary<int, bool>();
			int depth = 0;
			// a schema's table is named by its last part too, unless a table of that name stands beside it
			HashSet<string> single = new HashSet<string>( s.Where( ( t, k ) => k > 0 && ( s[k - 1].Is( "FROM" ) || s[k - 1].Is( "JOIN" ) || s[k - 1].Is( "," ) ) && ( k + 1 == s.Count || !s[k + 1].Is( "." ) ) && ( k < 2 || !s[k - 1].Is( "." ) ) ).Select( Name ), StringComparer.OrdinalIgnoreCase );
			Tok prev = null;
			for( int k = 0; k < s.Count; k++ )
			{
				Tok t = s[k];
				string up = t.Up;
				Tok next = k + 1 < s.Count ? s[k + 1] : null;
				if( t.Is( "(" ) )
					depth++;
				if( t.Is( ")" ) )
					from[depth--] = false;
				if( up == "FROM" )
					from[depth] = true;
				else if( up != null && Keywords.Contains( up ) && up != "AS" )
					from[depth] = false;
				bool inFrom = from.ContainsKey( depth ) && from[depth];
				bool tableContext = prev != null && ( prev.Is( "FROM" ) || prev.Is( "JOIN" ) || prev.Is( "INTO" ) || prev.Is( "UPDATE" ) || prev.Is( "TABLE" ) || prev.Is( "," ) && inFrom || prev.Is( "ON" ) && index );
				if( ( t.Kind == "w" || t.Kind == "q" ) && ( !Keywords.Contains( up ?? "" ) || t.Kind == "q" ) && ( tableContext || next != null && next.Is( "." ) ) )
				{
					List<string> parts = new List<string> { Name( t ) };
					while( k + 2 < s.Count && s[k + 1].Is( "." ) && ( s[k + 2].Kind == "w" || s[k + 2].Kind == "q" ) )
					{
						parts.Add( Name( s[k + 2] ) );
						k += 2;
					}
					next = k + 1 < s.Count ? s[k + 1] : null;
					if( tableContext && next != null && next.Is( "(" ) && ( prev.Is( "FROM" ) || prev.Is( "JOIN" ) || prev.Is( "," ) ) )
					{
						k = TableFunction( context, s, k, parts, sql );
					}
					else if( tableContext )
					{
						string table = Table( parts );
						sql.Append( Quote( table ) );
						bool aliased = next != null && ( next.Is( "AS" ) || next.Kind == "q" || next.Kind == "w" && !Keywords.Contains( next.Up ) && !Starts.Contains( next.Up ) );
						if( table.Contains( "." ) && !aliased && !single.Contains( parts[parts.Count - 1] ) && ( prev.Is( "FROM" ) || prev.Is( "JOIN" ) || prev.Is( "UPDATE" ) || prev.Is( "," ) ) )
							sql.Append( " AS " + Quote( parts[parts.Count - 1] ) );
						sql.Append( ' ' );
					}
					else if( parts.Count > 2 )
						sql.Append( Quote( Table( parts.Take( parts.Count - 1 ).ToList() ) ) + "." + Quote( parts[parts.Count - 1] ) + " " );
					else
						sql.Append( string.Join( ".", parts.Select( Quote ) ) + " " );
					prev = s[k];
					continue;
				}
				if( up == "ON" && index && head == "DROP" )
					break;
				if( next != null && next.Is( "(" ) && k + 2 < s.Count && s[k + 2].Is( ")" ) && ( up == "GETDATE" || up == "USER_NAME" || up == "HOST_NAME" || up == "APP_NAME" ) )
				{
					// USER_NAME() gives the operating system's account name and APP_NAME() the app
					// domain's name, whereas SQL Server gives the database user and the
					// connection's application name; GETDATE() here is text to the second, not a
					// datetime with fractions.
					sql.Append( up == "GETDATE" ? "(datetime('now','localtime')) " : up == "USER_NAME" ? "'" + Environment.UserName.Replace( "'", "''" ) + "' " : "'" + ( up == "HOST_NAME" ? Environment.MachineName : AppDomain.CurrentDomain.FriendlyName ).Replace( "'", "''" ) + "' " );
					k += 2;
				}
				else if( up == "OBJECT_ID" && next != null && next.Is( "(" ) )
				{
					// OBJECT_ID('name' [, 'type']) is the table's name in SQLite, or NULL
					int close = s.FindIndex( k, x => x.Is( ")" ) );
					// The type argument is ignored and the result is the name as text, not SQL
					// Server's int object id; any name in sqlite_master, an index's too, is found.
					sql.Append( "(SELECT name FROM sqlite_master WHERE name = '" + Table( SplitName( Literal( s[k + 2] ) ) ).Replace( "'", "''" ) + "' COLLATE CI) " );
					k = close;
				}
				else if( up == "COLLATE" )
				{
					// Any named collation becomes CI, so a case-sensitive collation still compares
					// without case here, unlike SQL Server.
					sql.Append( "COLLATE CI " );
					k++;
				}
				else if( up != null && TextTypes.ContainsKey( up ) )
				{
					sql.Append( TextTypes[up] + ( ddl && TextTypes[up] == "TEXT" && !s.Skip( k + 1 ).Take( 5 ).Any( x => x.Is( "COLLATE" ) ) ? " COLLATE CI " : " " ) );
					// A length such as (50) or (MAX) is dropped and SQLite enforces none, so
					// overlong text is stored whole, where SQL Server reports truncation.
					if( next != null && next.Is( "(" ) )
						k += 3;
				}
				else if( t.Kind == "s" )
					sql.Append( DateLiteral( t.Text.TrimStart( 'N', 'n' ) ) + " " );
				else if( t.Kind == "q" )
					sql.Append( Quote( Name( t ) ) + " " );
				else if( t.Is( "+" ) && ( prev != null && prev.Kind == "s" || next != null && next.Kind == "s" ) )
					sql.Append( "|| " );
				else
					sql.Append( t.Text + " " );
				prev = s[k];
			}
			return sql.ToString().Trim();
		}

		/// <summary>OPENROWSET(BULK 'file', SINGLE_BLOB) gives the file's bytes as one row; another function is the assembly's</summary>
		static int TableFunction( Context context, List<Tok> s, int k, List<string> parts, StringBuilder sql )
		{
			int close = k + 1, depth = 0;
			for( ; close < s.Count; close++ )
				if( ( depth += s[close].Is( "(" ) ? 1 : s[close].Is( ")" ) ? -1 : 0 ) == 0 )
					break;
			List<Tok> arguments = s.Skip( k + 2 ).Take( close - k - 2 ).Where( x => !x.Is( "," ) ).ToList();
			if( parts.Count == 1 && parts[0].Equals( "OPENROWSET", StringComparison.OrdinalIgnoreCase ) )
			{
				string name = "@bulk" + context.Extra.Count;
				// The file is read by this process from its own file system, whereas SQL Server
				// reads it on the server; the format argument is not checked.
				context.Extra.Add( new SqliteParameter( name, File.ReadAllBytes( Literal( arguments[1] ) ) ) );
				sql.Append( "(SELECT " + name + " AS BulkColumn) " );
				return close;
			}
			sql.Append( Quote( Clr( context, parts[parts.Count - 1], arguments ) ) + " " );
			return close;
		}

		/// <summary>
		/// A table-valued function of the loaded assemblies, called by its method's name as SQL Server calls a
		/// registered CLR function; its rows go into a temporary table
		/// </summary>
		static string Clr( Context context, string name, List<Tok> arguments )
		{
			MethodInfo method = AppDomain.CurrentDomain.GetAssemblies().SelectMany( a => a.GetTypes() ).SelectMany( t => t.GetMethods( BindingFlags.Public | BindingFlags.Static ) )
				.FirstOrDefault( m => m.Name == name && m.IsDefined( typeof( SqlFunctionAttribute ), false ) );
			if( method == null )
				throw new NotSupportedException( "The SQL Server stand-in has no table-valued function " + name + "." );
			SqlFunctionAttribute function = (SqlFunctionAttribute)method.GetCustomAttributes( typeof( SqlFunctionAttribute ), false )[0];
			ParameterInfo[] parameters = method.GetParameters();
			// Each argument must be a string literal, a whole number or NULL; a variable,
			// expression or decimal number, which SQL Server accepts, makes long.Parse throw here.
			object[] values = arguments.Select( ( a, i ) => a.Is( "NULL" ) ? null : Convert.ChangeType( a.Kind == "s" ? (object)Literal( a ) : long.Parse( a.Text ), parameters[i].ParameterType ) ).ToArray();
			MethodInfo fill = method.DeclaringType.GetMethod( function.FillRowMethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static );
			string[] columns = function.TableDefinition.Split( ',' ).Select( c => Name( Lex( c )[0] ) ).ToArray();
			string table = "clr_" + Guid.NewGuid().ToString( "N" );
			Execute( context.Connection, "CREATE TEMP TABLE " + Quote( table ) + " (" + string.Join( ", ", columns.Select( Quote ) ) + ")" );
			System.Collections.IEnumerable items;
			try
			{
				items = (System.Collections.IEnumerable)method.Invoke( null, values );
			}
			catch( TargetInvocationException x )
			{
				// SQL Server reports the function's own error
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( x.InnerException ).Throw();
				throw;
			}
			foreach( object item in items )
			{
				object[] row = new object[columns.Length + 1];
				row[0] = item;
				fill.Invoke( null, row );
				using( SqliteCommand insert = context.Connection.CreateCommand() )
				{
					insert.CommandText = "INSERT INTO " + Quote( table ) + " VALUES (" + string.Join( ", ", columns.Select( ( c, i ) => "@p" + i ) ) + ")";
					for( int i = 1; i < row.Length; i++ )
						insert.Parameters.Add( new SqliteParameter( "@p" + ( i - 1 ), row[i] is INullable && ( (INullable)row[i] ).IsNull ? DBNull.Value : row[i].GetType().GetProperty( "Value" ).GetValue( row[i] ) ) );
					insert.ExecuteNonQuery();
				}
			}
			return table;
		}

		/// <summary>A date in the current culture's form, as SQL Server reads it, is written as SQLite stores dates</summary>
		static string DateLiteral( string literal )
		{
			DateTime date;
			// The date is read with this process's culture, whereas SQL Server reads such a
			// literal by the session's language and DATEFORMAT setting.
			if( Regex.IsMatch( literal, @"^'\d{1,4}[/.]\d{1,2}[/.]\d{1,4}( [\d:. APM]*)?'$" ) && DateTime.TryParse( literal.Trim( '\'' ), out date ) )
				return date.ToString( "\\'yyyy-MM-dd HH:mm:ss\\'" );
			return literal;
		}

		static string Name( Tok t )
		{
			if( t.Kind != "q" )
				return t.Text;
			string inner = t.Text.Substring( 1, t.Text.Length - 2 );
			return t.Text[0] == '[' ? inner.Replace( "]]", "]" ) : inner.Replace( "\"\"", "\"" );
		}

		static string Literal( Tok t )
		{
			string text = t.Text.Substring( t.Text.IndexOf( '\'' ) + 1 );
			return text.Substring( 0, text.Length - 1 ).Replace( "''", "'" );
		}

		static List<string> SplitName( string name )
		{
			return Lex( name ).Where( t => !t.Is( "." ) ).Select( Name ).ToList();
		}

		/// <summary>[db.]schema.name is "schema.name" (dbo is left off)</summary>
		static string Table( List<string> parts )
		{
			string name = parts[parts.Count - 1];
			string schema = parts.Count > 1 ? parts[parts.Count - 2] : null;
			return schema == null || schema.Equals( "dbo", StringComparison.OrdinalIgnoreCase ) ? name : schema + "." + name;
		}

		static string Quote( string name )
		{
			return "\"" + name.Replace( "\"", "\"\"" ) + "\"";
		}

		static SqliteCommand Command( Context context, string sql )
		{
			SqliteCommand command = context.Connection.CreateCommand();
			command.CommandText = sql;
			foreach( KeyValuePair<string, object> v in context.Variables )
				command.Parameters.Add( new SqliteParameter( v.Key, v.Value ) );
			foreach( SqliteParameter p in context.Extra )
				command.Parameters.Add( p );
			return command;
		}

		static int Execute( Context context, string sql )
		{
			using( SqliteCommand command = Command( context, sql ) )
				return command.ExecuteNonQuery();
		}

		static void Execute( SqliteConnection connection, string sql )
		{
			using( SqliteCommand command = connection.CreateCommand() )
			{
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>INSERT INTO t (a, b) VALUES (1, DEFAULT): SQLite has no DEFAULT there, so column b is left out</summary>
		static List<Tok> LeaveOutDefaults( List<Tok> s )
		{
			int columnsOpen = s.FindIndex( t => t.Is( "(" ) ), valuesOpen = s.FindIndex( t => t.Is( "VALUES" ) ) + 1;
			List<List<Tok>> columns = Items( s, columnsOpen ), values = Items( s, valuesOpen );
			List<int> keep = Enumerable.Range( 0, values.Count ).Where( i => !( values[i].Count == 1 && values[i][0].Is( "DEFAULT" ) ) ).ToList();
			Func<List<List<Tok>>, IEnumerable<Tok>> list = items => new[] { new Tok( "p", "(" ) }.Concat( keep.SelectMany( ( i, n ) => ( n > 0 ? new[] { new Tok( "p", "," ) } : new Tok[0] ).Concat( items[i] ) ) ).Concat( new[] { new Tok( "p", ")" ) } );
			return s.Take( columnsOpen ).Concat( list( columns ) ).Concat( new[] { new Tok( "w", "VALUES" ) } ).Concat( list( values ) ).ToList();
		}

		/// <summary>The comma-separated items of the parenthesised list that opens at s[open]</summary>
		static List<List<Tok>> Items( List<Tok> s, int open )
		{
			List<List<Tok>> items = new List<List<Tok>> { new List<Tok>() };
			for( int k = open + 1, depth = 0; k < s.Count && !( depth == 0 && s[k].Is( ")" ) ); k++ )
			{
				depth += s[k].Is( "(" ) ? 1 : s[k].Is( ")" ) ? -1 : 0;
				if( depth == 0 && s[k].Is( "," ) )
					items.Add( new List<Tok>() );
				else
					items[items.Count - 1].Add( s[k] );
			}
			return items;
		}

		/// <summary>Reads a result into a table, typed as SQL Server returns it (a whole number that fits is an int)</summary>
		static DataTable Query( Context context, string sql )
		{
			DataTable table = new DataTable();
			using( SqliteCommand command = Command( context, sql ) )
			using( SqliteDataReader reader = command.ExecuteReader() )
			{
				List<object[]> rows = new List<object[]>();
				while( reader.Read() )
				{
					object[] values = new object[reader.FieldCount];
					reader.GetValues( values );
					rows.Add( values );
				}
				for( int i = 0; i < reader.FieldCount; i++ )
				{
					string name = reader.GetName( i );
					while( table.Columns.Contains( name ) )
						name += "1";
					table.Columns.Add( name, ColumnType( reader.GetDataTypeName( i ) ?? "", rows.Select( r => r[i] ).Where( v => !( v is DBNull ) ).ToList() ) );
				}
				foreach( object[] values in rows )
					table.Rows.Add( values.Select( ( v, i ) => v is DBNull || table.Columns[i].DataType == typeof( object ) ? v : Convert.ChangeType( v, table.Columns[i].DataType ) ).ToArray() );
			}
			return table;
		}

		static Type ColumnType( string declared, List<object> values )
		{
			declared = declared.ToUpperInvariant();
			if( values.Count == 0 )
				return declared.Contains( "BIGINT" ) ? typeof( long ) : declared.Contains( "INT" ) ? typeof( int ) : declared.Contains( "BIT" ) ? typeof( bool )
					: declared.Contains( "FLOAT" ) || declared.Contains( "REAL" ) || declared.Contains( "DOUBLE" ) ? typeof( double ) : declared.Contains( "DEC" ) || declared.Contains( "NUM" ) ? typeof( decimal )
					: declared.Contains( "DATE" ) ? typeof( DateTime ) : declared.Contains( "BLOB" ) || declared.Contains( "BINARY" ) ? typeof( byte[] ) : typeof( string );
			if( values.All( v => v is long ) )
				return !declared.Contains( "BIGINT" ) && values.All( v => (long)v >= int.MinValue && (long)v <= int.MaxValue ) ? typeof( int ) : typeof( long );
			Type type = values[0].GetType();
			if( values.All( v => v.GetType() == type ) )
				return type;
			return values.All( v => v is long || v is int || v is double ) ? typeof( double ) : typeof( object );
		}
	}
}
