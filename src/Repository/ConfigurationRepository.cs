/*
 * Stores configuration values as one Item/Value row per item in the Configuration table. Set
 * replaces a value by deleting the item's rows and then inserting a new one.
 */
using SolreNia.Data;

namespace SolreNia.Repository
{
    public class ConfigurationRepository
    {
        public static string Get(string item)
        {
            string rtn = null;

            string where = "[Item] = '" + TextTools.SqlBuildValue(item) + "'";
            // Selects only the Value column, so index 0 below is that value.
            using (IReader reader = Repositories.Query("Configuration", where, "[Value]"))
            {
                Row row = reader.Read();
                // An unknown item returns null. If several rows share the item, only the first row
                // read is used.
                if (row == null)
                    return null;
                rtn = (string)row.Values[0];
            }

            return rtn;
        }

        public static void Set(string item, string value)
        {
            // Deleting first keeps Set from adding a second row for an item that already exists.
            Delete(item);
            Repositories.Insert("Configuration", "[Item], [Value]",
                "'" + TextTools.SqlBuildValue(item) + "', '" + TextTools.SqlBuildValue(value) + "'");
        }

        public static int Delete(string item)
        {
            string where = "[Item] = '" + TextTools.SqlBuildValue(item) + "'";
            return Repositories.Delete("Configuration", where);
        }
    }
}
