using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using SolreNia.Data;
using SolreNia.Data.Providers;
using SolreNia.Text.Matching;

namespace SolreNia.Improve.Deduplication
{
	/// <summary>
	/// Provides basic methods and functionality to partition provided database data
	/// </summary>
	[Serializable]
	public abstract partial class BasePartitioner : IPartitioner
	{

		#region private members

		private string _table, _matchKey, _fields, _where, _tableIncremental;
		private string[] _columns;

		#endregion
		
		/// <summary>
		/// Default constructor
		/// </summary>
		public BasePartitioner()
		{
		}

		/// <summary>
		/// Main constructor
		/// </summary>
		/// <param name="table">Table with duplicates to be matched.</param>
		/// <param name="matchKey">Single match key column name</param>
		/// <param name="fields">Column to be matched</param>
		/// <param name="where">SQL conditional clause</param>
		public BasePartitioner( string table, string matchKey, string fields, string where )
		{
			// Only this constructor reads the schema. After the default constructor, Columns stays
			// null.
			Table = table;
			MatchKey = matchKey;
			Fields = fields;
			Where = where;

			// The query returns no rows because WHERE 1=2 is never true. It only makes the server
			// resolve Fields against Table, so Columns holds the names the database reports, with
			// a * list expanded to every column.
			using (SqlServerProvider drv = new SqlServerProvider())
			{
				string query = "SELECT " + fields + " FROM " + table + " WHERE 1=2";
				using ( IReader reader = drv.GetTableReader(query) )
				{
					_columns = new string[reader.Columns.Count];
					for ( int i = 0 ; i < reader.Columns.Count ; i ++ )
					{
						_columns[i] = reader.Columns[i].Name;
					}
				}
			}


		}

		/// <summary>
		/// Table with duplicates to be matched.
		/// </summary>
		public string Table
		{
			get { return _table;  }
			set { _table = value; }
		}

		/// <summary>
		/// Single match key column name
		/// </summary>
		public string MatchKey
		{
			get { return _matchKey; }
			set { _matchKey = value; }
		}

		/// <summary>
		/// Chain of field names which are separated by comma
		/// </summary>
		public string Fields
		{
			get { return _fields; }
			set { _fields = value; }
		}

		/// <summary>
		/// Returns an array of the Fields name splitted by comma
		/// </summary>
		public string[] Columns
		{
			get { return _columns; }
		}

		/// <summary>
		/// SQL where list. Used to partition a sub set of data for checking only a subset of whole data.
		/// </summary>
		public virtual string Where
		{
			get { return _where; }
			set { _where = value; }
		}

		/// <summary>
		/// Used for incremental duplicates. Set this table with new records only to detect duplicates with old records in Table.
		/// </summary>
		public virtual string TableIncremental
		{
			get { return _tableIncremental; }
			set { _tableIncremental = value; }
		}

		/// <summary>
		/// Returns true if the partitioner supports incremental duplicate detection
		/// </summary>
		public virtual bool IsIncremental
		{
			get { return true; }
		}

