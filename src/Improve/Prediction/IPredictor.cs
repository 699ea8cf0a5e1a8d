/*
 * Declares a predictor that Build configures from a table, fields, class field and where clause,
 * and that Predict applies to one Row.
 */
using SolreNia.Data;

namespace SolreNia.Improve.Prediction
{
	public	interface	IPredictor
	{
		string			Fields		{get;}
		string			FieldClass	{get;}

		void	Build( string table, string fields, string fieldClass, string where );

        object Predict( Row row );
    }
}
