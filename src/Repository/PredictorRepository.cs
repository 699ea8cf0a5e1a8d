/*
 * Stores IPredictor objects in the Predictor table under a name. Insert binary-serializes the
 * predictor to a temp file and bulk-loads the bytes with OPENROWSET, next to its type, assembly,
 * Fields and FieldClass. Read fetches the row by name and calls Compiler.CreateInstanceExtern for
 * the stored type. It then replaces that instance with the deserialized bytes. Update deletes the
 * named row and then inserts it again.
 */
using System;
using SolreNia.Data;
using SolreNia.Improve.Prediction;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SolreNia.Repository
{
    public class PredictorRepository
    {
        public static void Insert(string predictionName, IPredictor predictor)
        {
            // place in a temp file
            string tempFile = System.IO.Path.GetTempFileName();
            Stream fs = new FileStream(tempFile, FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, predictor);
            fs.Close();

            // The SELECT columns line up with the insert list Name, Type, Assembly, Fields,
            // FieldClass, Data. The temp file is opened by the database server, not by this
            // process.
            string values = string.Format(
                "SELECT '{0}', '{1}', '{2}', '{3}', '{4}', * FROM OPENROWSET(BULK '{5}', SINGLE_BLOB) AS [Data]",
                TextTools.SqlBuildValue(predictionName),
                TextTools.SqlBuildValue(predictor.GetType().ToString()),
                TextTools.SqlBuildValue(predictor.GetType().Assembly.FullName),
                TextTools.SqlBuildValue(predictor.Fields),
                TextTools.SqlBuildValue(predictor.FieldClass),
                tempFile);

            Repositories.Insert("Predictor", "[Name], [Type], [Assembly], [Fields], [FieldClass], [Data]", values);

            // Removed only after the insert has read the file.
            System.IO.File.Delete(tempFile);
        }

        public static void Update(string predictionName, IPredictor predictor)
        {
            Delete(predictionName);
            Insert(predictionName, predictor);
        }

        public static int Delete(string predictionName)
        {
            string where = "[Name] = '" + TextTools.SqlBuildValue(predictionName) + "'";
            return Repositories.Delete("Predictor", where);
        }

        public static IPredictor Read(string predictionName)
        {
            string where = "[Name] = '" + TextTools.SqlBuildValue(predictionName) + "'";

            string type; byte[] data; string assembly;
            using (IReader reader = Repositories.Query("Predictor", where))
            {
                Row row = reader.Read();
                // An unknown name returns null.
                if (row == null)
                    return null;
                // Query selects *, so these positions follow the table's column order in the
                // database.
                type = (string)row[1];
                data = (byte[])row[2];
                assembly = (string)row[3];
            }

            // This instance is overwritten by Deserialize below.
            IPredictor retVal = (IPredictor)Compiler.CreateInstanceExtern(type, null, assembly);

            Stream fs = new MemoryStream(data);
            BinaryFormatter bf = new BinaryFormatter();
            retVal = (IPredictor)bf.Deserialize(fs);
            fs.Close();

            return retVal;
        }
    }
}
