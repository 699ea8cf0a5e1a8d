/*
 * Builds SQL text for SELECT, INSERT, UPDATE and DELETE against tables in one repository schema,
 * and runs it through a new SqlServerProvider for each call. Every table name gets the prefix
 * RepositorySchema. That value is static and shared, so changing it redirects all later calls.
 * Where clauses, field lists and values are concatenated as given, so callers must escape literals
 * themselves. The other repositories here do this with TextTools.SqlBuildValue.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SolreNia.Data;
using Providers = SolreNia.Data.Providers;

namespace SolreNia.Repository
{
    public static class Repositories
    {
        private static string _schema = "q.Repository";
        
        public static string RepositorySchema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public static IReader Query(string table, string where)
        {
            return Query(table, where, "*");
        }

        public static IReader Query(string table, string where, string fields)
        {
            // A list such as "Rules,RulesTrend" becomes
            // "q.Repository.Rules,q.Repository.RulesTrend", which joins the tables in the old
            // comma style. Empty entries are dropped.
            string[] arr = table.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            table = "";
            foreach (string str in arr)
                table += "," + RepositorySchema + "." + str;
            // Drops the leading comma that the loop puts before the first name.
            table = table.Remove(0, 1);

            string sql = "SELECT " + fields + " FROM " + table;
            if (where != null)
                sql += " WHERE " + where;

            // Not wrapped in using, unlike the other methods, because the returned reader is read
            // after this method returns.
            Providers.SqlServerProvider provider = new Providers.SqlServerProvider();
            return provider.GetTableReader(sql);
        }

        public static int Insert(string table, string fields, string values)
        {
            string sql;
            // Values starting with "SELECT " produce INSERT ... SELECT, which the OPENROWSET
            // inserts rely on. Any other value goes into a VALUES list. The check is
            // case-sensitive and needs the trailing space.
            if (values.StartsWith("SELECT "))
                sql = "INSERT INTO " + RepositorySchema + "." + table + "( " + fields + " ) " + values;
            else
                sql = "INSERT INTO " + RepositorySchema + "." + table + "( " + fields + " ) VALUES ( " + values + " )";

            using (Providers.SqlServerProvider provider = new Providers.SqlServerProvider())
            {
                return provider.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// Builds the same SQL as the other Insert, but passes the parameters to the provider and
        /// returns its result as object.
        /// </summary>
        public static object Insert(string table, string fields, string values, IDbDataParameter[] parameter)
        {
            string sql;
            if (values.StartsWith("SELECT "))
                sql = "INSERT INTO " + RepositorySchema + "." + table + "( " + fields + " ) " + values;
            else
                sql = "INSERT INTO " + RepositorySchema + "." + table + "( " + fields + " ) VALUES ( " + values + " )";

            using (Providers.SqlServerProvider provider = new Providers.SqlServerProvider())
            {
                return provider.ExecuteNonQuery(sql, parameter);
            }
        }

        public static int Update(string table, string setValues, string where)
        {
            string sql = "UPDATE " + RepositorySchema + "." + table + " SET " + setValues;
            // A null where updates every row in the table.
            if (where != null)
                sql += " WHERE " + where;

            using (Providers.SqlServerProvider provider = new Providers.SqlServerProvider())
            {
                return provider.ExecuteNonQuery(sql);
            }
        }

        public static int Delete(string table, string where)
        {
            string sql = "DELETE FROM " + RepositorySchema + "." + table;
            // A null where deletes every row in the table.
            if (where != null)
                sql += " WHERE " + where;

            using (Providers.SqlServerProvider provider = new Providers.SqlServerProvider())
            {
                return provider.ExecuteNonQuery(sql);
            }
        }
    }
}