		/// <summary>
		/// Create partitioning structures in the database as temporary tables and indexes
		/// </summary>
		public void Build()
		{
			// A partitioner that reports IsIncremental as false cannot be built once
			// TableIncremental is set.
			if (!IsIncremental && !String.IsNullOrEmpty(TableIncremental))
			{
				throw new ArgumentException("The selected partitioner does not support incremental duplicate detection");
			}

			// When TableIncremental is set, it receives the helper columns and indexes instead of
			// Table.
			string table = String.IsNullOrEmpty ( TableIncremental ) ? Table : TableIncremental;

			using ( SqlServerProvider drv = new SqlServerProvider() )
			{
				// Delete runs first so that a second Build does not fail on the columns,
				// constraint and indexes left from the first one.
				Delete();

				string query;

				// Add field q.ID to that the two partitions can be compared between them
				string idconst = table.Replace("[", "").Replace("]", "");
				// The default constraint name drops brackets and '#' so it is bracketed only once.
				// For example, "[dbo].[#T]" gives "[dbo.T.q.ID]". Delete rebuilds the same name
				// and must stay in step with this.
				idconst = idconst.Replace("#", "" );
				idconst = "["+ idconst + ".q.ID" + "]";
				// NEWID() fills existing rows too, so every record gets a 36-character GUID
				// string.
				query = "ALTER TABLE " + table + " ADD [q.ID] NVARCHAR(36) COLLATE Latin1_General_CI_AS "
					+ "CONSTRAINT " + idconst + " DEFAULT NEWID() NOT NULL";
				drv.ExecuteNonQuery(query);

				// 450 characters are 900 bytes, which keeps the column within SQL Server's classic
				// index key size so it can be indexed below.
				query = "ALTER TABLE " + table + " ADD [q.MatchKey] NVARCHAR(450) COLLATE Latin1_General_CI_AS";
				drv.ExecuteNonQuery(query);

				// NVARCHAR(MAX) cannot be an index key, so q.Group is never indexed.
				query = "ALTER TABLE " + table + " ADD [q.Group] NVARCHAR(MAX) COLLATE Latin1_General_CI_AS";
				drv.ExecuteNonQuery(query);

				// Delete looks these index names up by the same pattern, so both must change
				// together.
				query = 
					"CREATE UNIQUE INDEX [" + table + ".q.Id_IDX] ON " + table + "([q.Id])\n" +
					"CREATE INDEX [" + table + ".q.MatchKey_IDX] ON " + table + "([q.MatchKey])\n";
				drv.ExecuteNonQuery(query);

				// Create table to record Detected duplicates
				query = 
					"CREATE TABLE [q].[Deduplication].[" + table + "]\n" +
					"(\n\t[q.ID] NVARCHAR(36) COLLATE Latin1_General_CI_AS NOT NULL,\n" +
					"\t[q.MatchKey] NVARCHAR(450) COLLATE Latin1_General_CI_AS\n" +
					")";
				drv.ExecuteNonQuery(query);

				query = 
					"CREATE INDEX [Deduplication." + table + ".q.Id_IDX] ON Deduplication.[" + table + "]([q.Id])\n" +
					"CREATE INDEX [Deduplication." + table + ".q.MatchKey_IDX] ON Deduplication.[" + table + "]([q.MatchKey])";
				drv.ExecuteNonQuery(query);
			}

			// Derived classes fill the structures only after all of them exist.
			DoBuild();
		}

		/// <summary>
		/// Returns an IEnumerable<Row> such that another loop does not need to be constructed
		/// to pass the Rows array to the method Check of detectors. The method will loop thorough
		/// every dupplicated data partition.
		/// </summary>
		public IEnumerable<Row[]> NextPair()
		{
			return DoNextPair();
		}

