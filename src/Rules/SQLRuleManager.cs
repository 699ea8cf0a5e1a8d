/*
 * Exposes a rule engine to SQL Server as CLR procedures, table-valued functions and a trigger, all
 * working on the rule list kept by RuleManager. InsertRule, UpdateRule and DeleteRule store a
 * rule, then installTrigger drops and recreates INSTEAD OF triggers on the rule's table. Those
 * triggers copy the pending rows into q.temp.inserted and q.temp.deleted and call ExecRules.
 * ExecRules picks the rules matching the table, event and status and applies each through
 * callRule, which either throws on a violated condition or runs the rule's action SQL. updateTable
 * then replays the staged rows onto the real table, because an INSTEAD OF trigger replaces the
 * original statement. The table-valued functions return RuleManager collections, which SQL Server
 * turns into rows through the matching fill method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using SolreNia.Data.Providers;
using SolreNia.Data;
using SolreNia.Repository;

namespace SolreNia.Rules
{
	/// <summary>
	/// Every member is static, so each call reads rules from RuleManager again and nothing is kept
	/// between calls.
	/// </summary>
	public class SQLRuleManager
	{
		#region Public functions

		///<summary>
		/// Executes all rules
		///</summary>
		[SqlProcedure()]
		public static void ExecRules( string table, string firedEvent, string status )
		{
			// Counts the rules for which callRule returned true, including condition-plus-action
			// rules whose condition matched no rows and whose action therefore did not run.
			int rulesFired = 0;

			// Execute all rules
			foreach( Rule rule in RuleManager.Rules )
			{
				// Rule valid?
				string ruleEvent = rule.RuleEvent.ToLower().Trim();
				// firedEvent is normalised in place, so callRule and updateTable receive the
				// lower-cased value, which matters because callRule compares it without lowering;
				// with no rules the loop never runs and updateTable, which lowers the event
				// itself, gets the raw text.
				firedEvent = firedEvent.ToLower().Trim();
				
				// Table names match ignoring case and surrounding spaces, e.g. " Shop.dbo.Orders"
				// matches "shop.dbo.orders".
				if( rule.Table.ToLower().Trim() != table.ToLower().Trim() )
					continue; // Parameters not valid

				// An OnChange rule takes on whichever data event fired, so one rule covers
				// inserts, updates and deletes; for any other event, e.g. "ontimer", it stays
				// "onchange" and the equality test below skips it.
				if( ruleEvent == "onchange" )
				{
					if( firedEvent == "ondelete" || firedEvent == "oninsert" || firedEvent == "onupdate" )
						ruleEvent = firedEvent;
				}

				if( ruleEvent != firedEvent )
					continue; // Parameters not valid

				// The status must equal the one written into the calling trigger by
				// installTrigger, so rules with a different status on the same table are skipped.
				if( rule.Status.ToLower().Trim() != status.ToLower().Trim() )
					continue; // Parameters not valid

				// When callRule throws for a violated condition, the loop, the remaining rules and
				// updateTable are all skipped, so the staged rows are not written to the table.
				if( callRule( rule, firedEvent ) )
				{
					// SqlContext.IsAvailable is false outside the SQL Server CLR host, so messages
					// are sent only when running inside a server call.
					if( SqlContext.IsAvailable )
						SqlContext.Pipe.Send( String.Format( "(Rule '{0}' ({1} | {2}) has been called)", rule.Code, rule.Category, rule.Status ) );

					rulesFired++;
				}
			}

			// Now insert all inserted records in the table
			updateTable( table, firedEvent );

			if( SqlContext.IsAvailable )
				SqlContext.Pipe.Send( String.Format( "({0} rule(s) called)", rulesFired ) );
		}


		///<summary>
		/// Executes a rule
		///</summary>
		[SqlProcedure()]
		public static void ExecRule( string code )
		{
			// A fresh RuleManager is indexed by code; the check below treats a null result as an
			// unknown code.
			Rule rule = new RuleManager()[code];

			if( rule == null )
				throw new Exception( "Rule with code '" + code + "' does'nt exist!" );

			// "onapplication" makes callRule test the condition against the rule's own table
			// instead of the staged rows, and the rule's table and status are not filtered as in
			// ExecRules.
			callRule( rule, "onapplication" );
		}

		///<summary>
		/// Executes a rule with a specific event
		///</summary>
		public static void ExecRuleWithEvent( string code, string firedEvent )
		{
			Rule rule = new RuleManager()[code];

			if( rule == null )
				throw new Exception( "Rule with code '" + code + "' does'nt exist!" );

			// The caller's event picks the table callRule reads: "onapplication" or "ontimer" use
			// the rule's table, any other event the staged inserted rows. callRule compares some
			// events case-sensitively and this text is passed on as given.
			callRule( rule, firedEvent );
		}

		///<summary>
		/// This SQL Trigger sets the modified date of the rules table
		///</summary>
		[SqlTrigger( Target = "Repository.Rules", Event = "FOR INSERT, UPDATE, DELETE" )]
		public static void RulesTrigger()
		{
			// Fires on any insert, update or delete on Repository.Rules. It reloads the rule list
			// so later calls see the change, then records the current time as text under the
			// "RulesChanged" key.
			RuleManager.RefreshRules();
			ConfigurationRepository.Set( "RulesChanged", DateTime.Now.ToString() );
		}

		[SqlFunction( IsDeterministic = false, DataAccess = DataAccessKind.Read, TableDefinition = "Code NVARCHAR(250), RuleEvent NVARCHAR(MAX), RuleCondition NVARCHAR(MAX), RuleAction NVARCHAR(MAX), Category NVARCHAR(MAX), Status NVARCHAR(MAX), Importance INT, Created DATETIME, Updated DATETIME, [Table] NVARCHAR(MAX), Invalid INT, Valid INT, Indicator REAL ", FillRowMethodName="fillRow" )]
		public static IEnumerable Rules()
		{
			// SQL Server enumerates this and calls fillRow for each item, so the 13 columns of
			// TableDefinition must match fillRow's 13 out parameters in order and type.
			return RuleManager.Rules;
		}

		[SqlFunction( IsDeterministic = false, DataAccess = DataAccessKind.Read, 
			TableDefinition = "Code NVARCHAR(250), Date DATETIME, Invalid INT, Valid INT, Indicator REAL", 
			FillRowMethodName="fillRowTrend" )]
		public static IEnumerable RulesTrend()
		{
			// Each RuleTrend item becomes one row through fillRowTrend, with the five columns
			// declared above.
			return RuleManager.RulesTrend;
		}

		[SqlFunction( IsDeterministic = false, DataAccess = DataAccessKind.Read,
			TableDefinition = "Indicator REAL, Date DATETIME",
			FillRowMethodName = "fillRowAggregate" )]
		public static IEnumerable AggregateIndicator( string where, SqlDateTime start, SqlDateTime end )
		{
			// Check variables
			DateTime? _start = null;
			// A NULL SqlDateTime becomes a null DateTime? and is passed to RuleManager as an open
			// bound. IsNull is checked first because reading Value on a null SqlDateTime throws
			// SqlNullValueException.
			DateTime? _end = null;

			if( !start.IsNull )
				_start = start.Value;

			if( !end.IsNull )
				_end = end.Value;

			return RuleManager.AggregateIndicator( where, _start, _end );
		}

		// 
		// Snapshot KPIs, to InvalidRecords table for quick access
		//
		[SqlProcedure()]
		public static void UpdateStatistics() 
		{
			// Sums the counts RuleManager.UpdateStatistics returns for each rule; this total is
			// what the client is told.
			int count = 0;

			// Create snapshot ID
			string snapshotId = DateTime.Now.ToShortDateString() + "#" + Guid.NewGuid().ToString();

			// All rules in this run share one snapshot id made of the short date in the server's
			// culture format, a '#' and a new GUID, so their statistics can be grouped as one
			// snapshot.
			foreach( Rule rule in RuleManager.Rules ) 
			{
				// Update statistics of rule
				count += RuleManager.UpdateStatistics( rule, snapshotId );
			}

			if( SqlContext.IsAvailable )
				SqlContext.Pipe.Send( string.Format( "({0} rule(s) updated)", count ) );
		}

		[SqlProcedure()]
		public static void InsertRule( string code, string ruleEvent, string ruleCondition, string ruleAction, string category, string status, int importance, string table )
		{
			// Holds the row count RuleManager.InsertRule reports, echoed to the client.
			int retValue;

			// Already exists?
			if( new RuleManager()[code.Trim()] != null )
			{
				// The duplicate check uses the trimmed code, so " R1 " is rejected when "R1"
				// exists; the stored rule still receives the code as passed in.
				string message = "Rule with code '" + code + "' does already exist!";

				if( SqlContext.IsAvailable )
					SqlContext.Pipe.Send( message );

				throw new ArgumentException( message );
			}
			else
			{
				// The Rule constructor takes event, condition and action before code, an order
				// different from this procedure's parameters.
				Rule rule = new Rule( ruleEvent, ruleCondition, ruleAction, code, category, status, importance, table );
				
				retValue = RuleManager.InsertRule( rule );

				// Rebuilds the table's triggers from this rule's event and status. Rules without a
				// table or event, and ontimer or onapplication rules, get no trigger.
				installTrigger( rule );

				if( SqlContext.IsAvailable )
					SqlContext.Pipe.Send( String.Format( "({0} record(s) affected)", retValue ) );
			}
		}

		[SqlProcedure()]
		public static void UpdateRule( string searchCode, string code, string ruleEvent, string ruleCondition, string ruleAction, string category, string status, int importance, string table )
		{
			Rule rule = new RuleManager()[code.Trim()];

			// searchCode selects the stored rule to replace, while code carries the code the rule
			// has after the update.
			rule = new Rule( ruleEvent, ruleCondition, ruleAction, code, category, status, 
				importance, table );

			int retValue = RuleManager.UpdateRule( searchCode, rule );

			installTrigger(rule);

			SqlContext.Pipe.Send( String.Format( "({0} record(s) affected)", retValue ) );
		}

		[SqlProcedure()]
		public static void DeleteRule( string searchCode )
		{
			// The rule is read before it is deleted, so its table, event and code are still known
			// afterwards.
			Rule rule = new RuleManager()[searchCode];

			int retValue = RuleManager.DeleteRule( searchCode );
			
			if( rule != null )
			{
				// hasRule stays true only if no rule in RuleManager.Rules has the same table,
				// compared ignoring case; one match clears it.
				bool hasRule = true;

				foreach( Rule rl in RuleManager.Rules )
				{
					if( rl.Table.ToLower() == rule.Table.ToLower() )
					{
						hasRule = false;
						break;
					}
				}

				if( hasRule )
				{
					// A rule with status "inactive" makes installTrigger drop the table's three
					// triggers and stop before recreating them, unless another active data-event
					// rule on that table sets the status back to active.
					installTrigger( new Rule( rule.RuleEvent, null, null, rule.Code, null, "inactive", 0, rule.Table ) );
				}
			}

			SqlContext.Pipe.Send( String.Format( "({0} record(s) affected)", retValue ) );
		}

		#region Logging

		[SqlProcedure()]
		public static void Log( string code, bool invalid )
		{
			// An unknown code is reported to the client, when there is one, and then raised as an
			// ArgumentException.
			Rule rule = new RuleManager()[code];

			if( rule == null )
			{
				string message = "Rule with code '" + code + "' does not exist!";

				if( SqlContext.IsAvailable )
					SqlContext.Pipe.Send( message );

				throw new ArgumentException( message );
			}

			// Passes the found rule and the invalid flag to RuleManager.Log.
			RuleManager.Log( rule, invalid );
		}

		#endregion Logging

		#region Reading rule data

		[SqlProcedure()]
		public static void Valid( string code, string sql )
		{
			// When no sql statement is given, the sql is made by the condition
			// If the rule has only a Code and an Action (rule link) and no Condition, then
			// the search must be negatived
			Rule rule = new RuleManager()[code];
			// For a rule with a condition and no action this is true, and the flip below makes
			// Valid read with RuleConditionSQL while Invalid reads with RuleConditionNegativedSQL;
			// for a rule with an action the choices are the other way round.
			bool negatived = ( !string.IsNullOrEmpty( rule.RuleCondition ) && string.IsNullOrEmpty( rule.RuleAction ) );
			negatived = !negatived;
			readRecordsByRule( code, sql, negatived, null );
		}

		[SqlProcedure()]
		public static void Invalid( string code, string sql )
		{
			// When no sql statement is given, the sql is made by the condition
			// If the rule has only a Code and an Action (rule link) and no Condition, then
			// the search must be negatived
			Rule rule = new RuleManager()[code];
			// Not flipped, so Invalid selects the opposite rows from Valid for the same rule.
			bool negatived = (!string.IsNullOrEmpty(rule.RuleCondition) && string.IsNullOrEmpty(rule.RuleAction));
			readRecordsByRule( code, sql, negatived, null );
		}

		#endregion

		[SqlProcedure()]
		public static void CheckSyntax( string table, string ruleCondition, string ruleAction )
		{
			// Builds a rule with only table, condition and action set and status "inactive", so
			// RuleManager.CheckRuleSyntax checks the text without this touching any trigger.
			RuleManager.CheckRuleSyntax( new Rule( null, ruleCondition, ruleAction, null, null, "inactive", 0, table ) );
		}

		#endregion

        #region Hulpfuncties



		/// <summary>
		/// Applies one rule and returns false only when its kind does not apply to the event;
		/// otherwise it returns true whether or not an action ran. A condition-only rule is a
		/// validation that throws when violated, an action-only rule is a link that always runs its
		/// action, and a rule with both runs its action when the condition matches.
		/// </summary>
		private static bool callRule( Rule rule, string firedEvent )
		{
			// The triggers fill this staging table from their inserted rows, so data events test
			// the pending rows rather than the whole table.
			string testTable = "q.temp.inserted";

			// Application and timer runs have no staged rows, so they test the rule's whole table.
			if( firedEvent.ToLower().Trim() == "onapplication" || firedEvent.ToLower().Trim() == "ontimer" )
				testTable = rule.Table;

			if( !string.IsNullOrEmpty( rule.RuleCondition ) && string.IsNullOrEmpty( rule.RuleAction ) )
			{
				// Deletes and timer runs skip validation rules and return false, so ExecRules does
				// not count them. These comparisons are case-sensitive and rely on ExecRules
				// passing a lower-cased event.
				if( firedEvent == "ondelete" || firedEvent == "ontimer" )
					return false;

				// A condition containing both '{' and '}' anywhere is evaluated by
				// Rule.EvaluateExpression instead of as SQL; e.g. "{Total} > 0" is an expression,
				// "Total > 0" a SQL condition.
				bool isExpression = rule.RuleCondition.IndexOf( '{' ) != -1 && rule.RuleCondition.IndexOf( '}' ) != -1;

				bool invalidRecords;

				if( isExpression )
				{ 
					// The expression result must be True, When False, the rule is violated
					invalidRecords = !( rule.EvaluateExpression() );
				}
				else
				{ 
					// When the output sql contains records, the rule is violated
					invalidRecords = ( readCountOfRecords( rule, testTable, true ) > 0 );
				}

                // For SQL conditions, readCountOfRecords was called with negatived true, so any
                // count above zero means rows that break the rule.
                if (invalidRecords)
                {
                    string message = string.Format( "\nRule '{0}' is violated!\n\nRuleCondition = '{1}'", rule.Code, rule.RuleCondition );
                    if( SqlContext.IsAvailable )
                    SqlContext.Pipe.Send( message );

                    // Only SQL conditions have rows to show, so the offending rows of testTable
                    // are sent to the client before throwing.
                    if( isExpression == false )
                        readRecordsByRule( rule.Code, null, true, testTable );

                    // The exception leaves ExecRules before updateTable runs, so the staged change
                    // is not written to the table.
                    throw new System.Exception( message );

                }
			}
			else if( string.IsNullOrEmpty( rule.RuleCondition )
				&& !string.IsNullOrEmpty( rule.RuleAction ) )
			{
				// Link rule (without Rule Condition)

				// No rule condition specified? Link to another rule action
				// Just run the actions
				runAction( rule );
			}
			else
			{
				// Condition-plus-action rules never run on delete and return false; timer and
				// application runs are allowed here, unlike for validation rules.
				if( firedEvent == "ondelete" )
					return false;

				bool isExpression = rule.RuleCondition.IndexOf( '{' ) != -1 && rule.RuleCondition.IndexOf( '}' ) != -1;
				bool runActions;

				if( isExpression )
				{
					// When the expression result is True, the actions are run
					runActions = rule.EvaluateExpression();
				}
				else
				{
					// When the output sql contains records, the actions are run
                    runActions = ( readCountOfRecords(rule, testTable, false) > 0 );
				}

				// readCountOfRecords was called with negatived false, so the action runs when at
				// least one row matches the condition itself.
				if( runActions )
				{
					// Run the rule action
					runAction( rule );
				}
			}

			// Succesfully checked!
			return true;
		}

		///<summary>
		/// Updates the table; INSERT, UPDATE or DELETE individual records
		///</summary>
		private static void updateTable(string ruleTable, string firedEvent)
		{
			// Only data events replay rows; for any other event nothing is written. "onchange" is
			// accepted too, though ExecRules passes the concrete event.
			if( firedEvent.ToLower() == "oninsert" || firedEvent.ToLower() == "onupdate" || firedEvent.ToLower() == "ondelete" || firedEvent.ToLower() == "onchange" )
			{
                // The table must be a three-part name: "Shop.dbo.Orders" gives three parts,
                // "dbo.Orders" gives two and throws, and "a..b.c" still gives three because empty
                // entries are dropped.
                string[] tableParts = ruleTable.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (tableParts.Length != 3)
                    throw new ArgumentException("You must declare the table in the form: database.schema.table");
                string database = tableParts[0];
                string schema = tableParts[1];
                string _table = tableParts[2];

				using( SqlServerProvider provider = new SqlServerProvider() )
				{
					// We maken gebruik van een tweetal tijdelijke tabellen (sys objecten)
					// ..een met inserted records en ..een met deleted records

					// Is de TEMP tabel aanwezig?
					string sql = string.Format("SELECT OBJECT_ID('q.temp.inserted', 'U') AS object_id" );
					// OBJECT_ID returns NULL when the staging table does not exist, so without
					// pending trigger data the whole replay is skipped.
					IReader reader = provider.GetTableReader( sql );
                    if (!(reader.Read(0)[0] is DBNull))
                    {
                        provider.Dispose();

                        // Retrieve inserted records
                        List<Row> insertedRecords = new List<Row>();
                        List<Row> deletedRecords = new List<Row>();
                        sql = string.Format( "SELECT * FROM q.temp.inserted" );
                        // reader.Read(0) returns null past the last row, which ends each loop.
                        // reader is reassigned below, and its Columns describe both row sets
                        // because the trigger's inserted and deleted tables share the target
                        // table's columns.
                        reader = provider.GetTableReader( sql );
                        while( true )
                        {
                            Row row = reader.Read( 0 );
							if( row == null ) 
								break;
							insertedRecords.Add( row );
						}

						// Retrieve deleted records
						sql = string.Format( "SELECT * FROM q.temp.deleted" );
						reader = provider.GetTableReader( sql );
						while( true )
						{
                            Row row = reader.Read( 0 );
                            if( row == null ) 
								break;
							deletedRecords.Add( row );
						}

						// Insert records in table
						if( deletedRecords.Count == 0 && insertedRecords.Count > 0 )
						{
							foreach( Row row in insertedRecords )
							{
								string values = "";
								List<IDbDataParameter> parameters = new List<IDbDataParameter>();

                                for (int index = 0; index < row.Values.Length; index++)
								{
										object value = row.Values[index];

										// an identity column takes no value
										if( reader.Columns[index].IsAutoIncrement )
										{
											continue;
										}
										if( value is DBNull )
										{
											values += "NULL,";
										}
										else if( value is bool )
										{
											values += ( (bool)value ) ? "1," : "0,";
										}
										else if( TypeTools.IsNumberType( value ) )
										{
											// Numbers are turned into text in the current culture,
											// and commas become dots so that 12,5 is written as
											// 12.5.
											values += ( value ).ToString().Replace( ',', '.' ) + ",";
										}
										else if( value is DateTime )
										{
											// Dates are sent as parameters named by column index,
											// e.g. @value3, so they reach the server as typed
											// values rather than text.
											values += "@value" + index + ",";
											parameters.Add( new SqlParameter( "@value" + index, value ) );
										}
										else
										{
											// Other values are quoted after
											// TextTools.SqlBuildValue; here they are not trimmed,
											// unlike in the WHERE criteria below.
											values += "'" + TextTools.SqlBuildValue( (value).ToString() ) + "',";
										}
								}

								// Drops the trailing comma, e.g. "1,'a'," becomes "1,'a'".
								values = values.Remove( values.Length - 1, 1 );

								sql = string.Format( "INSERT INTO {0} VALUES( {1} )", ruleTable, values );
								provider.ExecuteNonQuery( sql, parameters.ToArray() );
							}
						}
						// Delete records in table
						else if( deletedRecords.Count > 0 && insertedRecords.Count == 0 )
						{
							foreach( Row row in deletedRecords )
							{
								string criteria = "";
								List<IDbDataParameter> parameters = new List<IDbDataParameter>();

                                for (int index = 0; index < row.Values.Length; index++)
                                {
                                    object value = row.Values[index];
										
										// The criteria match every column of the deleted row,
										// identity columns included, so each DELETE aims at that
										// exact old row.
										criteria += "[" + reader.Columns[index].Name + "]";
		
										if( value is DBNull )
										{
											criteria += "IS NULL AND ";
										}
										else if( value is bool )
										{
											criteria += ( (bool)value ) ? "= 1 AND " : "= 0 AND ";
										}
										else if( TypeTools.IsNumberType( value ) )
										{
											criteria += " = " + (value).ToString().Replace( ',', '.' ) + " AND ";
										}
										else if( value is DateTime )
										{
											criteria += " = @criteria" + index + " AND ";
											parameters.Add( new SqlParameter( "@criteria" + index, value ) );
										}
										else
										{
											criteria += " = '" + TextTools.SqlBuildValue( (value).ToString().Trim() ) + "' AND ";
										}
                                    }

								// Removes the trailing " AND " (5 characters), e.g. "[Id] = 4 AND
								// " becomes "[Id] = 4".
								criteria = criteria.Remove( criteria.Length - 5, 5 );

								sql = string.Format( "DELETE FROM {0} WHERE {1}", ruleTable, criteria );
								provider.ExecuteNonQuery( sql, parameters.ToArray() );
							}
						}
						// Update records in table
						else if( deletedRecords.Count > 0 && insertedRecords.Count > 0 )
						{
							// The i-th inserted row is paired with the i-th deleted row. If the
							// table has an identity column, the pair is redone by equal identity
							// value, and Find falling back through ?? keeps the positional row
							// when no match exists.
							for( int i = 0; i < insertedRecords.Count; i++ )
							{
								Row insertedRecord = insertedRecords[i];
								Row deletedRecord = deletedRecords[i];
								// old and new rows are paired by the identity column where the table has one
								for( int index = 0; index < reader.Columns.Count; index++ )
									if( reader.Columns[index].IsAutoIncrement )
										deletedRecord = deletedRecords.Find( r => r.Values[index].Equals( insertedRecord.Values[index] ) ) ?? deletedRecord;
								string values = "";
								string criteria = "";
								List<IDbDataParameter> parameters = new List<IDbDataParameter>();

                                for (int index = 0; index < deletedRecord.Values.Length; index++)
                                {
                                    object value = deletedRecord.Values[index];

                                    // WHERE is built from the old row's values, and SET below from
                                    // the new row's, so each UPDATE changes the row it was paired
                                    // with.
                                    criteria += "[" + reader.Columns[index].Name + "]";

                                    if (value is DBNull)
                                    {
                                        criteria += "IS NULL AND ";
                                    }
                                    else if (value is bool)
                                    {
                                        criteria += ((bool)value) ? "= 1 AND " : "= 0 AND ";
                                    }
                                    else if (TypeTools.IsNumberType(value))
                                    {
                                        criteria += " = " + (value).ToString().Replace(',', '.') + " AND ";
                                    }
                                    else if (value is DateTime)
                                    {
                                        criteria += " = @criteria" + index + " AND ";
                                        parameters.Add(new SqlParameter("@criteria" + index, value));
                                    }
                                    else
                                    {
                                        criteria += " = '" + TextTools.SqlBuildValue((value).ToString().Trim()) + "' AND ";
                                    }
                                }

                                criteria = criteria.Remove( criteria.Length - 5, 5 );


                                for (int index = 0; index < insertedRecord.Values.Length; index++)
                                {
                                    object value = insertedRecord.Values[index];

                                    // an identity column keeps its value
                                    if (reader.Columns[index].IsAutoIncrement)
                                    {
                                        // The identity column stays in the WHERE criteria but is
                                        // left out of SET, since an identity value cannot be
                                        // updated.
                                        continue;
                                    }
                                    values += "[" + reader.Columns[index].Name + "]";

                                    if (value is DBNull)
                                    {
                                        values += "= NULL,";
                                    }
                                    else if (value is bool)
                                    {
                                        values += ((bool)value) ? "= 1," : "= 0,";
                                    }
                                    else if (TypeTools.IsNumberType(value))
                                    {
                                        values += " = " + (value).ToString().Replace(',', '.') + ",";
                                    }
                                    else if (value is DateTime)
                                    {
                                        values += " = @value" + index + ",";
                                        parameters.Add(new SqlParameter("@value" + index, value));
                                    }
                                    else
                                    {
                                        values += " = '" + TextTools.SqlBuildValue((value).ToString().Trim()) + "',";
                                    }
                                }
                                // Drops the trailing comma of the SET list, e.g. "[A] = 1,[B] =
                                // 'x'," becomes "[A] = 1,[B] = 'x'".
                                values = values.Remove(values.Length - 1, 1);
								sql = string.Format( "UPDATE {0} SET {1} WHERE {2}", ruleTable, values, criteria );
								provider.ExecuteNonQuery( sql, parameters.ToArray() );
							}
						}
					}
				}
			}
		}

		// Installeer trigger op de table
		private static void installTrigger( Rule rule )
		{
			// Without a table or an event there is nothing to attach a trigger to.
			if( string.IsNullOrEmpty( rule.Table ) || string.IsNullOrEmpty( rule.RuleEvent ) )
				return;

			// Any event beginning with "ontimer", and "onapplication", are run by calls rather
			// than by data changes, so they get no trigger.
			if( rule.RuleEvent.ToLower().StartsWith( "ontimer" ) || rule.RuleEvent.ToLower() == "onapplication" )
				return;

            string[] tableParts = rule.Table.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (tableParts.Length != 3)
                throw new ArgumentException("You must declare the table in the form: database.schema.table");
            string database = tableParts[0];
            string schema = tableParts[1];
            string _table = tableParts[2];

			using( SqlServerProvider provider = new SqlServerProvider() )
			{
				// Delete triggers
				string sql = string.Format(
					"USE [{0}]" +
					"\nIF EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[{2}].[INSERT#{1}]'))" +
					"\n  DROP TRIGGER [{2}].[INSERT#{1}]" +
					"\nIF EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[{2}].[UPDATE#{1}]'))" +
					"\n  DROP TRIGGER [{2}].[UPDATE#{1}]" +
					"\nIF EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[{2}].[DELETE#{1}]'))" +
					"\n  DROP TRIGGER [{2}].[DELETE#{1}]" +
					"\n",
					database, rule.Table, schema );
				
				// Drops the three triggers first: for table "Shop.dbo.Orders" they are
				// [dbo].[INSERT#Shop.dbo.Orders] and its UPDATE# and DELETE# siblings. USE
				// switches to the table's database so OBJECT_ID resolves there.
				provider.ExecuteNonQuery( sql );

				// Starts from this rule's own status; the loop below raises it to "active" when
				// another rule still needs the triggers.
				string status = rule.Status.ToLower().Trim();

				// The triggers serve all rules of the table: they stay while another of its rules is active on an event
				foreach( Rule other in RuleManager.Rules )
				{
					string otherEvent = other.RuleEvent.ToLower().Trim();
					if( other.Code.ToLower() != rule.Code.ToLower() && other.Table.ToLower() == rule.Table.ToLower() && other.Status.ToLower().Trim() == "active"
						&& ( otherEvent == "oninsert" || otherEvent == "onupdate" || otherEvent == "ondelete" || otherEvent == "onchange" ) )
						status = "active";
				}

				// An inactive rule with no other active rule leaves the triggers dropped. Any
				// other status, e.g. "test", still creates them with that status written in, so
				// ExecRules then runs only rules with status "test".
				if( status == "inactive" || string.IsNullOrEmpty( rule.RuleEvent ) )
					return;

				// Create triggers			
				string ruleEvent = rule.RuleEvent.ToLower().Trim();
				

				// All three triggers are created whichever data event the rule names, e.g. an
				// OnInsert rule also gets UPDATE and DELETE triggers; ExecRules then filters rules
				// by event.
				if( ruleEvent == "oninsert" || ruleEvent == "onupdate" 
					|| ruleEvent == "ondelete" || ruleEvent == "onchange" )
				{
					// Insert 
					sql = string.Format(
						"CREATE TRIGGER [INSERT#{0}]" +
						"\nON {0}" +
						"\nINSTEAD OF INSERT" +
						"\nAS" +
						"\nBEGIN" +
						"\n  DISABLE TRIGGER [INSERT#{0}] ON {0};" +
						"\n  SELECT * INTO q.temp.inserted FROM inserted;" +
						"\n  SELECT * INTO q.temp.deleted  FROM deleted;" +
						"\n  EXEC q.Rules.ExecRules '{0}', 'OnInsert', '{1}';" +
						"\n  DROP TABLE q.temp.inserted;" +
						"\n  DROP TABLE q.temp.deleted;" +
						"\n  ENABLE TRIGGER [INSERT#{0}] ON {0};" +
						"\nEND" +
						"\n",
						rule.Table, status);

					// The trigger disables itself while ExecRules runs, so the statement
					// updateTable issues against the same table goes through without firing it
					// again. It creates with SELECT INTO the staging tables that callRule and
					// updateTable read, and drops them before enabling itself again.
					provider.ExecuteNonQuery( sql );
					
					// Update
					sql = string.Format(
						"CREATE TRIGGER [UPDATE#{0}]" +
						"\nON {0}" +
						"\nINSTEAD OF UPDATE" +
						"\nAS" +
						"\nBEGIN" +
						"\n  DISABLE TRIGGER [UPDATE#{0}] ON {0};" +
						"\n  SELECT * INTO q.temp.inserted FROM inserted;" +
						"\n  SELECT * INTO q.temp.deleted  FROM deleted;" +
						"\n  EXEC q.Rules.ExecRules '{0}', 'OnUpdate', '{1}';" +
						"\n  DROP TABLE q.temp.inserted;" +
						"\n  DROP TABLE q.temp.deleted;" +
						"\n  ENABLE TRIGGER [UPDATE#{0}] ON {0};" +
						"\nEND" +
						"\n",
						rule.Table, status);

					// Same body as the insert trigger, passing 'OnUpdate' so ExecRules selects
					// update and change rules.
					provider.ExecuteNonQuery( sql );

					// Delete
					sql = string.Format(
						"CREATE TRIGGER [DELETE#{0}]" +
						"\nON {0}" +
						"\nINSTEAD OF DELETE" +
						"\nAS" +
						"\nBEGIN" +
						"\n  DISABLE TRIGGER [DELETE#{0}] ON {0};" +
						"\n  SELECT * INTO q.temp.inserted FROM inserted;" +
						"\n  SELECT * INTO q.temp.deleted  FROM deleted;" +
						"\n  EXEC q.Rules.ExecRules '{0}', 'OnDelete', '{1}';" +
						"\n  DROP TABLE q.temp.inserted;" +
						"\n  DROP TABLE q.temp.deleted;" +
						"\n  ENABLE TRIGGER [DELETE#{0}] ON {0};" +
						"\nEND" +
						"\n",
						rule.Table, status);

					// Same body again, passing 'OnDelete'; callRule skips condition rules on
					// delete, so mainly action-only rules and the row replay take effect.
					provider.ExecuteNonQuery( sql );					
				}			
			}
		}


		/// <summary>
		/// Called by IEnumerable Rules()
		/// population for each record
		/// </summary>
		private static void fillRow( Object o, out SqlString code, out SqlString ruleEvent, out SqlString ruleCondition, out SqlString ruleAction, out SqlString category, out SqlString status, out SqlInt32 importance, out SqlDateTime created, out SqlDateTime updated, out SqlString table, out SqlInt32 invalid, out SqlInt32 valid, out SqlDouble indicator )
		{
			// Each item returned by Rules() is cast to Rule. The statistics Invalid, Valid and
			// Indicator are nullable and become SQL NULL when they have no value.
			Rule rule = (Rule)o;

			code = (SqlString)rule.Code;
			ruleEvent = (SqlString)rule.RuleEvent;
			ruleCondition = (SqlString)rule.RuleCondition;
			ruleAction = (SqlString)rule.RuleAction;
			category = (SqlString)rule.Category;
			status = (SqlString)rule.Status;
			importance = (SqlInt32)rule.Importance;
			created = (SqlDateTime)rule.Created;
			updated = (SqlDateTime)rule.Updated;
			table = (SqlString)rule.Table;
			invalid = rule.Invalid.HasValue == false ? SqlInt32.Null : (SqlInt32)rule.Invalid.Value;
			valid = rule.Valid.HasValue == false ? SqlInt32.Null : (SqlInt32)rule.Valid.Value;
			indicator = rule.Indicator.HasValue == false ? SqlDouble.Null : (SqlDouble)rule.Indicator.Value;
		}

		private static void fillRowTrend( Object o, out SqlString code, out SqlDateTime date, out SqlInt32 invalid, out SqlInt32 valid, out SqlDouble indicator )
		{
			// Invalid and Valid are converted directly, while Indicator may be null and then
			// becomes SQL NULL.
			RuleTrend rule = (RuleTrend)o;

			code = (SqlString)rule.Code;
			date = (SqlDateTime)rule.Date;
			invalid = (SqlInt32)rule.Invalid;
			valid = (SqlInt32)rule.Valid;
			indicator = rule.Indicator.HasValue == false ? SqlDouble.Null : (SqlDouble)rule.Indicator.Value;
		}

		private static void fillRowAggregate( Object o, out SqlDouble indicator, out SqlDateTime date )
		{
			AggregateIndicator snapshot = (AggregateIndicator)o;

			// Both columns are nullable; either one becomes SQL NULL when the snapshot lacks a
			// value.
			indicator = snapshot.Indicator.HasValue == false ? SqlDouble.Null : (SqlDouble)snapshot.Indicator.Value;
			date = snapshot.Date.HasValue == false ? SqlDateTime.Null : (SqlDateTime)snapshot.Date.Value;
		}

		/// <summary>
		/// Reads records, which are in violation with the rule.
		/// When negatived is true, then the violations are TRUE, false otherwise
		/// </summary>
		private static void readRecordsByRule( string code, string sql, bool negatived, string table )
		{
			// NOTE: When you set the negatived to 'false', then the rules record returns rules, that apply

			string sqlScript = "";

			// A fresh RuleManager is used each time, so the rule is read as currently stored.
			Rule rule = new RuleManager()[code];

			if( rule == null )
				throw new ArgumentException( "Code '" + code + "' does not exist!" );

			if( string.IsNullOrEmpty( rule.RuleCondition ) )
				throw new ArgumentException( "Rule with code '" + code + "' does not have a rule condition. Without a condition, there is nothing to validate!" );

			// Table-expression conditions cannot be put into a WHERE clause, which everything
			// below builds.
			if( rule.IsTableExpression )
				throw new ArgumentException( "Rules with a condition as a table expression cannot be used with this function" );

			// callRule passes the staging table here; direct calls pass null and use the rule's
			// own table.
			if( string.IsNullOrEmpty( table ) )
				table = rule.Table;

            // negatived true picks the negated condition, i.e. the rows that break the rule; false
            // picks the rows that satisfy it.
            string where = negatived ? rule.RuleConditionNegativedSQL : rule.RuleConditionSQL;

			if( !string.IsNullOrEmpty( sql ) )
			{
				// NOTE: Dit was een hack voor 0.7 versie onder SQL2005
                if (sql == "DELETE")
                    sql = "DELETE FROM " + table;

				// "UPDATE|" is a prefix for a SET list, e.g. "UPDATE|Flag = 1" becomes "UPDATE t
				// SET Flag = 1", and then " WHERE ( condition )" is appended.
				if( sql.StartsWith( "UPDATE|" ) )
				{
					sql = sql.Remove( 0, "UPDATE|".Length );

                    sql = "UPDATE " + table + " SET " + sql;
				}

				// Any "WHERE" in the text, in any case, even inside a name or string, makes the
				// condition join with AND instead of starting a WHERE clause.
				if( sql.IndexOf( "WHERE", System.StringComparison.InvariantCultureIgnoreCase ) >= 0 )
					sql += " AND ";
				else
					sql += " WHERE ";

                sqlScript = sql + "( " + where + " )";
			}
			else
			{
				sqlScript = "SELECT * FROM " + table + " WHERE " + where;
			}

			// SqlContext.Pipe is used without an IsAvailable check, so this only runs inside a SQL
			// Server call; the script is echoed before its results are streamed.
			SqlContext.Pipe.Send( "Info: " + sqlScript );

            SqlContext.Pipe.ExecuteAndSend( new SqlCommand( sqlScript ) );
        }

        private static int readCountOfRecords(Rule rule, string table, bool negatived)
        {
			if( rule.IsTableExpression )
				throw new ArgumentException( "Rules with a condition as a table expression cannot be used with this function" );

			if( string.IsNullOrEmpty( rule.RuleCondition ) )
				throw new ArgumentException( "Rule with code '" + rule.Code + "' does not have a rule condition. Without a condition, there is nothing to validate!" );
			

	        // callRule passes true for validation rules, counting violating rows, and false for
	        // action rules, counting matching rows.
	        string where = negatived ? rule.RuleConditionNegativedSQL : rule.RuleConditionSQL;

            string sqlScript = "SELECT COUNT(*) AS [Count] FROM " + table + " WHERE " + where;

            using( SqlServerProvider provider = new SqlServerProvider() )
            {
                // COUNT(*) returns a SQL int, so the first column of the first row unboxes as int.
                return (int)provider.GetTableReader(sqlScript).Read(0)[0];
            }
        }

		/// <summary>
		/// Runs the actions, connected to a rule
		/// </summary>
		private static void runAction( Rule rule )
		{
			// The action is executed as written, as plain SQL text.
			string sql = rule.RuleAction;

			if( SqlContext.IsAvailable )
			{
				// Run the action (interactively) => Executeren naar client scherm
				SqlContext.Pipe.ExecuteAndSend( new SqlCommand( sql ) );
				// Inside a server call the action's results are streamed to the client; otherwise
				// it runs on a new connection and its results are discarded.
				SqlContext.Pipe.Send( "Action has been called: " + sql + "\n" );
			}
			else
			{
				using( SqlServerProvider provider = new SqlServerProvider() )
					provider.ExecuteNonQuery( sql );
			}
		}
        #endregion

    }
}
