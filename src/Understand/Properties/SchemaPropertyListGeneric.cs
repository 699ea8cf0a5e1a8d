/*
 * Lists, for each selected column of a table, every schema attribute that SqlDataReader reports,
 * as one SchemaItem holding the column, attribute name, value and description. The constructor
 * fills a map from schema attribute names to a display name and a description. Process runs a
 * schema-only query, and isHidden, getTranslation and getDescription consult the map for each
 * attribute. Attributes whose display-name slot is null are left out of the result.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

using System.Data;
namespace SolreNia.Understand.Properties
{
    public class SchemaPropertyListGeneric : ISchemaPropertyList
    {
        /// <summary>
        /// The key is a schema table column name. Slot [0] is the display name and slot [1] the
        /// description. A pair of nulls marks the attribute hidden, and an attribute missing from
        /// the map is shown under its own name with an empty description.
        /// </summary>
        private Dictionary<string, string[]> translate = new Dictionary<string, string[]>();

        public SchemaPropertyListGeneric()
        {
            // Display names equal the keys; the descriptions are written in German.
            translate.Add("ColumnName", new string[] { "ColumnName", "Der Name der Spalte, der nicht unbedingt eindeutig sein muss. " +
                "Wenn dieser nicht bestimmt werden kann, wird ein NULL-Wert zurückgegeben. " +
                "Dieser Name stellt immer die aktuellste Benennung der Spalte in der aktuellen Sicht oder im Befehlstext dar." });
            translate.Add("ColumnOrdinal", new string[] { "ColumnOrdinal", "Die Ordnungszahl der Spalte. " +
                "Diese ist 0 für die Lesezeichenspalte der Zeile, sofern vorhanden. " +
                "Weitere Spalten werden beginnend mit 1 nummeriert." });
            translate.Add("ColumnSize", new string[] { "ColumnSize", "Die maximal mögliche Länge eines Werts in der Spalte. " +
                "Bei Spalten, die einen Datentyp mit fester Länge verwenden, ist dies die Größe des Datentyps. " +
                "Für die in einer SQL Server-Datenbank gespeicherten Spalten nvarchar(MAX), varchar(MAX) und varbinary(MAX) ist die maximale Größe 2 GB. " +
                "Wenn diese Spalten gespeichert und als Dateien aufgerufen werden, wird im Dateisystem die maximale Größe beachtet. " +
                "Dieser Wert ändert sich, wenn in der Verbindungszeichenfolge das Schlüsselwort Type System Version verwendet wird. " +
                "Für neue Typen werden sie als ältere Typen dargestellt. " +
                "Die MAX-Datentypen geben den normale 4k für nvarchar und 8000 für varchar zurück." });
            translate.Add("NumericPrecision", new string[] { "NumericPrecision", "Wenn ProviderType einen numerischen Datentyp darstellt, ist dies die maximale Genauigkeit der Spalte. Die Genauigkeit ist von der Definition der Spalte abhängig. Wenn ProviderType kein numerischer Datentyp ist, ist dies ein NULL-Wert." });
            translate.Add("NumericScale", new string[] { "NumericScale", "Wenn ProviderType DBTYPE_DECIMAL oder DBTYPE_NUMERIC ist, ist dies die Anzahl von Ziffern rechts vom Dezimaltrennzeichen. Andernfalls ist dies ein NULL-Wert." });
            translate.Add("IsUnique", new string[] { "IsUnique", "true nur für timestamp-Spalten, und false für alle anderen Spalten." });
            translate.Add("IsKey", new string[] { "IsKey", "true: Die Spalte gehört zu einem Satz von Spalten im Rowset, die zusammen die Zeile eindeutig bezeichnen. Der Satz von Spalten, bei denen IsKey auf true festgelegt ist, muss eine Zeile im Rowset eindeutig bezeichnen. Es gibt für diesen Satz von Spalten keine Anforderung für einen Mindestsatz von Spalten. Dieser Satz von Spalten kann aus dem Primärschlüssel der Basistabelle, einer Unique-Einschränkung oder einem eindeutigen Index generiert werden. false: Die Spalte ist für die eindeutige Bezeichnung der Zeile nicht erforderlich." });
            translate.Add("BaseServerName", new string[] { "BaseServerName", "Der Name der vom SqlDataReader verwendeten Instanz von Microsoft SQL Server." });
            translate.Add("BaseCatalogName", new string[] { "BaseCatalogName", "Der Name des Katalogs im Datenspeicher, der die Spalte enthält. NULL, wenn der Name des Basiskatalogs nicht bestimmt werden kann. Der Standardwert dieser Spalte ist ein NULL-Wert." });
            translate.Add("BaseColumnName", new string[] { "BaseColumnName", "Der Name der Spalte im Datenspeicher. Dieser kann sich von dem in der ColumnName-Spalte zurückgegebenen Spaltennamen unterscheiden, wenn ein Alias verwendet wurde. Ein NULL-Wert, wenn der Name der Basisspalte nicht bestimmt werden kann oder die Rowset-Spalte aus einer Spalte im Datenspeicher abgeleitet wird, jedoch nicht mit dieser identisch ist. Der Standardwert dieser Spalte ist ein NULL-Wert." });
            translate.Add("BaseSchemaName", new string[] { "BaseSchemaName", "Der Name des Schemas im Datenspeicher, der die Spalte enthält. Ein NULL-Wert, wenn der Name des Basisschemas nicht bestimmt werden kann. Der Standardwert dieser Spalte ist ein NULL-Wert." });
            translate.Add("BaseTableName", new string[] { "BaseTableName", "Der Name der Tabelle oder Sicht im Datenspeicher, der die Spalte enthält. Ein NULL-Wert, wenn der Name der Basistabelle nicht bestimmt werden kann. Der Standardwert dieser Spalte ist ein NULL-Wert." });
            translate.Add("DataType", new string[] { "DataType", "Wird dem .NET Framework-Typ der Spalte zugeordnet." });
            translate.Add("AllowDBNull", new string[] { "AllowDBNull", "Wird festgelegt, wenn der Consumer die Spalte auf einen NULL-Wert festlegen kann oder wenn vom Anbieter nicht bestimmt werden kann, ob der Consumer die Spalte auf einen NULL-Wert festlegen kann. Wird andernfalls nicht festgelegt. Eine Spalte kann auch dann NULL-Werte enthalten, wenn sie nicht auf einen NULL-Wert festgelegt werden kann." });
            translate.Add("ProviderType", new string[] { "ProviderType", "Der Indikator des Datentyps der Spalte. Wenn der Datentyp der Spalte in den einzelnen Zeilen unterschiedlich ist, muss dies Object sein. Diese Spalte darf keinen NULL-Wert enthalten." });
            translate.Add("IsAliased", new string[] { "IsAliased", "true, wenn der Spaltenname ein Alias ist, andernfalls false." });
            translate.Add("IsExpression", new string[] { "IsExpression", "true, wenn die Spalte ein Ausdruck ist, andernfalls false." });
            translate.Add("IsIdentity", new string[] { "IsIdentity", "true, wenn die Spalte eine Identitätsspalte ist, andernfalls false." });
            translate.Add("IsAutoIncrement", new string[] { "IsAutoIncrement", "true: Die Spalte weist neuen Zeilen Werte zu, die in feststehenden Schritten erhöht werden. false: Die Spalte weist neuen Zeilen keine Werte zu, die in feststehenden Schritten erhöht werden. Der Standardwert dieser Spalte ist false." });
            translate.Add("IsRowVersion", new string[] { "IsRowVersion", "Wird festgelegt, wenn die Spalte einen persistenten Zeilenbezeichner enthält, in den nicht geschrieben werden kann und dessen Wert nur für das Bezeichnen der Zeile sinnvoll ist." });
            translate.Add("IsHidden", new string[] { "IsHidden", "true, wenn die Spalte ausgeblendet ist, andernfalls false." });
            translate.Add("IsLong", new string[] { "IsLong", "Wird festgelegt, wenn die Spalte ein BLOB (Binary Large Object) mit sehr umfangreichen Daten enthält. Die Definition sehr umfangreicher Daten ist anbieterabhängig." });
            translate.Add("IsReadOnly", new string[] { "IsReadOnly", "true, wenn die Spalte nicht geändert werden kann, andernfalls false." });
            // new string[2] holds two nulls, which makes isHidden return true for this attribute.
            translate.Add("ProviderSpecificDataType", new string[2]);//hide
            translate.Add("DataTypeName", new string[] { "DataTypeName", "Gibt eine Zeichenfolge zurück, die den Datentyp der angegebenen Spalte darstellt." });
            translate.Add("XmlSchemaCollectionDatabase", new string[2]);//hide
            translate.Add("XmlSchemaCollectionOwningSchema", new string[2]);//hide
            translate.Add("XmlSchemaCollectionName", new string[2]);//hide
        }

        public List<SchemaItem> Process(string table, string column)
        {
            List<SchemaItem> resultSet = new List<SchemaItem>();
            // Inside SQL Server the context connection is used. Outside it, a fixed local
            // connection string with integrated security is used.
            string connectionString = SqlContext.IsAvailable ? "context connection=true" : "Data Source=(local);Initial Catalog=AdventureWorks;Integrated Security=True";
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Each comma-separated part of the column list and the table name go through
                // TextTools.SqlBuildName before being joined into the SELECT.
                SqlCommand select = new SqlCommand("SELECT " + String.Join(", ", Array.ConvertAll(column.Split(','), TextTools.SqlBuildName)) + " FROM " + TextTools.SqlBuildName(table));
                select.Connection = connection;

                // SchemaOnly returns column metadata without fetching rows. GetSchemaTable has one
                // row per result column and one DataColumn per attribute.
                using (SqlDataReader reader = select.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    DataTable schema = reader.GetSchemaTable();
                    // Produces one item per result column per visible attribute. For example,
                    // selecting 3 columns yields 3 times the number of visible attributes.
                    foreach (DataRow row in schema.Rows)
                    {
                        foreach (DataColumn key in schema.Columns)
                        {
                            if (!isHidden(key.ColumnName))
                            {
                                string name = getTranslation(key.ColumnName);

                                // Each item is labelled with the row's ColumnName. A DBNull
                                // attribute value becomes an empty string through ToString.
                                resultSet.Add(new SchemaItem(row["ColumnName"].ToString(), name, row[key.ColumnName].ToString(), getDescription(key.ColumnName)));
                            }
                        }
                    }
                }
            }
            return resultSet;
        }

        /// <summary>
        /// An attribute counts as hidden only when it is in the map and its name slot is null.
        /// </summary>
        private bool isHidden(string propertyName)
        {
            //hidden if null
            string[] propertyTranslation = null;
            return translate.TryGetValue(propertyName, out propertyTranslation) && propertyTranslation[0] == null;
        }

        /// <summary>
        /// Falls back to the raw attribute name when the attribute is not in the map.
        /// </summary>
        private string getTranslation(string propertyName)
        {
            string[] propertyTranslation = null;
            if (translate.TryGetValue(propertyName, out propertyTranslation) && propertyTranslation[0] != null)
            {
                return propertyTranslation[0];
            }

            return propertyName;
        }

        /// <summary>
        /// Returns an empty string when the attribute has no entry or no description.
        /// </summary>
        private string getDescription(string propertyName)
        {
            string[] propertyTranslation = null;
            if (translate.TryGetValue(propertyName, out propertyTranslation) && propertyTranslation[1] != null)
            {
                // Keeps only the first 4000 characters, matching the NVARCHAR(4000) Description
                // column of PropertyListSchemaGeneric.
                if (propertyTranslation[1].Length >= 4000)
                {
                    return propertyTranslation[1].Remove(4000);
                }
                return propertyTranslation[1];
            }

            return "";
        }
    }
}