		/// <summary>
		/// Delete partitioning objects in data base
		/// </summary>
		public virtual void Delete()
		{		
			// This must pick the same table as Build, or the objects Build created are not found.
			string table = String.IsNullOrEmpty ( TableIncremental ) ? Table : TableIncremental;

			using ( SqlServerProvider drv = new SqlServerProvider() )
			{

				string query;
				// Switch to the table's database when the name is fully qualified
				string[] parts = table.Split(new char[] { '.' });
				string useDb = "";
				// With a name of three or more dot parts, the first part is the database. For
				// example, "Db.dbo.T" gives "USE Db;". Every statement below repeats this prefix
				// so the sys catalog lookups run in that database.
				if (parts.Length >= 3)
				{
					useDb = "USE " + parts[0] + ";\n";
				}
				// Required for drop q.ID below
				query = useDb +
					"IF EXISTS ( SELECT * FROM sys.indexes WHERE name = N'" + table + ".q.ID_IDX' )\n" +
					"	DROP INDEX [" + table + ".q.ID_IDX] ON " + table + "\n" +
					"IF EXISTS ( SELECT * FROM sys.indexes WHERE name = N'" + table + ".q.MatchKey_IDX' )\n" +
					"	DROP INDEX [" + table + ".q.MatchKey_IDX] ON " + table;
				// Every step is guarded by IF EXISTS, so Delete also runs cleanly on a table that
				// was never built, as Build requires.
				drv.ExecuteNonQuery(query);

				string idconst = table.Replace("[", "").Replace("]", "");
				idconst = idconst.Replace("#", "" );
				idconst = "["+ idconst + ".q.ID" + "]";
				// SQL Server will not drop q.ID while its default constraint exists, so the
				// constraint goes first.
				query = useDb + "IF EXISTS ( SELECT OBJECT_ID( '" + idconst + "') "
				+ "FROM sys.objects WHERE type IN (N'D') AND Name = '" + table + ".q.ID' )\n"
				+ "  ALTER TABLE " + table + " DROP CONSTRAINT " + idconst + "";
				drv.ExecuteNonQuery(query);

				// Drop field q.ID
				query = useDb + "IF EXISTS ( SELECT * FROM sys.objects, sys.columns WHERE objects.object_id = columns.object_id \n"
					+ "	AND objects.object_id = OBJECT_ID(N'" + table + "') AND type IN (N'U') AND columns.name = N'q.ID' )\n"
					+ "	ALTER TABLE " + table + " DROP COLUMN [q.ID]";
				drv.ExecuteNonQuery(query);

				// Drop field q.MatchKey
				query = useDb + "IF EXISTS ( SELECT * FROM sys.objects, sys.columns WHERE objects.object_id = columns.object_id \n"
					+ "	AND objects.object_id = OBJECT_ID(N'" + table + "') AND type IN (N'U') AND columns.name = N'q.MatchKey' )\n"
					+ "BEGIN\n\tALTER TABLE " + table + " DROP COLUMN [q.MatchKey];\nEND\n";
				drv.ExecuteNonQuery(query);

				// Drop field q.Group
				query = useDb + "IF EXISTS ( SELECT * FROM sys.objects, sys.columns WHERE objects.object_id = columns.object_id \n"
					+ "	AND objects.object_id = OBJECT_ID(N'" + table + "') AND type IN (N'U') AND columns.name = N'q.Group' )\n"
					+ "BEGIN\n\tALTER TABLE " + table + " DROP COLUMN [q.Group]\n	END\n";
				drv.ExecuteNonQuery(query);
				
				query = useDb +
					"IF EXISTS ( SELECT * FROM sys.indexes WHERE name = N'Deduplication." + table + ".q.Id_IDX' )\n" +
					"	DROP INDEX [Deduplication." + table + ".q.Id_IDX] ON Deduplication.[" + table + "]\n" +
					"IF EXISTS ( SELECT * FROM sys.indexes WHERE name = N'Deduplication." + table + ".q.MatchKey_IDX' )\n" +
					"	DROP INDEX [Deduplication." + table + ".q.MatchKey_IDX] ON Deduplication.[" + table + "]";
				drv.ExecuteNonQuery(query);

				// Drop table of detected duplicates
				query = 
					"USE q;\n" +
					"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[Deduplication].[" + table + "]') AND type in (N'U'))\n" +
					"	DROP TABLE [Deduplication].[" + table + "];\n";
				// The duplicates table always lives in database q, whatever prefix the source
				// table has.
				drv.ExecuteNonQuery(query);
			}
		}

		/// <summary>
		/// Clear all calculation previously done
		/// </summary>
		public virtual void ClearGroups()
		{
			// Only q.Group is reset. q.MatchKey and q.ID stay, so groups can be recomputed without
			// a new Build.
			string table = String.IsNullOrEmpty ( TableIncremental ) ? Table : TableIncremental;
			string query = "UPDATE " + table + " SET [q.Group] = NULL";
			using (SqlServerProvider drv = new SqlServerProvider())
			{
				drv.ExecuteNonQuery(query);
			}
		}

