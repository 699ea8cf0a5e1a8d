using System.Collections.Generic;
using SolreNia.Understand.Rules;
using SolreNia.Data;

namespace SolreNia.Understand.Dependencies
{
    /// <summary>
    /// Classes implements this interface have to discover primary keys for a given table
    /// </summary>
	public	interface IPrimaryKey
	{
		/// <summary>
		/// Candidate keys come back as a list of PrimaryKeyItem.
		/// </summary>
		List<PrimaryKeyItem>	Analyse( string table, string fields, string where );
	}
}
