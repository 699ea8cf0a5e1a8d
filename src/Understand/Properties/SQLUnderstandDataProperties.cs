/*
 * Exposes the data property lists as two SQL table-valued functions that return DataItem objects,
 * which SQL Server turns into rows by calling fillRow once per item. PropertyListData creates a
 * named IDataPropertyList type from a given assembly, while PropertyListDataGeneric always runs
 * DataPropertyListGeneric over the IDataProperty types it finds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Properties
{
    public class SQLUnderstandDataProperties
    {
        [Microsoft.SqlServer.Server.SqlFunction(
            DataAccess = DataAccessKind.Read, 
            TableDefinition = "Column NVARCHAR(512), Name NVARCHAR(512), Value NVARCHAR(4000), Description NVARCHAR(512), TypeName NVARCHAR(512)",
            FillRowMethodName = "fillRow"
        )]
        public static IEnumerable PropertyListData(String table, String columns, String where, String type,
            String assemblyString, String namedParameters)
        {
            if (assemblyString.IndexOf(',') == -1)
                assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
            // The created object must implement IDataPropertyList or the cast throws; null is
            // passed as its assembly string, which DataPropertyListGeneric treats as the executing
            // assembly.
            return ((IDataPropertyList)Compiler.CreateInstanceExtern(type, namedParameters, assemblyString)).Process(table, columns, where, null);

        }

        [Microsoft.SqlServer.Server.SqlFunction(
            DataAccess = DataAccessKind.Read,
            TableDefinition = "Column NVARCHAR(512), Name NVARCHAR(512), Value NVARCHAR(4000), Description NVARCHAR(4000), TypeName NVARCHAR(512)",
            FillRowMethodName = "fillRow"
        )]
        public static IEnumerable PropertyListDataGeneric(String table, String columns, String where,
            String assemblyString)
        {
            return new DataPropertyListGeneric().Process(table, columns, where, assemblyString);

        }

        /// <summary>
        /// Fill the row for the Table Valued Function
        /// </summary>
        private static void fillRow(Object o, out SqlString column, out SqlString name, out SqlString value,
            out SqlString description, out SqlString typeName)
        {
            // Each enumerated object must be a DataItem; the out parameters follow the
            // TableDefinition column order Column, Name, Value, Description, TypeName.
            DataItem dataItem = (DataItem)o;
            column = (SqlString)dataItem.Column;
            name = (SqlString)dataItem.Name;
            value = (SqlString)dataItem.Value;
            description = (SqlString)dataItem.Description;
            typeName = (SqlString)dataItem.TypeName;
        }

    }

}
