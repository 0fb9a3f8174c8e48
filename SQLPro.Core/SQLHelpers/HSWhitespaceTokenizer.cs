/*
 * Splits a string into tokens at the characters listed in splitSymbols. Each non-empty run between
 * symbols, and each symbol itself, is reported as a separate token to the enumeration block. The
 * scan walks the whole string character by character and tracks where the current word starts.
 * After the scan, the text after the last symbol is reported unless the block asked to stop.
 */
using Jalsanix.Core.Extensions;
using Jalsanix.Core.MacOSCompatibility;
using SQLPro.Core.Highlighting.Tokenizer;
using System;

namespace SQLPro.Core.SQLHelpers
{
    public class HSWhitespaceTokenizer : HSTokenizer
    {
        private delegate void FinishedTokenBlock(NSRange tokenRange, ref bool stop);

        private string stringToSplit;
        private string splitSymbols;
        private bool splitByWhitespace;
        private bool reverse;
        public HSWhitespaceTokenizer(string stringToSplit, string splitSymbols = null, bool splitByWhitespace = false, bool reverse = false)
        {
            this.stringToSplit = stringToSplit;
            this.splitSymbols = splitSymbols;
            this.splitByWhitespace = splitByWhitespace;
            this.reverse = reverse;
        }

        public override void EnumerateTokensWithBlock(HSTokenizer.TokenEnumerationBlock tokenEnumerationBlock, NSRange range)
        {
            int wordStart = 0;
            NSRange lastTokenRange = NSRange.NotFoundRange;

            // Drops zero-length ranges, so adjacent symbols, or a symbol at either end, produce no
            // empty words. Every token is passed with index 0 and only its Range set.
            FinishedTokenBlock finishedTokenBlock = (NSRange tokenRange, ref bool stop) =>
            {
                if (0 == tokenRange.Length)
                    return;

                HSTokenizerToken token = new HSTokenizerToken()
                {
                    Range = tokenRange
                };

                lastTokenRange = tokenRange;
                tokenEnumerationBlock(token, 0, ref stop);
            };
            // In forward mode the range runs from the word start up to the current index. Example:
            // "a,b" split on "," gives (0,1) for "a" at index 1, then (1,1) for the ",". The end
            // of the string then gives (2,1) for "b". With reverse set, the range instead starts
            // one past the current index.
            Func<uint, int, NSRange> calculateRangeBlock = (uint currentIndex, int endIndex) =>
            {
                if (reverse)
                {
                    return new NSRange((int)currentIndex + 1, (int)(endIndex - currentIndex));
                }
                else
                {
                    return new NSRange(endIndex, (int)(currentIndex - endIndex));
                }
            };

            bool stopped = false;

            // Enumerate the query character by character
            this.stringToSplit.EnumerateCharactersWithBlock((char previousCharacter, char currentCharacter,
            char nextCharacter, uint index, ref bool stop) =>
            {
                // Split symbols (used as is)
                if (this.splitSymbols != null && -1 != this.splitSymbols.IndexOf(currentCharacter))
                {
                    // Save and finish property down here.
                    NSRange tokenRange = calculateRangeBlock(index, wordStart);
                    finishedTokenBlock(tokenRange, ref stop);

                    // Then the symbol
                    finishedTokenBlock(new NSRange(index, 1), ref stop);

                    // The next word starts after it
                    wordStart = (int)index + 1;
                }

                // Remembers whether the block asked to stop, so the trailing word below is not
                // reported after a stop.
                stopped = stop;
            });

            // The last word has no split symbol after it
            if (!stopped)
                finishedTokenBlock(calculateRangeBlock((uint)this.stringToSplit.Length, wordStart), ref stopped);
        }
    }
}
