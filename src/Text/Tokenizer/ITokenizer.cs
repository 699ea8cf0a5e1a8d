namespace SolreNia.Text.Tokenizer
{
	/// <summary>
	///		Interface to split a text into tokens for further working
	/// </summary>
	public interface ITokenizer
	{
		/// <summary>
		/// Encoders apply their per-token step to every element returned here.
		/// </summary>
		string[]	Tokenize( string text );
	}
}
