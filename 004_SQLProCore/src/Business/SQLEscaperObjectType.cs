using SQLPro.Core.Business;

namespace SQLPro.Core.Business
{
    public enum SQLEscaperObjectType
    {
        Unknown,
        Numeric
    }
}
