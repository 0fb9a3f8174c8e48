/*
 * Choice of quote character used to qualify fields: double or single.
 */
namespace Jalsanix.Core.UI
{
    public enum FieldQualifier
    {
        DoubleQuote, SingleQuote
    }
}
