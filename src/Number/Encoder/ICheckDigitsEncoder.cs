/*
 * Adds a Decode method to the INumberEncoder contract for check-digit encoders.
 */
using System.Text;

namespace SolreNia.Number.Encoder
{
	public interface ICheckDigitsEncoder
	:	INumberEncoder
    {
		string	Decode( string number );
	}
}
