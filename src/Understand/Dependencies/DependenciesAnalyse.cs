/*
 * Finds candidate foreign-key and primary-key relations among SQL Server columns by running
 * generated queries. ForeignKeyTextMatching pairs every column of one query result with every
 * column of another and keeps the pairs whose names score at or above Threshold. ForeignKeyAnalyse
 * compares values instead: for type-compatible pairs it counts shared and one-sided distinct
 * values and keeps pairs whose shared share reaches Threshold. PrimaryKeyAnalyse tries subsets of
 * columns and keeps those whose distinct-combination count divided by the row count reaches
 * Threshold. Table, column and filter texts are spliced into the SQL, so each must be a valid SQL
 * fragment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using SolreNia.Data;
using SolreNia.Data.Providers;
using SolreNia.Text.Matching;

namespace SolreNia.Understand.Dependencies
{
	public class ForeignKeyTextMatching : IForeignKey
	{
		/// <summary>
		/// Default minimum name similarity; a pair scoring below it is dropped.
		/// </summary>
		private double _threshold = 0.8;
		/// <summary>
		/// Can be replaced through Match to change how column names are scored.
		/// </summary>
		private ITextMatching _match = new JaroWinklerLynchApproximateMatching();

		/// <summary>
		/// similarity threshold
		/// </summary>
		public double Threshold
		{
			get
			{
				return _threshold;
			}
			set
			{
				_threshold = value;
			}
		}

		/// <summary>
		/// text matching implementation
		/// </summary>
		public ITextMatching Match
		{
			get
			{
				return _match;
			}
			set
			{
				_match = value;
			}
		}

		/// <summary>
		/// Compares column names only, never data, so the count fields of each ForeignKeyItem stay
		/// null. The result has at most columns1 × columns2 entries: 3 and 4 columns give up to 12
		/// pairs. It is empty if either query yields no columns.
		/// </summary>
		public List<ForeignKeyItem> Analyse(string table1, string columns1, string where1, string table2, string columns2, string where2)
		{
			List<string> colunms1 = getValidColumns(table1, columns1, where1);
			List<string> colunms2 = getValidColumns(table2, columns2, where2);
			List<ForeignKeyItem> list = new List<ForeignKeyItem>();

			foreach (string column1 in colunms1)
			{
				foreach (string column2 in colunms2)
				{
					double similarity = _match.Match(column1, column2);

					if (similarity >= _threshold)
					{
						string relation = String.Format("{0}.{1} <==> {2}.{3}", table1, column1, table2, column2);

						list.Add(new ForeignKeyItem(relation, null, null, null, similarity));
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Runs the query only to read its column metadata; the names come from reader.Columns, so
		/// the WHERE clause does not change which columns are returned. Passing "*" as fields
		/// yields every column of the table.
		/// </summary>
		private List<string> getValidColumns(string table, string fields, string where)
		{
			List<string> columns = new List<string>();
			string cmdText = "SELECT " + fields + " FROM " + table;

			if (!String.IsNullOrEmpty(where))
				cmdText += (" WHERE " + where);

			using (IReader reader = new SqlServerProvider().GetTableReader(cmdText))
			{
				foreach (Column item in reader.Columns)
				{
					columns.Add(item.Name);
				}
			}
			return columns;
		}
	}

	public class ForeignKeyAnalyse : IForeignKey
	{
		/// <summary>
		/// No default is set, so the threshold starts at 0.0. Until it is assigned, every pair with
		/// at least one distinct value passes.
		/// </summary>
		private double _threshold;

		public double Threshold
		{
			get
			{
				return _threshold;
			}
			set
			{
				_threshold = value;
			}
		}

		/// <summary>
		/// Scores each compatible column pair by the share of distinct values found on both sides,
		/// out of all distinct values across the two columns. Each pair costs three count queries.
		/// </summary>
		public List<ForeignKeyItem> Analyse(string table1, string columns1, string where1, string table2, string columns2, string where2)
		{
			List<item> list1 = getValidColumns(table1, columns1, where1);
			List<item> list2 = getValidColumns(table2, columns2, where2);
			List<ForeignKeyItem> list = new List<ForeignKeyItem>();

			foreach (item item1 in list1)
			{
				foreach (item item2 in list2)
				{
					// Two numeric types pair up even when they differ. Any other column pairs only
					// with a column of the identical type.
					if ((TypeTools.IsNumberType(item1.DataType) && TypeTools.IsNumberType(item2.DataType)) || (item1.DataType == item2.DataType))
					{
						// A SqlException whose text contains "Timeout" skips only this pair, and
						// the loop goes on. Any other SqlException propagates out of Analyse.
						try
						{
							// The three counts are: distinct left values found on the right,
							// distinct left values absent on the right, and the reverse.
							int countShared = calcSharedValues(table1, item1.Name, where1, table2, item2.Name, where2);
							int countUnique1 = calcUniqueValues(table1, item1.Name, where1, table2, item2.Name, where2);
							int countUnique2 = calcUniqueValues(table2, item2.Name, where2, table1, item1.Name, where1);
							int countDomainUnique = (countUnique1 + countUnique2 + countShared);

							// avoid division by zero
							if (countDomainUnique > 0)
							{
								// Example: the left column has 10 distinct values and the right
								// has 8, with 6 in common. Then countShared = 6, countUnique1 = 4
								// and countUnique2 = 2, so the ratio is 6 / 12 = 0.5. The
								// denominator is zero only when neither column has a non-null
								// value under its filter.
								double ratio = ((double)countShared / (double)countDomainUnique);

								// only return real matches
								if (ratio >= _threshold)
								{
									string relation = String.Format("{0}.{1} <==> {2}.{3}", table1, item1.Name, table2, item2.Name);

									list.Add(new ForeignKeyItem(relation, countUnique1, countUnique2, countShared, ratio));
								}
							}
						}
						catch(SqlException ex)
						{
							// ignore timeout (just too slow)
							if (ex.ToString().IndexOf("Timeout") == -1)
								throw ex;
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Holds a column name and its CLR type, as read from the reader's metadata.
		/// </summary>
		private struct item
		{
			public string Name;
			public Type DataType;

			public item(string name, Type dataType)
			{
				Name = name;
				DataType = dataType;
			}
		}

		private List<item> getValidColumns(string table, string fields, string where)
		{
			List<item> list = new List<item>();

			string cmdText = "SELECT " + fields + " FROM " + table;

			if (!String.IsNullOrEmpty(where))
				cmdText += (" WHERE " + where);

			using (IReader reader = new SqlServerProvider().GetTableReader(cmdText))
			{
				foreach (Column item in reader.Columns)
				{
					// Floating-point and date-time columns never become candidates.
					if (!TypeTools.IsFloatingPointType(item.Type) && !TypeTools.IsDateTimeType(item.Type))
						list.Add(new item(item.Name, item.Type));
				}
			}
			return list;
		}

		/// <summary>
		/// Counts distinct field1 values in table1, after where1, that also occur in field2 of
		/// table2, after where2. Null never satisfies IN, so nulls are not counted. The CTE
		/// [$Count$] holds the distinct values, and the outer COUNT(*) returns one row, which is
		/// read as an int from column 0.
		/// </summary>
		private int calcSharedValues(string table1, string field1, string where1, string table2, string field2, string where2)
		{
			string sql;
			int count = 0;

			// where1 is joined to the IN test with AND, so it must be a complete boolean
			// expression.
			sql = "WITH [$Count$]( " + field1 + " ) AS ( SELECT DISTINCT " + field1 + " FROM " + table1 + " WHERE ";

			if (!String.IsNullOrEmpty(where1))
				sql += (where1 + " AND ");

			sql += (field1 + " IN ( SELECT " + field2 + " FROM " + table2);

			if (!String.IsNullOrEmpty(where2))
				sql += (" WHERE " + where2);

			sql += " ) )";
			sql += ("\nSELECT COUNT(*) AS [Count] FROM [$Count$]");

			using (IReader reader = new SqlServerProvider().GetTableReader(sql))
			{
				count = (int)reader.Read(0)[0];
			}
			return count;
		}
	
		/// <summary>
		/// Counts distinct field1 values in table1 that have no match in field2 of table2. The
		/// arguments are swapped to get the other side's count.
		/// </summary>
		private int calcUniqueValues(string table1, string field1, string where1, string table2, string field2, string where2)
		{
			string sql;
			int count = 0;

			sql = "WITH [$Count$]( " + field1 + " ) AS ( SELECT DISTINCT " + field1 + " FROM " + table1 + " WHERE ";

			if (!String.IsNullOrEmpty(where1))
				sql += (where1 + " AND ");

			// NULLs are removed from the subquery because NOT IN against a list that contains NULL
			// matches no row. where2 is wrapped in parentheses so that an OR inside it cannot
			// bypass that filter.
			sql += (field1 + " NOT IN ( SELECT " + field2 + " FROM " + table2 + " WHERE " + field2 + " IS NOT NULL");

			if (!String.IsNullOrEmpty(where2))
				sql += (" AND ( " + where2 + " )");

			sql += " ) )";
			sql += ("\nSELECT COUNT(*) AS [Count] FROM [$Count$]");

			using (IReader reader = new SqlServerProvider().GetTableReader(sql))
			{
				count = (int)reader.Read(0)[0];
			}
			return count;
		}
	}

	public class PrimaryKeyAnalyse : IPrimaryKey
	{
		/// <summary>
		/// The defaults are a 0.8 ratio and subsets of at most 5 columns. Setting MaxCompoundItems
		/// to 0 removes the size limit.
		/// </summary>
		private double _threshold = 0.8;
		private int _maxCompoundItems = 5;

		public double Threshold
		{
			get
			{
				return _threshold;
			}
			set
			{
				_threshold = value;
			}
		}
		public int MaxCompoundItems
		{
			get
			{
				return _maxCompoundItems;
			}
			set
			{
				_maxCompoundItems = value;
			}
		}

		/// <summary>
		/// Reads the candidate columns, counts the filtered rows once, then scores each subset
		/// produced by getCombinations. Example: with 100 rows, if columns B, C hold 95 distinct
		/// pairs, their ratio is 0.95, and the default threshold keeps them.
		/// </summary>
		public List<PrimaryKeyItem> Analyse(string table, string fields, string where)
		{
			List<string> columns = new List<string>();
			List<PrimaryKeyItem> list = new List<PrimaryKeyItem>();
			string cmdText;

			cmdText = "SELECT " + fields + " FROM " + table;

			if (!String.IsNullOrEmpty(where))
				cmdText += (" WHERE " + where);

			using (IReader reader = new SqlServerProvider().GetTableReader(cmdText))
			{
				foreach (Column item in reader.Columns)
				{
					// exclude key columns and floating-point data
					if (!item.IsKey && !TypeTools.IsFloatingPointType(item.Type))
						columns.Add(item.Name);
				}
			}

			// The row count uses the same filter as the distinct counts. A ratio of 1.0 therefore
			// means the columns are unique over exactly those rows.
			cmdText = "SELECT COUNT(*) AS [CountRecords] FROM " + table;

			if (!String.IsNullOrEmpty(where))
				cmdText += (" WHERE " + where);

			int countRecords = 0;

			using (IReader reader = new SqlServerProvider().GetTableReader(cmdText))
			{
				countRecords = (int)reader.Read(0)[0];
			}

			// Each subset arrives as a list of indexes into columns and is turned back into
			// comma-separated names for the query. Every subset is generated even when the size
			// limit then skips it.
			foreach (IList indexColumn in getCombinations(columns.Count))
			{
				// only check compound keys up to the maximum count of columns (0 = no limit)
				if (indexColumn.Count <= _maxCompoundItems || _maxCompoundItems == 0)
				{
					fields = String.Empty;

					foreach (int i in indexColumn)
					{
						if (!String.IsNullOrEmpty(fields))
							fields += ", ";

						fields += columns[i];
					}

					double ratio = calcPrimaryKeyRatio(table, fields, where, countRecords);

					if (ratio >= _threshold)
						list.Add(new PrimaryKeyItem(fields, ratio, indexColumn.Count));
				}
			}
			return list;
		}

		/// <summary>
		/// Returns every non-empty subset of 0..count-1 as ArrayLists of ints, largest first: the
		/// full set, then the complements of all i-element combinations for i from 1 to count-1.
		/// Example: count 3 yields {0,1,2}, {1,2}, {0,2}, {0,1}, {2}, {1}, {0}, which is 2^3 − 1 =
		/// 7 lists. A count of 0 yields one empty list.
		/// </summary>
		public static IList getCombinations(int count)
		{
			ArrayList listDestination = new ArrayList();
			ArrayList listBlock = new ArrayList(count);

			// all columns together
			for (int i = 0; i < count; i++)
				listBlock.Add(i);

			listDestination.Add(listBlock);

			// combinations with fewer columns
			for (int i = 1; i < count; i++)
			{
				int[] indexItems = new int[i];

				calc(count, indexItems, 0, 0, listDestination);
			}
			return listDestination;
		}

		/// <summary>
		/// Recursively fills values with strictly increasing indexes from start, so each
		/// combination appears once in ascending order. When the last slot is set, the indexes
		/// missing from values are copied into a new ArrayList and appended. values itself is
		/// reused across the recursion.
		/// </summary>
		private static void calc(int count, int[] values, int index, int start, ArrayList listBlock)
		{
			for (int i = start; i < count; i++)
			{
				values[index] = i;

				if (index + 1 < values.Length)
					calc(count, values, index + 1, i + 1, listBlock);
				else
				{
					int[] indexRest = new int[count - values.Length];
					int countRest = 0;

					for (int j = 0; j < count; j++)
					{
						if (Array.IndexOf(values, j) < 0)
							indexRest[countRest++] = j;
					}
					ArrayList listRest = new ArrayList();

					for (int j = 0; j < indexRest.Length; j++)
					{
						listRest.Add(indexRest[j]);
					}
					listBlock.Add(listRest);
				}
			}
		}

		/// <summary>
		/// Counts distinct combinations of the fields and divides that by the row count: 80
		/// distinct over 100 rows gives 0.8. DISTINCT with GROUP BY on the same columns returns the
		/// same distinct rows.
		/// </summary>
		private double calcPrimaryKeyRatio(string table, string fields, string where, int countRecords)
		{
			string sql;
			int count = 0;

			sql = "WITH [$Count$]( " + fields + " ) AS ( SELECT DISTINCT " + fields + " FROM " + table;

			if (!String.IsNullOrEmpty(where))
				sql += (" WHERE " + where);

			sql += (" GROUP BY " + fields + " )");
			sql += ("\nSELECT COUNT(*) AS [Count] FROM [$Count$]");

			using (IReader reader = new SqlServerProvider().GetTableReader(sql))
			{
				count = (int)reader.Read(0)[0];
			}
			// With no rows the division is 0/0, which is NaN. NaN fails the threshold test, so
			// nothing is added.
			return (double)count / countRecords;
		}
	}
}
