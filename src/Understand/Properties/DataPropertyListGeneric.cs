/*
 * Profiles the columns of one SQL query by running every concrete IDataProperty type found in a
 * set of assemblies over each column. Process first loads the assemblies, then opens a connection
 * and reads the query. It creates one property instance per type and column, feeds each row's
 * values through them, and finally turns each instance's Terminate result into a DataItem. The
 * reader must be open before the instances are created, because the column count comes from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using System.Data.SqlClient;
using System.Reflection;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Properties
{
    public class DataPropertyListGeneric : IDataPropertyList
    {
        /// <summary>
        /// Returns one DataItem per property type and result column, grouped by type and then by
        /// column order; for 2 matching types and 3 columns the list holds 6 items. A null or empty
        /// where adds no WHERE clause.
        /// </summary>
        public List<DataItem> Process(String table, String column, String where, String assemblyString)
        {
            List<DataItem> dataItemList = new List<DataItem>();

            ArrayList propertyLists = new ArrayList();
            ArrayList assemblies = new ArrayList();

            if (assemblyString != null)
            {
                // add all required assemblies from the parameter; 
                // they are separated by '|' character
                string[] singleAssemblyStrings = assemblyString.Split(new char[] { '|' });
                foreach (string singleAssemblyString in singleAssemblyStrings)
                {
                    string singleAssemblyFullName = singleAssemblyString;
                    if (singleAssemblyFullName.IndexOf(',') == -1)
                    {
                        singleAssemblyFullName += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
                    }
                    assemblies.Add(Assembly.Load(singleAssemblyFullName));
                }
            }
            else
            {
                // add the current assembly
                assemblies.Add(Assembly.GetExecutingAssembly());
            }

            // DB connection. 
            using (SqlConnection conn = new SqlConnection(SqlContext.IsAvailable ? "context connection=true"
                : "Data Source=(local);Initial Catalog=AdventureWorks;Integrated Security=True"))
            {
                // open connection
                conn.Open();

                // create command to receive data
                SqlCommand cmd = new SqlCommand("SELECT " + column + " FROM " + table
                    + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where));
                // CommandBehavior.CloseConnection below closes this connection when the reader is
                // disposed, in addition to the outer using.
                cmd.Connection = conn;

                // reader
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // create property lists; search assemblies
                    foreach (Assembly curAssembly in assemblies)
                    {
                        Type[] types = curAssembly.GetExportedTypes();
                        foreach (Type type in types)
                        {
                            // The interface is matched by its simple name, and each type that
                            // passes is created through its public parameterless constructor; a
                            // matching type without one makes CreateInstance throw.
                            if (type.IsAbstract || type.IsInterface || type.GetInterface("IDataProperty") == null)
                                continue;
                            // Each column gets its own instance because a property keeps running
                            // state, such as counts or value lists, that must not mix across
                            // columns.
                            object[] properties = new object[dr.FieldCount];
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                properties[i] = Activator.CreateInstance(type);
                            }
                            propertyLists.Add(properties);
                        }
                    }

                    string[] columnNames = null;
                    // accumulate properties
                    while (dr.Read())
                    {
                        // get column names
                        if (columnNames == null)
                        {
                            columnNames = new string[dr.FieldCount];
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                columnNames[i] = dr.GetName(i);
                            }
                        }

                        // get and process data
                        object[] values = new object[dr.FieldCount];
                        // GetValues fills the array in column order, so index i here lines up with
                        // instance i in each properties array.
                        dr.GetValues(values);

                        foreach (object[] properties in propertyLists)
                        {
                            for (int i = 0; i < properties.Length; i++)
                            {
                                IDataProperty property = (IDataProperty)properties[i];
                                object value = values[i];
                                // DBNull becomes null so properties see SQL NULL as a plain null;
                                // the running result that Process returns is not used here.
                                property.Process(value is DBNull ? null : value);
                            }
                        }
                    }

                    // no rows were read; get column names anyway
                    if (columnNames == null)
                    {
                        // Without any row the names are still read from the reader's schema, so an
                        // empty result still yields one item per type and column.
                        columnNames = new string[dr.FieldCount];
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            columnNames[i] = dr.GetName(i);
                        }
                    }

                    // terminate properties
                    foreach (object[] properties in propertyLists)
                    {
                        for (int i = 0; i < properties.Length; i++)
                        {
                            IDataProperty property = (IDataProperty)properties[i];
                            // Terminate gives the final value, stored as text together with the
                            // column name and the property's Name, Description and full type name.
                            string value = property.Terminate().ToString();
                            dataItemList.Add(new DataItem(columnNames[i], property.Name, value, property.Description,
                                property.GetType().ToString()));
                        }
                    }
                }
            }

            return dataItemList;
        }
    }
}
