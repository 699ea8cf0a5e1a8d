using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using SolreNia.Data;
using SolreNia.Data.Providers;
using SolreNia.Understand.Dependencies;
using SolreNia.Understand.Properties;
using SolreNia.Understand.Rules;
using Xunit;

namespace Core.Tests
{
	[Collection( "Database" )]
	public class UnderstandTests
	{
		static UnderstandTests()
		{
			Database.Sql( "CREATE TABLE Dept (DeptId INT, DeptName NVARCHAR(50)); INSERT INTO Dept VALUES (1, 'Sales'), (2, 'IT'), (3, 'HR');" +
				"CREATE TABLE Emp (EmpId INT, EmpName NVARCHAR(50), DeptId INT, Salary INT, Bonus INT, Hired DATETIME, Quit DATETIME);" +
				"INSERT INTO Emp VALUES (1, 'Ann', 1, 5000, 500, '2020-01-01', '2021-01-01'), (2, 'Bob', 1, 6000, 600, '2020-02-01', '2022-01-01')," +
				"(3, 'Cid', 2, 7000, 700, '2020-03-01', '2023-01-01'), (4, 'Dan', 9, 8000, 8000, '2020-04-01', NULL)" );
		}

		// J23: primary keys: share of distinct values; foreign keys: shared values and the values of one side only
		[Fact]
		public void FindKeys()
		{
			List<PrimaryKeyItem> keys = SQLUnderstandPrimaryKey.PrimaryKeyAnalyse( "Emp", "EmpId, DeptId", null ).Cast<PrimaryKeyItem>().ToList();
			Assert.Equal( new[] { "EmpId, DeptId", "EmpId" }, keys.Select( k => k.Columns ) );
			Assert.All( keys, k => Assert.Equal( 1, k.Ratio ) );
			PrimaryKeyItem dept = SQLUnderstandPrimaryKey.PrimaryKey( "Emp", "DeptId", null, "SolreNia.Understand.Dependencies.PrimaryKeyAnalyse", "Core", "Threshold=0.5" ).Cast<PrimaryKeyItem>().Single();
			Assert.Equal( 3.0 / 4, dept.Ratio );

			// Emp.DeptId (1, 1, 2, 9) -> Dept.DeptId (1, 2, 3): 2 shared values, 9 and 3 on one side only: 2 / 4
			ForeignKeyItem fk = SQLUnderstandForeignKey.ForeignKeyAnalyse( "Emp", "DeptId", null, "Dept", "DeptId", null ).Cast<ForeignKeyItem>().Single();
			Assert.Equal( "Emp.DeptId <==> Dept.DeptId", fk.Relation );
			Assert.Equal( new int?[] { 2, 1, 1 }, new[] { fk.SharedValues, fk.LeftValues, fk.RightValues } );
			Assert.Equal( 0.5, fk.Ratio, 10 );
			// a NULL in the other column leaves the values of one side only as they are: 2 and 3 of Dept
			Database.Sql( "CREATE TABLE FkRef (Ref INT); INSERT INTO FkRef VALUES (1), (NULL)" );
			fk = SQLUnderstandForeignKey.ForeignKeyAnalyse( "Dept", "DeptId", null, "FkRef", "Ref", null ).Cast<ForeignKeyItem>().Single();
			Assert.Equal( new int?[] { 1, 2, 0 }, new[] { fk.SharedValues, fk.LeftValues, fk.RightValues } );
			Assert.Equal( new[] { "Emp.EmpId <==> Dept.DeptId" }, SQLUnderstandForeignKey.ForeignKey( "Emp", "EmpId, DeptId", null, "Dept", "DeptId", null, "SolreNia.Understand.Dependencies.ForeignKeyAnalyse", "Core", "Threshold=0.7" ).Cast<ForeignKeyItem>().Select( f => f.Relation ) );
			Assert.Equal( new[] { "Emp.DeptId <==> Dept.DeptId", "Emp.DeptId <==> Dept.DeptName" }, SQLUnderstandForeignKey.ForeignKeyTextMatchingAnalyse( "Emp", "EmpId, DeptId", null, "Dept", "DeptId, DeptName", null ).Cast<ForeignKeyItem>().Select( f => f.Relation ) );
		}

