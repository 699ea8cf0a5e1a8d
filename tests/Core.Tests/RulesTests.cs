/*
 * Exercises the rule repository through SQLRuleManager and SQLImproveRules. Each test uses an
 * Orders table and a rule-code prefix of its own, so rows in the shared q.Repository tables do not
 * collide. ExecRule, Valid, Invalid, Log and the Improve calls find a rule by its code, while
 * ExecRules selects rules by table, event and status. Results are checked in three ways: by the
 * exceptions thrown, by the text returned from Database.Output, or by querying the repository
 * tables and the data tables directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using SolreNia.Control;
using SolreNia.Improve;
using SolreNia.Rules;
using Rule = SolreNia.Rules.Rule;
using Xunit;

namespace Core.Tests
{
	/// <summary>
	/// Rules on the table Orders (Amount 10, -5, 20, NULL): a condition rule, an action rule, an expression rule.
	/// RuleManager's cache is refreshed by hand where the CLR trigger on Repository.Rules would do it.
	/// </summary>
	[Collection( "Database" )]
	public class RulesTests
	{
		/// <summary>
		/// Amounts 10 and 20 pass Amount &gt;= 0 and -5 breaks it. The NULL amount of row 4 counts
		/// as neither valid nor invalid in the quality figures.
		/// </summary>
		static void Orders( string table )
		{
			Database.Sql( "CREATE TABLE " + table + " (Id INT, Amount FLOAT, Status NVARCHAR(20));" +
				"INSERT INTO " + table + " VALUES (1, 10, 'new'), (2, -5, 'new'), (3, 20, 'new'), (4, NULL, 'new')" );
		}

		static void Rules( string prefix, string table )
		{
			// Importance 2 makes this rule weigh double in the aggregate indicator of
			// QualityFigures.
			SQLRuleManager.InsertRule( prefix + "Amount", "OnApplication", "Amount >= 0", null, "Finance", "active", 2, table );
			SQLRuleManager.InsertRule( prefix + "Check", "OnApplication", "Status = 'new'", "UPDATE " + table + " SET Status = 'checked' WHERE Status = 'new'", "Process", "active", 1, table );
			SQLRuleManager.InsertRule( prefix + "Volume", "OnApplication", "BOOL{(SELECT COUNT(*) FROM " + table + ")} > 3", null, "Volume", "active", 1, table );
			// Reloads the rules after the inserts, so that ExecRule and the other by-code calls
			// below can find them.
			RuleManager.RefreshRules();
		}

		// J10: keep the rule repository
		[Fact]
		public void KeepRepository()
		{
			Orders( "KeepOrders" );
			Rules( "Keep", "KeepOrders" );
			List<Rule> rules = SQLRuleManager.Rules().Cast<Rule>().Where( r => r.Code.StartsWith( "Keep" ) ).ToList();
			// The codes are sorted so the comparison does not depend on the order Rules() returns.
			Assert.Equal( new[] { "KeepAmount", "KeepCheck", "KeepVolume" }, rules.Select( r => r.Code ).OrderBy( c => c ) );
			// The event is read back in lower case, although it was inserted as OnApplication.
			Assert.Equal( "onapplication", rules[0].RuleEvent );
			Assert.Throws<ArgumentException>( () => SQLRuleManager.InsertRule( "KeepAmount", "OnApplication", "Amount > 0", null, "Finance", "active", 1, "KeepOrders" ) );

			// An IF ... THEN condition passes the check; each of the next three calls breaks the
			// condition, the action or the expression syntax.
			SQLRuleManager.CheckSyntax( "KeepOrders", "IF Status = 'new' THEN Amount > 0", null );
			Assert.ThrowsAny<Exception>( () => SQLRuleManager.CheckSyntax( "KeepOrders", "Amount >= ", null ) );
			Assert.ThrowsAny<Exception>( () => SQLRuleManager.CheckSyntax( "KeepOrders", null, "UPDATE KeepOrders SET" ) );
			Assert.ThrowsAny<Exception>( () => SQLRuleManager.CheckSyntax( "KeepOrders", "BOOL{(SELECT COUNT(* FROM KeepOrders)} > 3", null ) );

			// UpdateRule reports one affected row, and the status change to inactive is then read
			// back from the repository.
			Assert.Equal( "(1 record(s) affected)\n", Database.Output( () => SQLRuleManager.UpdateRule( "KeepCheck", "KeepCheck", "OnApplication", "Status = 'new'", null, "Process", "inactive", 5, "KeepOrders" ) ) );
			Assert.Equal( "inactive", Database.Sql( "SELECT Status FROM q.Repository.Rules WHERE Code = 'KeepCheck'" ).Rows[0][0] );
			Assert.Equal( "(1 record(s) affected)\n", Database.Output( () => SQLRuleManager.DeleteRule( "KeepCheck" ) ) );
			Assert.Equal( 0, Database.Sql( "SELECT * FROM q.Repository.Rules WHERE Code = 'KeepCheck'" ).Rows.Count );
		}

		// J11: run and check rules
		[Fact]
		public void RunAndCheck()
		{
			Orders( "RunOrders" );
			Rules( "Run", "RunOrders" );

			// action rule: its condition finds rows, so the action runs
			SQLRuleManager.ExecRule( "RunCheck" );
			// All four rows had Status 'new', so the action marks all four as checked, including
			// the row with a NULL amount.
			Assert.Equal( 4, Database.Sql( "SELECT COUNT(*) FROM RunOrders WHERE Status = 'checked'" ).Rows[0][0] );
			// expression rule holds (4 rows > 3)
			SQLRuleManager.ExecRule( "RunVolume" );
			Database.Sql( "DELETE FROM RunOrders WHERE Id = 4" );
			// Once row 4 is deleted, three rows remain, so COUNT(*) > 3 fails and ExecRule throws.
			Exception violated = Assert.ThrowsAny<Exception>( () => SQLRuleManager.ExecRule( "RunVolume" ) );
			Assert.Contains( "Rule 'RunVolume' is violated!", violated.Message );
			Assert.Equal( "Info: SELECT * FROM RunOrders WHERE Amount >= 0\n1\t10\tchecked\n3\t20\tchecked\n", Database.Output( () => SQLRuleManager.Valid( "RunAmount", null ) ) );
			// Invalid wraps the condition in NOT; row 4 is already gone, and NOT over a NULL
			// comparison would not list it either.
			Assert.Equal( "Info: SELECT * FROM RunOrders WHERE  NOT ( Amount >= 0 )\n2\t-5\tchecked\n", Database.Output( () => SQLRuleManager.Invalid( "RunAmount", null ) ) );
			// condition rule with a breaking row: its rows are listed, then the rule is violated
			Assert.Matches( "^Info: .*\n2\t-5\tchecked\n[\\s\\S]*Rule 'RunAmount' is violated!", Database.Output( () => SQLRuleManager.ExecRule( "RunAmount" ) ) );
			Assert.Contains( "Rule 'RunAmount' is violated!", Database.Output( () => SQLRuleManager.ExecRules( "RunOrders", "OnApplication", "active" ) ) );
			Assert.ThrowsAny<Exception>( () => SQLRuleManager.ExecRule( "RunNone" ) );

			// an OnInsert rule: its INSTEAD OF trigger is not rebuilt, so the test does the trigger's part; an inactive rule is not run
			Assert.Throws<NotSupportedException>( () => SQLRuleManager.InsertRule( "RunInsert", "OnInsert", "Amount >= 0", null, "Finance", "active", 1, "q.dbo.RunOrders" ) );
			SQLRuleManager.InsertRule( "RunOff", "OnInsert", "Amount > 5", null, "Finance", "inactive", 1, "q.dbo.RunOrders" );
			RuleManager.RefreshRules();
			// q.temp.inserted and q.temp.deleted take the part of a trigger's inserted and deleted
			// tables; WHERE 1 = 0 copies the columns of RunOrders without any rows.
			Database.Sql( "SELECT * INTO q.temp.inserted FROM RunOrders WHERE 1 = 0; SELECT * INTO q.temp.deleted FROM RunOrders WHERE 1 = 0;" +
				"INSERT INTO q.temp.inserted VALUES (7, 1.5, 'new')" );
			// Amount 1.5 passes the active RunInsert rule, so the row reaches RunOrders; the
			// inactive RunOff rule (Amount > 5) is not applied.
			SQLRuleManager.ExecRules( "q.dbo.RunOrders", "OnInsert", "active" );
			Assert.Equal( 1.5, Database.Sql( "SELECT Amount FROM RunOrders WHERE Id = 7" ).Rows[0][0] );
			Database.Sql( "DELETE FROM q.temp.inserted; INSERT INTO q.temp.inserted VALUES (8, -1, 'new')" );
			// Amount -1 breaks RunInsert, and the count below shows that row 8 was not inserted.
			Assert.Contains( "Rule 'RunInsert' is violated!", Database.Output( () => SQLRuleManager.ExecRules( "q.dbo.RunOrders", "OnInsert", "active" ) ) );
			Database.Sql( "DROP TABLE q.temp.inserted; DROP TABLE q.temp.deleted" );
			Assert.Equal( 0, Database.Sql( "SELECT COUNT(*) FROM RunOrders WHERE Id = 8" ).Rows[0][0] );
			// OnUpdate finds the row by all values of q.temp.deleted, a FLOAT among them
			Database.Sql( "INSERT INTO RunOrders VALUES (9, 12.345678901, 'new'); SELECT * INTO q.temp.deleted FROM RunOrders WHERE Id = 9;" +
				"SELECT * INTO q.temp.inserted FROM RunOrders WHERE Id = 9; UPDATE q.temp.inserted SET Amount = 2" );
			// Row 9 changes from 12.345678901 to 2, so the row must be matched on a FLOAT value.
			SQLRuleManager.ExecRules( "q.dbo.RunOrders", "OnUpdate", "active" );
			Database.Sql( "DROP TABLE q.temp.inserted; DROP TABLE q.temp.deleted" );
			Assert.Equal( 2.0, Database.Sql( "SELECT Amount FROM RunOrders WHERE Id = 9" ).Rows[0][0] );
			// OnDelete finds the row by a date with milliseconds
			Database.Sql( "CREATE TABLE RunDates (Id INT, Booked DATETIME); INSERT INTO RunDates VALUES (1, '2020-01-02 10:00:00.123');" +
				"SELECT * INTO q.temp.deleted FROM RunDates; SELECT * INTO q.temp.inserted FROM RunDates WHERE 1 = 0" );
			// The deleted copy holds the only RunDates row, so the table ends up empty.
			SQLRuleManager.ExecRules( "q.dbo.RunDates", "OnDelete", "active" );
			Database.Sql( "DROP TABLE q.temp.inserted; DROP TABLE q.temp.deleted" );
			Assert.Equal( 0, Database.Sql( "SELECT COUNT(*) FROM RunDates" ).Rows[0][0] );
			// the table's triggers stay for its active OnInsert rule when another rule turns inactive (the stand-in refuses them)
			Assert.Throws<NotSupportedException>( () => SQLRuleManager.UpdateRule( "RunOff", "RunOff", "OnInsert", "Amount > 5", null, "Finance", "inactive", 1, "q.dbo.RunOrders" ) );

			SQLRuleManager.Log( "RunAmount", true );
			// Log writes the rule's result into RulesLog, where the Invalid flag is read back as
			// true.
			Assert.Equal( true, Database.Sql( "SELECT Invalid FROM q.Repository.RulesLog WHERE Code = 'RunAmount'" ).Rows[0][0] );
			Assert.Throws<ArgumentException>( () => SQLRuleManager.Log( "RunNone", true ) );
		}

		// J12: correcting data by rule
		[Fact]
		public void CorrectByRule()
		{
			Orders( "FixOrders" );
			SQLRuleManager.InsertRule( "FixRange", "OnApplication", "Amount > 15 OR Amount < 0", null, "Finance", "active", 1, "FixOrders" );
			Rules( "Fix", "FixOrders" );
			// Returns the ids matching a WHERE clause, in ascending order, for comparison with
			// expected arrays.
			Func<string, object[]> ids = where => Database.Sql( "SELECT Id FROM FixOrders WHERE " + where + " ORDER BY Id" ).Rows.Cast<DataRow>().Select( r => r[0] ).ToArray();
			// the caller's WHERE and the rule's condition, which holds an OR
			SQLImproveRules.UpdateValid( "FixRange", "Status = 'odd' WHERE Id > 2" );
			// FixRange holds for ids 2 (-5) and 3 (20); the caller's Id > 2 narrows this to id 3.
			Assert.Equal( new object[] { 3 }, ids( "Status = 'odd'" ) );
			SQLImproveRules.DeleteInvalid( "FixAmount" );
			// Row 2 is the only row where Amount >= 0 is false; row 4 stays because its NULL
			// amount is not invalid.
			Assert.Equal( new object[] { 1, 3, 4 }, ids( "1 = 1" ) );
			SQLImproveRules.UpdateInvalid( "FixRange", "Amount = 0" );
			// Among ids 1, 3 and 4, only id 1 (Amount 10) breaks FixRange; row 4's NULL amount
			// does not count as invalid.
			Assert.Equal( new object[] { 1 }, ids( "Amount = 0" ) );
			SQLImproveRules.DeleteValid( "FixRange" );
			// Row 3 (Amount 20) is the only valid row left, so ids 1 and 4 remain.
			Assert.Equal( new object[] { 1, 4 }, ids( "1 = 1" ) );
		}

		// J13: quality figures and trend; checked by hand: Amount 2 valid, 1 invalid; Status 4 valid; Volume holds
		[Fact]
		public void QualityFigures()
		{
			Orders( "KpiOrders" );
			// a rule on a table without rows: no indicator
			Database.Sql( "CREATE TABLE KpiReturns (Amount FLOAT)" );
			// KpiReturns has no rows, so this rule's trend row carries a NULL indicator.
			SQLRuleManager.InsertRule( "EmptyReturns", "OnApplication", "Amount >= 0", null, "Finance", "active", 1, "KpiReturns" );
			Rules( "Kpi", "KpiOrders" );
			// Rows 1 and 2 become checked, which leaves 2 of 4 rows satisfying Status = 'new' for
			// KpiCheck.
			Database.Sql( "UPDATE KpiOrders SET Status = 'checked' WHERE Id < 3" );
			SQLRuleManager.UpdateStatistics();
			DataTable rules = Database.Sql( "SELECT Code, Invalid, Valid, Indicator FROM q.Repository.Rules WHERE Code LIKE 'Kpi%' ORDER BY Code" );
			// Indicator is valid / (valid + invalid) * 100: 2 of 3 gives 200 / 3, 2 of 4 gives 50
			// and 1 of 1 gives 100.
			Assert.Equal( new object[] { "KpiAmount", 1, 2, 200f / 3 }, rules.Rows[0].ItemArray );
			Assert.Equal( new object[] { "KpiCheck", 2, 2, 50f }, rules.Rows[1].ItemArray );
			Assert.Equal( new object[] { "KpiVolume", 0, 1, 100f }, rules.Rows[2].ItemArray );
			Assert.Equal( 3, SQLRuleManager.RulesTrend().Cast<RuleTrend>().Count( t => t.Code.StartsWith( "Kpi" ) ) );
			Assert.Null( SQLRuleManager.RulesTrend().Cast<RuleTrend>().Single( t => t.Code == "EmptyReturns" ).Indicator );

			// importance-weighted: (2 * 66.67 + 1 * 50 + 1 * 100) / 4
			double expected = ( 2 * 200.0 / 3 + 50 + 100 ) / 4;
			Assert.Equal( expected, SQLControl.AggregateIndicator( "Code LIKE 'Kpi%'" ).Value, 4 );
			// A filter that matches no rule gives SQL NULL.
			Assert.True( SQLControl.AggregateIndicator( "Code = 'None'" ).IsNull );
			AggregateIndicator now = SQLRuleManager.AggregateIndicator( "Rules.Code LIKE 'Kpi%'", new SqlDateTime( 2020, 1, 1 ), SqlDateTime.Null ).Cast<AggregateIndicator>().Single();
			// With an open end the single aggregate row carries today's date; the range in the
			// next call ends before today and holds no trend rows.
			Assert.Equal( expected, now.Indicator.Value, 4 );
			Assert.Equal( DateTime.Today, now.Date );
			Assert.Empty( SQLRuleManager.AggregateIndicator( "Rules.Code LIKE 'Kpi%'", new SqlDateTime( 2020, 1, 1 ), new SqlDateTime( 2020, 2, 1 ) ).Cast<AggregateIndicator>() );
			// a trend row without a group has no date
			Database.Sql( "INSERT INTO q.Repository.RulesTrend (Code, Date, Invalid, Valid, Indicator, [Group]) VALUES ('KpiAmount', GETDATE(), 0, 1, 100, NULL)" );
			Assert.Contains( SQLRuleManager.AggregateIndicator( "Rules.Code LIKE 'Kpi%'", new SqlDateTime( 2020, 1, 1 ), SqlDateTime.Null ).Cast<AggregateIndicator>(), a => a.Date == null );
			// a rule without a condition: every record is valid
			Rule link = new Rule( "OnApplication", "", "UPDATE KpiOrders SET Status = 'new'", "KpiLink", "Process", "active", 1, "KpiOrders" );
			// KpiOrders has four rows, so the counts are 4 valid and 0 invalid.
			Assert.Equal( new[] { 4, 0 }, new[] { link.ValidActual, link.InvalidActual } );
		}
	}
}
