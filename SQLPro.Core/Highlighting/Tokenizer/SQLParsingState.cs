/*
 * Names tokenizer states for comments, quoted strings, variables and numbers. Unknown is first, so
 * it is the zero default.
 */
namespace SQLPro.Core.Highlighting.Tokenizer {
    public enum SQLParsingState {
        SQLParsingStateUnknown,
        SQLParsingStateSingleLineComment,
        SQLParsingStateMultlineComment,
        SQLParsingStateSingleQuoteString,
        SQLParsingStateDoubleQuoteString,
        SQLParsingStateVariable,
        SQLParsingStateNumeric,
    }
}
