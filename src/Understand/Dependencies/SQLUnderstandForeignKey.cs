/*
 * Exposes foreign-key analysis to SQL Server as table-valued functions returning Relation,
 * SharedValues, LeftValues, RightValues and Ratio. Each function returns a list of ForeignKeyItem,
 * and SQL Server calls fillRow once per item to map it to those columns. ForeignKey builds an
 * analyser from a type name, an assembly and named parameters, so any IForeignKey can run.
 * ForeignKeyAnalyse and ForeignKeyTextMatchingAnalyse use the built-in value-based and name-based
 * analysers with their defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Dependencies
{
	/// <summary>
	/// Understand foreign key
	/// </summary>
	public class SQLUnderstandForeignKey
	{
		[SqlFunction(DataAccess = DataAccessKind.Read, TableDefinition = "Relation NVARCHAR(512), SharedValues INTEGER, LeftValues INTEGER, RightValues INTEGER, Ratio FLOAT", FillRowMethodName = "fillRow")]
		public static System.Collections.IEnumerable ForeignKey(string table1, string columns1, string where1, string table2, string columns2, string where2, string type, string assemblyString, string namedParameters)
		{
			if (assemblyString.IndexOf(',') == -1)
				assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

			return ((IForeignKey)Compiler.CreateInstanceExtern(type, namedParameters, assemblyString)).Analyse(table1, columns1, where1, table2, columns2, where2);
		}

		[SqlFunction(DataAccess = DataAccessKind.Read, TableDefinition = "Relation NVARCHAR(512), SharedValues INTEGER, LeftValues INTEGER, RightValues INTEGER, Ratio FLOAT", FillRowMethodName = "fillRow")]
		public static System.Collections.IEnumerable ForeignKeyAnalyse(string table1, string columns1, string where1, string table2, string columns2, string where2)
		{
			return new ForeignKeyAnalyse().Analyse(table1, columns1, where1, table2, columns2, where2);
		}

		[SqlFunction(DataAccess = DataAccessKind.Read, TableDefinition = "Relation NVARCHAR(512), SharedValues INTEGER, LeftValues INTEGER, RightValues INTEGER, Ratio FLOAT", FillRowMethodName = "fillRow")]
		public static System.Collections.IEnumerable ForeignKeyTextMatchingAnalyse(string table1, string columns1, string where1, string table2, string columns2, string where2)
		{
			return new ForeignKeyTextMatching().Analyse(table1, columns1, where1, table2, columns2, where2);
		}

		private static void fillRow(object o, out SqlString relation, out SqlInt32 sharedValues, out SqlInt32 leftValues, out SqlInt32 rightValues, out SqlDouble ratio)
		{
			ForeignKeyItem m = (ForeignKeyItem)o;

			// the values to be returned
			relation = m.Relation;
			// Null counts, as produced by the name-matching analyser, become SQL NULL rather than
			// zero.
			sharedValues = m.SharedValues.HasValue ? m.SharedValues.Value : SqlInt32.Null;
			leftValues = m.LeftValues.HasValue ? m.LeftValues.Value : SqlInt32.Null;
			rightValues = m.RightValues.HasValue ? m.RightValues.Value : SqlInt32.Null;
			ratio = m.Ratio;
		}
	}
}
