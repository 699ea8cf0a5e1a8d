/*
 * Table-valued SQL function: reads the chosen fields through SqlServerProvider, counts every token
 * and returns each token's share of all tokens. SQL Server enumerates the returned list and calls
 * fillRowFrequency for each pair to fill the Token and FrequencyRelative columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using SolreNia.Data;
using SolreNia.Data.Providers;

namespace SolreNia.Text.Tokenizer
{
	/// <summary>
	/// Tokenizer functions for import in SQLServer
	/// </summary>
	public class SQLTextTokenizer
	{
		/// <summary>
		/// Relative frequency of every token in the fields of a table: the field values, or their words
		/// through the GenericTokenizer; with distinct, every distinct row counts once.
		/// </summary>
		[SqlFunction( DataAccess = DataAccessKind.Read, TableDefinition = "Token NVARCHAR(MAX), FrequencyRelative FLOAT", FillRowMethodName = "fillRowFrequency" )]
		public static IEnumerable TokenizerGenericFrequency( string table, string fields, string where, bool distinct, bool useTokenizer )
		{
			// DISTINCT applies across all the listed fields together, so only rows that repeat in
			// every field count once.
			string sql = "SELECT " + ( distinct ? "DISTINCT " : "" ) + fields + " FROM " + table;
			if( !string.IsNullOrEmpty( where ) )
				sql += " WHERE " + where;

			ITokenizer tokenizer = new GenericTokenizer();
			Dictionary<string, int> counts = new Dictionary<string, int>();
			int total = 0;
			using( SqlServerProvider provider = new SqlServerProvider() )
			using( IReader reader = provider.GetTableReader( sql ) )
			{
				Row row;
				while( ( row = reader.Read() ) != null )
				{
					foreach( object value in row.Values )
					{
						// Null values add nothing to either the counts or total.
						if( value == null || value is DBNull )
							continue;
						string text = value.ToString().Trim();
						// Without the tokenizer a whole trimmed value is one token, so an empty
						// value counts as the token "", while the tokenizer drops empty tokens.
						foreach( string token in useTokenizer ? tokenizer.Tokenize( text ) : new string[] { text } )
						{
							int count;
							// TryGetValue leaves count at 0 for a token not seen yet.
							counts.TryGetValue( token, out count );
							counts[token] = count + 1;
							total++;
						}
					}
				}
			}

			List<KeyValuePair<string, double>> frequencies = new List<KeyValuePair<string, double>>();
			foreach( KeyValuePair<string, int> token in counts )
				frequencies.Add( new KeyValuePair<string, double>( token.Key, (double)token.Value / total ) );
			return frequencies;
		}

		private static void fillRowFrequency( object o, out SqlString token, out SqlDouble frequencyRelative )
		{
			KeyValuePair<string, double> frequency = (KeyValuePair<string, double>)o;
			token = frequency.Key;
			frequencyRelative = frequency.Value;
		}
	}
}
