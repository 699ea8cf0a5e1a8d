/*
 * Publishes column-schema listings to SQL Server as table-valued CLR functions. Each function gets
 * an ISchemaPropertyList and calls Process with a table and a comma-separated column list. SQL
 * Server then passes each returned item to fillRow, which maps it onto the four declared output
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;

namespace SolreNia.Understand.Properties
{
    public class SQLUnderstandSchemaProperties
    {
        [SqlFunction(DataAccess = DataAccessKind.Read, TableDefinition = "Column NVARCHAR(512), Name NVARCHAR(512), Value NVARCHAR(4000), Description NVARCHAR(512)"
            , FillRowMethodName = "fillRow")]
        public static IEnumerable PropertyListSchema(string table, string columns, string type, string assemblyString, string namedParameters)
        {
            // A name without a comma gets default version, culture and token parts appended, so it
            // forms a full assembly name.
            if (assemblyString.IndexOf(',') == -1)
            {
                assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
            }

            ISchemaPropertyList propertyList = (ISchemaPropertyList)Compiler.CreateInstanceExtern(
                type, namedParameters,
                assemblyString);

            return propertyList.Process(table, columns);
        }

        [SqlFunction(DataAccess = DataAccessKind.Read, TableDefinition = "Column NVARCHAR(512), Name NVARCHAR(512), Value NVARCHAR(4000), Description NVARCHAR(4000)"
            , FillRowMethodName = "fillRow")]
        public static IEnumerable PropertyListSchemaGeneric(string table, string columns)
        {
            ISchemaPropertyList propertyList = new SchemaPropertyListGeneric();

            return propertyList.Process(table, columns);
        }

        /// <summary>
        /// The name must match FillRowMethodName, and the out parameters follow the order of the
        /// TableDefinition columns.
        /// </summary>
        private static void fillRow(object o, out SqlString column, out SqlString name, out SqlString value, out SqlString description)
        {
            SchemaItem schemaItem = (SchemaItem)o;
            column = (SqlString)schemaItem.Column;
            name = (SqlString)schemaItem.Name;
            value = (SqlString)schemaItem.Value;
            description = (SqlString)schemaItem.Description;
        }
    }
}
