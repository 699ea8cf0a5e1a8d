using System.Collections;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for CodeListEncoder.
	/// </summary>
	public class CodeListEncoder : BaseTextEncoder
	{
		/// <summary>
		/// Liste der Kodierer
		/// </summary>
		public IList EncoderList
		{
			get{ return _encoderList; }
		}


		/// <summary>
		/// Erstellt eine CodeListEncoder Instanz
		/// </summary>
		public CodeListEncoder()
		{

		}

		/// <summary>
		/// Wendet alle Kodierer auf den übergebenen Text an
		/// </summary>
		/// <param name="text"> Text </param>
		/// <returns> kodierter Text </returns>
		protected override string DoEncode(string text)
		{

			// Encoders run in list order, each on the previous one's output. Every entry must
			// implement ITextEncoder or the cast throws. An empty list returns the text unchanged.
			foreach( object encoder in _encoderList )
				text = ( ( ITextEncoder )encoder ).Encode( text );

			return text;
		}

		private ArrayList _encoderList = new ArrayList();
	}
}
