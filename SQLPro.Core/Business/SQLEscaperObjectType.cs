using SQLPro.Core.Business;

namespace SQLPro.Core.Business
{
    /// <summary>
    /// How an escaper writes a value: Unknown quotes it as a string literal, Numeric writes it as it
    /// is. The other names are those the engines use for the same two.
    /// </summary>
    public enum SQLEscaperObjectType
    {
        Unknown,
        Numeric,

        String = Unknown,
        Normal = Unknown,
        Column = Unknown,
        Undetermined = Unknown,
        SQLEscaperTypeString = Unknown,

        Number = Numeric,
        GenericVariable = Numeric,
        ForImport = Numeric,
        SQLEscaperTypeNumber = Numeric
    }
}
