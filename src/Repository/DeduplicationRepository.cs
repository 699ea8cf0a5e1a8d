/*
 * Persists serializable objects in the Deduplication table, keyed by a name together with a
 * type-data label. Insert binary-serializes the object to a temp file and bulk-loads the bytes
 * with OPENROWSET, next to the object's type and assembly names. Read fetches the row and calls
 * Compiler for the stored type. It then deserializes the bytes and refreshes the object's
 * properties. Update is a Delete followed by an Insert.
 */
using System;
using SolreNia.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SolreNia.Repository
{
    public class DeduplicationRepository
    {
        public static void Insert(string objectName, object obj, string objectTypeData)
        {
            // place in a temp file
            string tempFile = System.IO.Path.GetTempFileName();
            Stream fs = new FileStream(tempFile, FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, obj);
            fs.Close();

            // OPENROWSET BULK is run by SQL Server, so the database server opens the temp path.
            // The columns of the SELECT line up with the insert list Name, TypeData, Type,
            // Assembly, Data.
            string values = string.Format(
                "SELECT '{0}', '{1}', '{2}', '{3}', * FROM OPENROWSET(BULK '{4}', SINGLE_BLOB) AS [Data]",
                TextTools.SqlBuildValue(objectName),
                TextTools.SqlBuildValue(objectTypeData),
                TextTools.SqlBuildValue(obj.GetType().ToString()),
                TextTools.SqlBuildValue(obj.GetType().Assembly.FullName),
                tempFile);

            Repositories.Insert("Deduplication", "[Name], [TypeData], [Type], [Assembly], [Data]", values);

            // The temp file is deleted only after the insert has read it.
            System.IO.File.Delete(tempFile);
        }

        public static void Update(string objectName, object obj, string objectTypeData)
        {
            Delete(objectName, objectTypeData);
            Insert(objectName, obj, objectTypeData);
        }

        public static int Delete(string objectName, string objectTypeData)
        {
            string where = "[Name] = '" + TextTools.SqlBuildValue(objectName) + "' AND TypeData = '" + TextTools.SqlBuildValue(objectTypeData) + "'";
            return Repositories.Delete("Deduplication", where);
        }

        public static object Read(string objectName, string objectTypeData)
        {
            string where = "[Name] = '" + TextTools.SqlBuildValue(objectName) + "' AND TypeData = '" + TextTools.SqlBuildValue(objectTypeData) + "'";

            string type; byte[] data; string assembly;
            using (IReader reader = Repositories.Query("Deduplication", where))
            {
                Row row = reader.Read();
                if (row == null)
                    return null;
                // Query selects *, so these indexes follow the table's column order in the
                // database.
                type = (string)row[2];
                data = (byte[])row[3];
                assembly = (string)row[4];
            }

            // The returned instance is not kept. The call runs before Deserialize, which must be
            // able to resolve the stored type.
            Compiler.CreateInstanceExtern(type, null, assembly);

            Stream fs = new MemoryStream(data);
            BinaryFormatter bf = new BinaryFormatter();
            object obj = bf.Deserialize(fs);
            fs.Close();

            Compiler.RefreshProperties(obj);
            return obj;
        }
    }
}
