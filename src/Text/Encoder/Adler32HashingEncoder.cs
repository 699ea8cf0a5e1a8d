namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for Adler32HashingEncoder.
	/// </summary>
	public class Adler32HashingEncoder : BaseTextEncoder, IHashEncoder
	{
		/// <summary>
		/// Wird bei der Kodierung aufgerufen
		/// </summary>
		/// <param name="text"> Text</param>
		protected override string DoEncode( string text )
		{
			// Both sums start as a = 1 and b = 0, and each is reduced by 65521 once it reaches
			// that value.
			int a = 1;
			int b = 0;

			foreach( char ch in text )
			{

				a += ch;
				if( a >= 65521 )
					a -= 65521;

				b += a;
				if( b >= 65521 )
					b -= 65521;
			}

			// Packs b into the high 16 bits and a into the low 16 bits, so "a" (97) gives a = 98,
			// b = 98 and returns "6422626".
			return ( ( b << 16 ) + a ).ToString();
		}

	}
}
