/*
 * Base tokenizer contract: subclasses report each token in an NSRange to a callback, with its
 * index and a ref stop flag.
 */
using Jalsanix.Core.MacOSCompatibility;

namespace SQLPro.Core.Highlighting.Tokenizer
{
    public abstract class HSTokenizer
    {
        public delegate void TokenEnumerationBlock(HSTokenizerToken token, uint index, ref bool stop);

        public abstract void EnumerateTokensWithBlock(TokenEnumerationBlock tokenEnumerationBlock, NSRange range);
    }
}
