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
		List<ForeignKeyItem>	Analyse( string tableLeft, string tableRight, string columnsLeft, string columnsRight, string whereLeft, string whereRight );
	}
}
