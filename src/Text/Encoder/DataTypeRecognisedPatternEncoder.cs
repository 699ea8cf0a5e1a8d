using System;
using System.Data.SqlTypes;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for DataTypeRecognisedPatternEncoder.
	/// </summary>
	public class DataTypeRecognisedPatternEncoder : BasePatternEncoder
	{
		/// <summary>
		/// Wenn die Eigenschaft auf true gesetzt ist, wird ein Typ "SQL"-formatiert kodiert
		/// </summary>
		public bool Translate
		{
			get{ return _translate; }
			set{ _translate = value; }
		}



		/// <summary>
		/// Ermittelt den Datentyp des Textes und gibt ihn, je nach Translate, uebersetzt oder als .Net-Typname zurueck
		/// </summary>
		/// <param name="text"> zu kodierender Text </param>
		/// <returns> Name des erkannten Datentyps </returns>
		protected override string DoEncode(string text)
		{
			// Translate defaults to true, so by default the result comes from
			// TextTools.TranslateDataType and not from the .NET type name given by
			// type.ToString().
			Type type = TextTools.GetDataType( text , null );
			if( _translate )
				return TextTools.TranslateDataType( type );
			else
				return type.ToString();
		}

		private bool _translate = true;
	}
}