		// J24: Salary >= Bonus in 4 of 4 rows, Hired < Quit in 3 of 3 (NULL left out), Salary > Bonus in 3 of 4
		[Fact]
		public void InduceRules()
		{
			List<LearnedRule> rules = SQLUnderstandRules.RuleInductionOperator( "Emp", "Salary, Bonus, Hired, Quit", null ).Cast<LearnedRule>().ToList();
			Assert.Equal( new[] { "[Salary] >= [Bonus]", "[Hired] < [Quit]" }, rules.Select( r => r.Rule ) );
			Assert.Equal( new int?[] { 4, 3 }, rules.Select( r => r.Frequency ) );
			Assert.All( rules, r => Assert.Equal( 1, r.Support ) );
			rules = SQLUnderstandRules.RuleInduction( "Emp", "Salary, Bonus", null, "SolreNia.Understand.Rules.OperatorRuleInduction", "Core", "MinSupport=0.5" ).Cast<LearnedRule>().ToList();
			Assert.Equal( "[Salary] > [Bonus]", rules.Single().Rule );
			Assert.Equal( 0.75, rules.Single().Support );
			Assert.Null( rules.Single().Confidence );
			// expected confidence: share of the result among all records; lift: confidence over it
			LearnedRule learned = new LearnedRule( "[Salary] > [Bonus]", 2, 4, 5, 10 );
			Assert.Equal( 0.5, learned.ExpectedConfidence );
			Assert.Equal( 1, learned.Lift );
			// the induction reads a table again after Reset, a reader with parameters among them
			IReader reader = new SqlServerProvider().GetTableReader( "SELECT EmpName FROM Emp WHERE EmpId = @id", new IDbDataParameter[] { new SqlParameter( "@id", 2 ) } );
			reader.Read();
			reader.Reset();
			Assert.Equal( "Bob", reader.Read()[0] );
		}

		// J22: the property lists read the table over a SqlConnection of their own, outside SQL Server in the catalog
		// AdventureWorks; each of Core's IDataProperty types gives one figure a column, under a name of its own
		[Fact]
		public void Profile()
		{
			Database.Sql( "CREATE TABLE Goods (Id INT, Name NVARCHAR(40), Price FLOAT, Stock INT);" +
				"INSERT INTO Goods VALUES (1, 'Saw', 12.5, 3), (2, 'Nail', -1, 500), (3, 'Hammer', 0, 7), (4, 'Saw', 30, NULL);" +
				"CREATE TABLE [Goods Sold] ([Sold On] DATETIME)" );
			string folder = SqlServerStandIn.SqlServerConnection.DataFolder;
			File.Copy( Path.Combine( folder, "q.db" ), Path.Combine( folder, "AdventureWorks.db" ), true );
			List<DataItem> items = SQLUnderstandDataProperties.PropertyListDataGeneric( "Goods", "Id, Name, Price, Stock", null, null ).Cast<DataItem>().ToList();
			int types = typeof( IDataProperty ).Assembly.GetExportedTypes().Count( t => !t.IsAbstract && !t.IsInterface && t.GetInterface( "IDataProperty" ) != null );
			Assert.Equal( types * 4, items.Count );
			Assert.Equal( types, items.Select( i => i.Name ).Distinct().Count() );
			Assert.Equal( new[] { "4", "4", "4", "3" }, items.Where( i => i.Name == "Common.CountNotNull" ).Select( i => i.Value ) );
			Assert.Equal( "-1 | 0 | 12.5 | 30", items.Single( i => i.Column == "Price" && i.Name == "Common.Min" ).Value );
			// the condition's rows only
			Assert.Equal( "2", SQLUnderstandDataProperties.PropertyListData( "Goods", "Stock", "Stock > 3", "SolreNia.Understand.Properties.DataPropertyListGeneric", "Core", "" )
				.Cast<DataItem>().Single( i => i.Name == "Common.CountNotNull" ).Value );
			List<SchemaItem> schema = SQLUnderstandSchemaProperties.PropertyListSchemaGeneric( "Goods", "Id, Price" ).Cast<SchemaItem>().ToList();
			Assert.Equal( new[] { "System.Int32", "System.Double" }, schema.Where( s => s.Name == "DataType" ).Select( s => s.Value ) );
			// names are read as names, also with a blank in them
			Assert.Equal( "System.DateTime", SQLUnderstandSchemaProperties.PropertyListSchemaGeneric( "Goods Sold", "Sold On" ).Cast<SchemaItem>().Single( s => s.Name == "DataType" ).Value );
		}
	}
}
