using System.Collections.Generic;
using SolreNia.Understand.Rules;
using SolreNia.Data;

namespace SolreNia.Understand.Dependencies
{
    /// <summary>
    /// Classes implements this interface have to discover foreign keys between two given tables
    /// </summary>
	public	interface IForeignKey
	{
		/// <summary>
		/// Each side has its own table, columns and where filter; the results come back as a list
		/// of ForeignKeyItem.
		/// </summary>
		List<ForeignKeyItem>	Analyse( string tableLeft, string columnsLeft, string whereLeft, string tableRight, string columnsRight, string whereRight );
	}
}