		/// <summary>
		/// Writes group id to the database
		/// </summary>
		/// <param name="partitioner">Partitioner object</param>
		/// <param name="group">Duplicated records identifiers</param>
		/// <param name="groupId">Universal duplicates group identifier</param>
		public static void Write ( IPartitioner partitioner, List<string> group, int groupId, bool isMatchKey )
		{
			bool incremental = !String.IsNullOrEmpty(partitioner.TableIncremental);
			string table = partitioner.Table;
			string list = "";
			foreach (string item in group)
			{
				// IDs are embedded as quoted literals with single quotes doubled.
				list += "'" + item.Replace("'", "''") + "',";
			}
			// The group must not be empty: with an empty list, Remove(-1, 1) throws.
			list = list.Remove(list.Length - 1, 1);
			string col = isMatchKey ? "[q.MatchKey]" : "[q.Group]";
			using ( SqlServerProvider drv = new SqlServerProvider() )
			{
				string query;
				string ret = null;
				// Check if there is any Id registered in any group
				if (incremental)
				{
					// In incremental mode, the old records in Table may already carry a group. The
					// new records then join that group instead of opening a new one.
					query = "SELECT DISTINCT [q.Group] FROM " + table + " WHERE [q.Id] IN ( " + list + " ) AND [q.Group] IS NOT NULL"; 
					using ( IReader reader = drv.GetTableReader(query) )
					{
						Row row = reader.Read(0);
						if ( row != null )
						{
							object val = row.Values[0];
							if ( val != null && !(val is System.DBNull) )
							{
								ret = val.ToString();
							}
							// A second row means the IDs span two different existing groups.
							if (reader.Read(0) != null)
							{
								throw new SystemException("Internal error: Duplicate records have more than one group id, although it must be the same");
							}
						}
					}
					// The update only touches the new records. Old records keep the group they
					// already have.
					table = partitioner.TableIncremental;
				}
				// No id returned: it means there are no previous duplicates
				if ( String.IsNullOrEmpty(ret) )
				{
					ret = groupId.ToString();
				}
				query = "UPDATE " + table + " SET " + col + " = '" + ret.Replace("'", "''") + "' WHERE [q.Id] IN ( " + list + " )";
				drv.ExecuteNonQuery(query);
			}
		}

		/// <summary>
		/// Writes group id to the database as MatchKey
		/// </summary>
		/// <param name="partitioner">Partitioner object</param>
		/// <returns>Returns the number of duplicates found</returns>
		public static int WriteGroupByMatchKey ( IPartitioner partitioner )
		{
			// Tokenizer partitioners give a record several match keys, so a single key cannot
			// serve as its group.
			if (partitioner is ITokenizerPartitioner)
			{
				throw new ArgumentException("The passed partitioner normally generates more than one MatchKey for every records, so it is not possible to use it for Deduplication.");
			}
			bool incremental = !String.IsNullOrEmpty(partitioner.TableIncremental);
			string table = incremental ? partitioner.TableIncremental : partitioner.Table;
			int count = 0;
			using ( SqlServerProvider drv = new SqlServerProvider() )
			{
					// Write a group id in each record group
					// Table column "MatchKey" is the "flag" of the phonetic transformed on that partition
					string query = "UPDATE " + table + " SET [q.Group] = [q.MatchKey]\n";
					if (incremental)
					{
						// In incremental mode, new records join when their key already exists
						// among the old records.
						query +=  " WHERE [q.MatchKey] IN (SELECT DISTINCT [q.MatchKey] FROM " + partitioner.Table + " )";
					}
					else
					{
						// In full mode, only keys shared by two or more records become groups.
						// Singletons keep q.Group NULL.
						query += " WHERE [q.MatchKey] IN (SELECT [q.MatchKey] FROM " + table + " GROUP BY [q.MatchKey] HAVING COUNT([q.MatchKey]) > 1 )";
					}
					drv.ExecuteNonQuery(query);

					// COUNT DISTINCT ignores NULL, so this counts groups, not duplicated records.
					query = "SELECT COUNT( DISTINCT [q.Group] ) FROM " + table;
					count = (int) drv.GetTableReader(query).Read(0).Values[0];
			}
			string log = string.Format("\n{0} duplicates detected.\n", count);
			log += partitioner.ToString() + "\n";
			// Inside SQL CLR the message goes to the client pipe, otherwise to the console.
			if (SqlContext.IsAvailable)
			{
				SqlContext.Pipe.Send(log);
			}
			else
			{
				Console.WriteLine(log);
			}
			return count;
		}

