using System.Collections.Generic;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Public interface to evaluate information schema items of sqlserver
    /// </summary>
	public	interface ISchemaPropertyList
	{
		/// <summary>
		/// Takes only a table and a column, with no where filter.
		/// </summary>
		List<SchemaItem>	Process( string table, string column );
	}
}
