/*
 * Abstract base that joins BaseTextEncoder with the ITextPreparer interface and adds no members.
 */
using System.Text;

namespace SolreNia.Text.Encoder
{
    public abstract class BaseTextPreparer : BaseTextEncoder, ITextPreparer
    {
    }
}
