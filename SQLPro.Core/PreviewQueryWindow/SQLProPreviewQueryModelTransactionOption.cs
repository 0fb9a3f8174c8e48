/*
 * Lists three transaction choices, and DisableTransactions, being first, is the zero default.
 */
namespace SQLPro.Core.PreviewQueryWindow
{
    public enum SQLProPreviewQueryModelTransactionOption
    {
        DisableTransactions,
        UseTransactions,
        DoNotUseTransactions,
    }
}
