/*
 * Exposes four SQL Server stored procedures that pass a code to SQLRuleManager.Valid or Invalid
 * with an action string: either "DELETE", or "UPDATE|" followed by the given set-fields text.
 */
using Microsoft.SqlServer.Server;

namespace SolreNia.Improve
{
	/// <summary>
	/// Implementation for SQL-CLI layer.
	/// </summary>
	public class SQLImproveRules
	{
		[SqlProcedure]
		public static void UpdateValid(string code, string setFields)
		{
			SolreNia.Rules.SQLRuleManager.Valid(code, "UPDATE|" + setFields);
		}

		[SqlProcedure]
		public static void DeleteValid(string code)
		{
			SolreNia.Rules.SQLRuleManager.Valid(code, "DELETE");
		}

		[SqlProcedure]
		public static void UpdateInvalid(string code, string setFields)
		{
			SolreNia.Rules.SQLRuleManager.Invalid(code, "UPDATE|" + setFields);
		}

		[SqlProcedure]
		public static void DeleteInvalid(string code)
		{
			SolreNia.Rules.SQLRuleManager.Invalid(code, "DELETE");
		}
	}
}
