using System.Text;


namespace SolreNia.Text.Encoder
{
    public class ONCAPhoneticEncoder : BasePhoneticEncoder
    {
        //
        // Implementa O NARA CA (ONCA) algorithm.
        // Nysiis seguido por Soundex
        //
        protected override string DoEncode(string text)
        {
            NysiisPhoneticEncoder nysiisEncoder = new NysiisPhoneticEncoder();
            SoundexPhoneticEncoder soundexEncoder = new SoundexPhoneticEncoder();

            // The NYSIIS output becomes Soundex input; each step uses its own encoder's default
            // length, not this instance's MaxLength.
            return soundexEncoder.Encode(nysiisEncoder.Encode(text));
        }

    }
}
