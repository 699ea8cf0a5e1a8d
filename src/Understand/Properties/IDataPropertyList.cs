/*
 * Declares one method returning DataItem lists for a table, column, where clause and assembly
 * string.
 */
using System.Collections.Generic;

namespace SolreNia.Understand.Properties
{
	public	interface IDataPropertyList
	{
		List<DataItem>	Process( string table, string column, string where, string assemblyString );
	}
}
