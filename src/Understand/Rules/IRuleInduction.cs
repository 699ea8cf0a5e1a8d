using SolreNia.Understand.Properties;

namespace SolreNia.Understand.Rules
{
    /// <summary>
    /// Classes implements this interface have to discover for a given table a semantic meaning
    /// </summary>
	public	interface IRuleInduction
	{
		/// <summary>
		/// Returns the learned rules for the given table, fields and where filter.
		/// </summary>
		LearnedRuleList		Build( string table, string fields, string where );
	}
}