		/// <summary>
		/// Write results to SQL servr
		/// </summary>
		/// <param name="partitioner"></param>
		/// <param name="threshold"></param>
		/// <param name="comparator"></param>
		/// <param name="trace"></param>
		/// <returns></returns>
		public static int WriteGroupByMultipleMatchKey ( ITokenizerPartitioner partitioner, double threshold, ITokenMatching comparator, bool trace )
		{
			// A null partitioner is reported as an ArgumentException, not an
			// ArgumentNullException.
			if ( partitioner == null )
			{
				throw new ArgumentException("The passed partitioner is not a multiple matchkey partitioner.");
			}
			bool incremental = !String.IsNullOrEmpty(partitioner.TableIncremental);

			// In full mode both names point at the same table, so the queries below are
			// self-joins.
			string table1 = "Deduplication.[" + partitioner.Table + "]";
			string table2 = "Deduplication.[" + partitioner.Table + "]";
			// Same number of match keys in a same table does not mean the same number of match keys in serparated tables
			if (incremental)
			{
				table2 = "Deduplication.[" + partitioner.TableIncremental + "]";
			}
			int result = 0, count = 0;
			DateTime start = DateTime.Now;
			List<string> duplicates = new List<string>();
			Dictionary<string, int> countMatchKeys = new Dictionary<string,int>();
			using ( SqlServerProvider drv = new SqlServerProvider() )
			{
				string query;

				// 1. Retrieve number of mtach keys per record
				query = 
					"SELECT [q.Id], COUNT(DISTINCT [q.MatchKey]) FROM " + table1 + " GROUP BY [q.Id] UNION " +
					"SELECT [q.Id], COUNT(DISTINCT [q.MatchKey]) FROM " + table2 + " GROUP BY [q.Id]";
				using ( IReader reader = drv.GetTableReader(query) )
				{
					while(true)
					{
						Row row = reader.Read(0);
						// No more rows
						if (row == null)
							break;
						// In full mode, both UNION halves read the same table and UNION collapses
						// the identical rows, so each Id is added once. An Id found in both tables
						// with different counts would make Add throw.
						countMatchKeys.Add((string)row.Values[0], (int)row.Values[1]);
					}
				}
				// 2. Detect matchkeys
				query = "SELECT a.[q.Id], b.[q.Id], COUNT(DISTINCT b.[q.MatchKey])\n" +
					"FROM " + table1 + " a, " + table2 + " b\n" + 
					"WHERE a.[q.MatchKey] = b.[q.MatchKey]\n" +
					// old and new records: every pair
					( incremental ? "" : "AND a.[q.Id] > b.[q.Id]\n" ) +
					"GROUP BY a.[q.Id], b.[q.Id]";
				// a.[q.Id] > b.[q.Id] keeps each unordered pair once and never pairs a record with
				// itself. In incremental mode, old-to-new pairs need no ordering because they come
				// from different tables, and the UNION adds the new-to-new pairs.
				if (incremental) 
				{
					query += "UNION\n" +
						"SELECT a.[q.Id], b.[q.Id], COUNT(DISTINCT b.[q.MatchKey])\n" +
						"FROM " + table2 + " a, " + table2 + " b\n" +
						"WHERE a.[q.MatchKey] = b.[q.MatchKey]\n" +
						"AND a.[q.Id] > b.[q.Id]\n" +
						"GROUP BY a.[q.Id], b.[q.Id]";
				}
				using (IReader reader = drv.GetTableReader(query))
				{
					while (true)
					{
						Row row = reader.Read(0);
						// No more rows
						if (row == null)
							break;
						// Row[0] - id1, Row[1] - id2, 
						string id1,id2;
						id1 = (string) row.Values[0];
						id2 = (string) row.Values[1];
						int numK1,numK2;
						// numK1 = Count( matchkeys in id1 )
						// numK2 = Count( matchkeys in id2 )
						numK1 = countMatchKeys[id1];
						numK2 = countMatchKeys[id2];
						// row[2] = Count( matchkeys between id1 and id2 )
						// Similarity = Divident ( row[2] ) / Divisor ( (numK1 * numK2 )^(1/2) )
						double similarity = comparator.Match(numK1, numK2, (int) row.Values[2] );
						// count counts every candidate pair, and result counts only those reaching
						// the threshold.
						count ++;
						if (similarity >= threshold)
						{
							result++;
							if (trace)
							{
								string log = string.Format("{0}. Duplicate: {1} - {2} (Similarity: {3})\n", result, id1, id2, similarity );
								if ( SqlContext.IsAvailable )
								{
									SqlContext.Pipe.Send ( log );
								}
								else
								{
									Console.WriteLine ( log );
								}
							}
							// q.ID holds NEWID strings, which contain no '|', so WriteTransitive
							// can split the pair back.
							duplicates.Add(id1 + "|" + id2);
						}
					}
				}
			}
			// Calculate transitive duplicates
			int groups = WriteTransitive ( partitioner, duplicates, false );

			// The duration includes the transitive grouping and its database writes.
			TimeSpan duration = DateTime.Now - start;
			string log1 = string.Format("\n{0} duplicates in {1} groups detected.\n{2} record pairs compared.\nDuration: {3}\n\n", result, groups, count, duration );
			log1 += partitioner.ToString() + "\n";
			if ( SqlContext.IsAvailable )
			{
				SqlContext.Pipe.Send ( log1 );
			}
			else
			{
				Console.WriteLine(log1);
			}
			return result;
		}

