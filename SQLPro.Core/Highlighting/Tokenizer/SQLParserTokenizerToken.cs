/*
 * Token for the SQL parser: it exposes the base numeric type as a SQLParsingState, treats the two
 * comment states as comments, and maps each known state to a readable label.
 */
using System;

namespace SQLPro.Core.Highlighting.Tokenizer
{
    public sealed class SQLParserTokenizerToken : HSTokenizerToken
    {
        /// <summary>
        /// Hides the base uint Type with the enum rather than overriding it; both read and write
        /// the same stored value through casts, so a value set through either one is visible
        /// through the other.
        /// </summary>
        public SQLParsingState Type
        {
            get => (SQLParsingState)base.Type;
            set => base.Type = (uint)value;
        }

        public override bool IsComment
        {
            get
            {
                // Only the multiline and single-line comment states count as comments; string,
                // variable, numeric and unknown states return false.
                switch (this.Type)
                {
                    case SQLParsingState.SQLParsingStateMultlineComment:
                    case SQLParsingState.SQLParsingStateSingleLineComment:
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override string TypeString
        {
            get
            {
                switch (this.Type)
                {
                    case SQLParsingState.SQLParsingStateSingleLineComment: return "Singleline comment";
                    case SQLParsingState.SQLParsingStateMultlineComment: return "Multiline comment";
                    case SQLParsingState.SQLParsingStateSingleQuoteString: return "Single quote string";
                    case SQLParsingState.SQLParsingStateDoubleQuoteString: return "Double quote string";
                    case SQLParsingState.SQLParsingStateVariable: return "Variable";
                    case SQLParsingState.SQLParsingStateNumeric: return "Numeric";

                    // Unknown and any state not listed share the same label.
                    case SQLParsingState.SQLParsingStateUnknown:
                    default:
                        {
                            return "Unknown";
                        }
                }
            }
        }
    }
}
