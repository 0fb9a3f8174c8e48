/*
 * Mutable option flags for an SQL tokenizer pass, including a cancellation flag and a pre-parser
 * stop index.
 */
namespace SQLPro.Core.Highlighting.Tokenizer
{
    public class SQLMetaDataTokenizerOptions
    {
        public bool HashMarksAreComments { get; set; }
        public bool AllowNestedMultilineComments { get; set; }
        public bool IncludeMSSQLVariables { get; set; }
        public bool Cancelled { get; set; }
        public uint StopPreParserAtIndex { get; set; }

        public SQLMetaDataTokenizerOptions()
        {
            // The stop index defaults to uint.MaxValue, the largest value the field can hold,
            // rather than zero.
            this.StopPreParserAtIndex = uint.MaxValue;
        }
    }
}
