namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Encoder that prepares a text for further working
	/// </summary>
	public interface ITextPreparer
	:	ITextEncoder
	{
	}
}