		/// <summary>
		/// Writes additional transitive duplicates
		/// </summary>
		/// <param name="partitioner">Used to find Table name and other partitioner-related information</param>
		/// <param name="duplicates">List with duplicates calculated by distance metric comparison</param>
		/// <returns></returns>
		public static int WriteTransitive (IPartitioner partitioner, List<string> duplicates, bool isMatchKey )
		{
			// Process transitive relationships, i.e.:
			// Rows [A,B][B,C] have in common the row B. Then it means that A, B and C are a duplicated group
			// So, process this and find how many groups we have in the end
			// Concatenate a, B|A, C|B, C
			// Witht the IDs we have, create groups:
			//		GroupA = a, B
			//		GroupB = B+A, C
			//		GroupC = A+B, B+C --> A, B and B, C both go to GroupC
			int result=0;
			// One list is reused for every group. Write reads it before the next iteration clears
			// it.
			List<string> group = new List<string>();
			// Incremental + transitives: continue from the maximum group id
			if ( !String.IsNullOrEmpty(partitioner.TableIncremental) )
			{
				using ( SqlServerProvider drv = new SqlServerProvider() )
				{
					// The CAST requires every non-null q.Group in Table to be an integer string.
					// Numbering continues after the highest old group so new ids do not collide.
					string query = "SELECT MAX( CAST( [q.Group] AS INTEGER ) ) FROM " + partitioner.Table;
					using ( IReader reader = drv.GetTableReader ( query ) )
					{
						Row row = reader.Read(0);
						if ( row != null && row.Values[0] != null && !(row.Values[0] is DBNull ) )
						{
							result = (int) row.Values[0];
						}
					}
				}
			}
			// Transitives
			for (int i = 0; i < duplicates.Count; i++)
			{
				// A pair that was blanked splits into no entries and is skipped below.
				group.Clear();
				string[] gr1 = duplicates[i].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				// Already empty
				if (gr1.Length == 0)
				{
					continue;
				}
				group.AddRange(gr1);
				// Blanking the pair marks it consumed, so no later outer iteration starts a group
				// from it.
				duplicates[i] = "";
				// Repeat until the group stops growing: a pair may link to a record that joined later
				int size;
				do
				{
					size = group.Count;
					// For example, with pairs A|B, C|D, B|C, the first pass from A,B adds C, and
					// only the second pass can add D.
					for (int j = i + 1; j < duplicates.Count; j++)
					{
						string[] gr2 = duplicates[j].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
						if (gr2.Length == 0)
						{
							continue;
						}
						// If the list has any of the Ids then
						if (group.Contains(gr2[0]) && !group.Contains(gr2[1]))
						{
							group.Add(gr2[1]);
						}
						if (group.Contains(gr2[1]) && !group.Contains(gr2[0]))
						{
							group.Add(gr2[0]);
						}
						// Pairs fully inside the group are consumed, so each pair ends up in
						// exactly one group.
						if (group.Contains(gr2[0]) && group.Contains(gr2[1]))
						{
							duplicates[j] = "";
						}
					}
				} while (group.Count > size);
				// result is both the next group id and the return value. In incremental mode it
				// starts at the old maximum, so the returned number includes the old groups.
				result++;
				Write(partitioner, group, result, isMatchKey );
			}
			return result;
		}

		/// <summary>
		/// Return a description of the the partitioner
		/// </summary>
		/// <returns>Detailed description</returns>
		public override string ToString()
		{
			string table = "Partitioner = " + base.ToString();
			// Details are appended only once both the table and the match key are set.
			if (_matchKey != null && _table != null)
			{
				table += "\nTable = " + _table + " (" + _fields + ")\n" +
					"MatchKey = " + _matchKey + "\n";
			}
			return table;
		}
	}
}
