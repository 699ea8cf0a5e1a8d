namespace SolreNia
{
	/// <summary>
	/// Encode a text ro make equals around objects
	/// </summary>
		public interface IEncoder
		{
			/// <summary>
			/// Both the input and the result are strings, whatever the parameter name says.
			/// </summary>
			string Encode( string number );
		}
}
