/*
 * Exposes primary-key analysis to SQL Server as table-valued functions returning Columns, Ratio
 * and ColumnsCount, one row per qualifying column set. PrimaryKey builds any IPrimaryKey from a
 * type name, an assembly and named parameters. PrimaryKeyAnalyse runs PrimaryKeyAnalyse with its
 * defaults. SQL Server calls fillRow to map each PrimaryKeyItem to a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Dependencies
{
	/// <summary>
	/// SQL-CLI implementation for dependencies analysis.
	/// This class implements a class from the SolreNia.Understand.Dependencies namespace.
	/// - SQLUnderstandPrimaryKey = PrimaryKeyAnalyse
	/// - SQLUnderstandForeignKey = ForeignKeyAnalyse
	/// </summary>
	public class SQLUnderstandPrimaryKey
	{
		[SqlFunction(DataAccess = DataAccessKind.Read, TableDefinition = "Columns NVARCHAR(4000), Ratio FLOAT, ColumnsCount INT", FillRowMethodName = "fillRow")]
		public static System.Collections.IEnumerable PrimaryKey(string table, string columns, string where, string type, string assemblyString, string namedParameters)
		{
			if (assemblyString.IndexOf(',') == -1)
				assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

			return ((IPrimaryKey)Compiler.CreateInstanceExtern(type, namedParameters, assemblyString)).Analyse(table, columns, where);
		}

		[SqlFunction(DataAccess = DataAccessKind.Read, TableDefinition = "Columns NVARCHAR(4000), Ratio FLOAT, ColumnsCount INT", FillRowMethodName = "fillRow")]
		public static System.Collections.IEnumerable PrimaryKeyAnalyse(string table, string columns, string where)
		{
			return new PrimaryKeyAnalyse().Analyse(table, columns, where);
		}

		private static void fillRow(object o, out SqlString columns, out SqlDouble ratio, out SqlInt32 countColumns)
		{
			PrimaryKeyItem m = (PrimaryKeyItem)o;

			// the values to be returned
			columns = m.Columns;
			ratio = m.Ratio;
			countColumns = m.CountColumns;
		}
	}
}
