/*
 * Splits a SQL script into separate statements by walking the tokens of a SQLMetadataTokenizer
 * over the whole text and cutting at the current delimiter. SplitQueriesBySemiQuote creates one
 * SQLHighlighterProcessor per call and feeds it every token through ProcessToken. The processor
 * keeps the end of the last emitted statement in lastSemiQuote and appends each statement to
 * queriesToExecute. Along the way it tracks BEGIN/CASE/UNTIL … END nesting, MySQL DELIMITER
 * directives and dollar-quoted bodies, so delimiters inside those do not end a statement. After
 * enumeration, any text past lastSemiQuote becomes a final statement, and a trailing
 * whitespace-only entry is dropped.
 */
using SQLPro.Core.Highlighting.Tokenizer;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Jalsanix.Core.MacOSCompatibility;
using System.Linq;

namespace SQLPro.Core.Business
{
    public class SQLHighlighter
    {
        /// <summary>
        /// Holds the splitting state for one query; every field below carries position state from
        /// one token to the next, which is why a new instance is built for each call.
        /// </summary>
        private class SQLHighlighterProcessor
        {
            /// <summary>
            /// Matches either $$ or a $tag$ opener; the matched text becomes dollarQuoteString, and
            /// the same text later closes the quote.
            /// </summary>
            private static readonly Regex dollarQuoteRegularExpression = new Regex(@"(\$\$)|(\$[^$]+\$)");
            /// <summary>
            /// Captures the rest of the line after DELIMITER as the new delimiter, stopping at a
            /// carriage return, a line feed or a '|' character, as the character class lists them.
            /// </summary>
            private static readonly Regex MySQLDelimiterRegularExpression = new Regex(@"DELIMITER\s+([^\r|\n]+)", RegexOptions.IgnoreCase);
            /// <summary>
            /// Group 2 holds the block-opening keyword; the required whitespace around it keeps
            /// words that merely contain these letters from counting.
            /// </summary>
            private static readonly Regex beginRegularExpression = new Regex(@"(^|\s)(BEGIN|UNTIL|CASE)\s", RegexOptions.IgnoreCase);
            /// <summary>
            /// Group 1 is set only for END IF, which ProcessSplitBeginEnd skips so that IF blocks
            /// do not close a BEGIN.
            /// </summary>
            private static readonly Regex endRegularExpression = new Regex(@"\s+END\b(\s+IF)?", RegexOptions.IgnoreCase);
            private static readonly Regex mssqlNewlineRegexSplitter = new Regex(@"(^|\n)(GO)($|\s)", RegexOptions.IgnoreCase);

            private string query;
            public List<string> queriesToExecute;

            /// <summary>
            /// Resume point set after a dollar quote closes. While it differs from uint.MaxValue,
            /// tokens are clipped to start here instead of at lastSemiQuote, because lastSemiQuote
            /// still points before the quoted body that belongs to the pending statement.
            /// </summary>
            private uint skipToLocation = uint.MaxValue;

            private uint maxLocationsOfSearch;
            /// <summary>
            /// Offset just past the last emitted statement; each new statement starts here, so no
            /// text between delimiters is lost, and the caller uses it to find the unsplit tail.
            /// </summary>
            public uint lastSemiQuote;
            private string currentDelimiter = ";";
            /// <summary>
            /// Opening dollar-quote text while a quoted body is open, null otherwise; while it is
            /// set, no delimiter splitting happens.
            /// </summary>
            private string dollarQuoteString = null;
            /// <summary>
            /// Current BEGIN/CASE/UNTIL nesting depth; statements are only split at depth 0.
            /// </summary>
            private int beginCount = 0;
            /// <summary>
            /// Cached offsets of the next "BEGIN" and "DELIMITER" text, or uint.MaxValue when none
            /// is left, so most tokens skip the regex work after a cheap range test.
            /// </summary>
            private uint nextBeginLocation;
            private uint nextDelimiterLocation;

            public SQLHighlighterProcessor(string query)
            {
                this.query = query;
                this.queriesToExecute = new List<string>();

                this.maxLocationsOfSearch = (uint)query.Length;
                // IndexOf returns -1 when nothing is found, and the unchecked cast turns that into
                // uint.MaxValue, the "none" marker used throughout. For an empty query the count
                // is 0, so both offsets become uint.MaxValue.
                this.nextBeginLocation = (uint)query.IndexOf("BEGIN", 0, (int)this.maxLocationsOfSearch, StringComparison.OrdinalIgnoreCase);
                this.nextDelimiterLocation = (uint)query.IndexOf("DELIMITER", 0, (int)this.maxLocationsOfSearch, StringComparison.OrdinalIgnoreCase);

            }

            public void ProcessToken(HSTokenizerToken token, uint index, ref bool stop)
            {
                SplitQueriesBySemiQuoteProcessTokenBlock(token, ref stop);
            }

            private void SplitQueriesBySemiQuoteProcessTokenBlock(HSTokenizerToken token, ref bool stop)
            {
                // Only tokens whose type equals SQLParsingStateUnknown are examined; all other
                // token types pass through, so delimiters inside them never cause a split.
                if ((uint)SQLParsingState.SQLParsingStateUnknown != token.Type)
                    return;

                // Works on a copy of the token range, clipped so consumed text is not searched
                // again: to skipToLocation after a closed dollar quote, otherwise to
                // lastSemiQuote. Example: a token at (5,10) with lastSemiQuote 9 becomes (9,6),
                // and a token ending before 9 is skipped.
                NSRange processRange = new NSRange(token.Range.Location, token.Range.Length);

                // If we have skipped ahead. Make sure we are within range.
                if (uint.MaxValue != this.skipToLocation)
                {
                    // Not in range.
                    if (processRange.MaxRange < this.skipToLocation)
                        return;

                    if (processRange.Location < this.skipToLocation)
                        processRange = new NSRange(this.skipToLocation, processRange.MaxRange - this.skipToLocation);
                }
                else
                {
                    // Not in range.
                    if (processRange.MaxRange < this.lastSemiQuote)
                        return;

                    if (processRange.Location < this.lastSemiQuote)
                        processRange = new NSRange(this.lastSemiQuote, processRange.MaxRange - this.lastSemiQuote);
                }


                // Begin
                if (uint.MaxValue != this.nextBeginLocation && this.nextBeginLocation < processRange.Location)
                    this.nextBeginLocation = (uint)this.query.IndexOf("BEGIN", (int)processRange.Location,
                        this.query.Length - (int)processRange.Location, StringComparison.OrdinalIgnoreCase);

                // Delimiter
                if (uint.MaxValue != this.nextDelimiterLocation && this.nextDelimiterLocation < processRange.Location)
                    this.nextDelimiterLocation = (uint)this.query.IndexOf("DELIMITER", (int)processRange.Location,
                        this.query.Length - (int)processRange.Location, StringComparison.OrdinalIgnoreCase);

                // Begin .. end
                if (";".Equals(this.currentDelimiter) && null == this.dollarQuoteString)
                {
                    // The cached offsets were refreshed just above only when they fell behind the
                    // range start, and a search that returned uint.MaxValue is never repeated.
                    // Block tracking runs only with ";" as the delimiter and no open dollar quote.
                    // It is entered when the cached BEGIN lies inside this range, or when a block
                    // is already open from an earlier token and its END may lie here.
                    if ((uint.MaxValue != this.nextBeginLocation && this.nextBeginLocation >= processRange.Location &&
                         this.nextBeginLocation < processRange.MaxRange) || 0 != this.beginCount)
                    {
                        // ProcessSplitBeginEnd moves processRange past every keyword it consumes,
                        // so the later steps only see text after the last BEGIN or END.
                        this.ProcessSplitBeginEnd(ref processRange, token);
                    }
                }

                // Normal
                if (0 != this.beginCount) return;

                // mysql delimiters
                if (null == this.dollarQuoteString && uint.MaxValue != this.nextDelimiterLocation &&
                    this.nextDelimiterLocation >= processRange.Location && this.nextDelimiterLocation < processRange.MaxRange)
                {
                    // Emits the statements before the directive and switches currentDelimiter. The
                    // DELIMITER offset is then searched again from the moved range start, so a
                    // later directive in the script is still found.
                    ProcessMySQLDelimiter(ref processRange, token);

                    this.nextDelimiterLocation = (uint)this.query.IndexOf("DELIMITER", (int)processRange.Location,
                        this.query.Length - (int)processRange.Location, StringComparison.OrdinalIgnoreCase);
                }

                // Dollar quotes ... Only process dollar quotes if we are working with a ; as the delimiter.
                if (";".Equals(this.currentDelimiter))
                    this.ProcessDollarQuote(ref processRange, token);

                // The dollar-quote step above runs only under a ";" delimiter, so a setting such
                // as DELIMITER $$ is not read as a quote opener; if it left a quote open,
                // splitting waits until the quote closes.
                if (null == this.dollarQuoteString)
                {
                    // Comparing counts before and after the split shows whether a statement was
                    // emitted. If one was, skipToLocation is cleared so that lastSemiQuote, now
                    // past the quoted body, is the clip point again.
                    uint queriesExecuted = (uint)this.queriesToExecute.Count;
                    SplitByDelimiter(ref processRange, token);

                    // We executed something. Time to reset our skipTo
                    if (this.queriesToExecute.Count != queriesExecuted)
                        this.skipToLocation = uint.MaxValue;

                    // mysql delimiters
                    if (uint.MaxValue != this.nextDelimiterLocation &&
                        this.nextDelimiterLocation >= processRange.Location && this.nextDelimiterLocation < processRange.MaxRange)
                    {
                        // Handles a DELIMITER directive that follows the last delimiter in this
                        // token, after the statements before it have been split.
                        ProcessMySQLDelimiter(ref processRange, token);
                    }
                }
            }

            /// <summary>
            /// When no quote is open and the range holds a '$', finds the first $$ or $tag$, splits
            /// the statements before it, records the opener and moves searchRange past it to the
            /// token's end. If a quote is open, it then looks for the same text; on a hit it moves
            /// past the closing text, clears the quote and sets skipToLocation there. Example:
            /// "SELECT $x$a;b$x$;" opens at 7 and closes at 13, and the ';' at 16 yields the whole
            /// string as one statement.
            /// </summary>
            private void ProcessDollarQuote(ref NSRange searchRange, HSTokenizerToken token)
            {
                if (string.IsNullOrEmpty(this.dollarQuoteString) && -1 != this.query.IndexOf("$", (int)searchRange.Location, (int)searchRange.Length))
                {
                    Match match = dollarQuoteRegularExpression.Match(this.query, (int)searchRange.Location, (int)searchRange.Length);
                    if (match.Success)
                    {
                        NSRange replaceRange = new NSRange(match.Index, match.Length);

                        // Split for what we have
                        searchRange = new NSRange(searchRange.Location, replaceRange.Location - searchRange.Location);
                        // Statements that end before the opener are emitted now, because the
                        // caller does no splitting while the quote is open.
                        if (searchRange.Length != 0)
                            SplitByDelimiter(ref searchRange, token);

                        this.dollarQuoteString = this.query.SubstringWithRange(replaceRange);
                        // The remaining range runs to the token's end, not to the end of the
                        // clipped range.
                        searchRange = new NSRange(replaceRange.MaxRange, token.Range.MaxRange - replaceRange.MaxRange);
                    }
                }

                // We have to keep checking otherwise we lost perfomance
                if (!string.IsNullOrEmpty(this.dollarQuoteString) && searchRange.MaxRange <= (uint)this.query.Length)
                {
                    uint nextLocation = (uint)this.query.IndexOf(this.dollarQuoteString, (int)searchRange.Location, (int)searchRange.Length);
                    if (uint.MaxValue != nextLocation)
                    {
                        NSRange endDollarQuoteRange = new NSRange(nextLocation, (uint)this.dollarQuoteString.Length);
                        searchRange = new NSRange(endDollarQuoteRange.MaxRange, token.Range.MaxRange - endDollarQuoteRange.MaxRange);
                        this.dollarQuoteString = null;

                        // Skip ahead
                        this.skipToLocation = searchRange.Location;
                    }
                }
            }

            /// <summary>
            /// Finds a DELIMITER directive in the range, emits the statements before it under the
            /// old delimiter, then adopts the captured text as currentDelimiter and moves
            /// searchRange past the directive to the token's end. Example: "DELIMITER //" makes
            /// "//" the delimiter. lastSemiQuote is not moved, so the directive text stays at the
            /// front of the next emitted statement.
            /// </summary>
            private void ProcessMySQLDelimiter(ref NSRange searchRange, HSTokenizerToken token)
            {
                Match match = MySQLDelimiterRegularExpression.Match(this.query, (int)searchRange.Location, (int)searchRange.Length);
                if (match.Success)
                {
                    NSRange replaceRange = new NSRange(match.Index, match.Length);

                    // Split for what we have
                    searchRange = new NSRange(searchRange.Location, replaceRange.Location - searchRange.Location);
                    if (searchRange.Length != 0)
                        SplitByDelimiter(ref searchRange, token);

                    this.currentDelimiter = this.query.Substring(match.Groups[1].Index, match.Groups[1].Length);
                    searchRange = new NSRange(replaceRange.MaxRange, token.Range.MaxRange - replaceRange.MaxRange);
                }
            }

            /// <summary>
            /// Emits one statement per delimiter found, each running from lastSemiQuote through the
            /// delimiter. Example with "SELECT 1;SELECT 2;" in range: the ';' at 8 gives "SELECT
            /// 1;" and sets lastSemiQuote to 9. The search resumes at 10, and the ';' at 17 gives
            /// "SELECT 2;" starting from 9. lastSemiQuote becomes 18, and 19 is past the token, so
            /// the loop ends. Each statement starts at lastSemiQuote, so the character the resumed
            /// search skips is still included.
            /// </summary>
            private void SplitByDelimiter(ref NSRange searchRange, HSTokenizerToken token)
            {
                if (searchRange.Length == 0)
                    return;

                while (searchRange.MaxRange <= (uint)this.query.Length)
                {
                    int delimiterLocationInSearchRange = this.query.IndexOf(this.currentDelimiter, (int)searchRange.Location, (int)searchRange.Length);
                    if (-1 == delimiterLocationInSearchRange) break;

                    NSRange findRange = new NSRange(this.lastSemiQuote, (uint)(delimiterLocationInSearchRange + this.currentDelimiter.Length) - this.lastSemiQuote);

                    this.lastSemiQuote = findRange.MaxRange;

                    string subStringWithRange = this.query.SubstringWithRange(findRange);
                    this.queriesToExecute.Add(subStringWithRange);

                    uint newSearchRangeStart = this.lastSemiQuote + 1;

                    // Out of range ...
                    if (token.Range.MaxRange < newSearchRangeStart)
                        break;

                    // Update search range
                    searchRange = new NSRange(newSearchRangeStart, searchRange.MaxRange - newSearchRangeStart);
                }
            }

            /// <summary>
            /// Consumes block keywords in order, keeping beginCount as the nesting depth. Each pass
            /// takes the first BEGIN/CASE/UNTIL and the first END that is not END IF. If the opener
            /// comes first, or there is no END, it splits pending statements at depth 0, moves past
            /// the opener and deepens; otherwise it moves past the END and decrements. Example: in
            /// "CREATE PROCEDURE p() BEGIN x; END;" the depth goes 0→1→0, so the ';' after x is
            /// never a split point.
            /// </summary>
            private void ProcessSplitBeginEnd(ref NSRange searchRange, HSTokenizerToken token)
            {
                do
                {
                    NSRange endRange = new NSRange(uint.MaxValue, uint.MaxValue);
                    NSRange beginRange = new NSRange(uint.MaxValue, uint.MaxValue);

                    // Just check how close the begin is to the search range
                    Match match = beginRegularExpression.Match(this.query, (int)searchRange.Location, (int)searchRange.Length);
                    if (match.Success)
                    {
                        beginRange = new NSRange(match.Groups[2].Index, match.Groups[2].Length);
                    }

                    for (Match endMatch = endRegularExpression.Match(this.query, (int)searchRange.Location,
                            (int)searchRange.Length);
                        endMatch != null && endMatch.Success;
                        endMatch = endMatch.NextMatch())
                    {
                        if (-1 != endMatch.Index && 0 == endMatch.Groups[1].Length)
                        {
                            endRange = new NSRange(endMatch.Index, endMatch.Length);
                            break;
                        }

                        continue;
                    }

                    // Check for a delimiter .. If there is a delimiter between the begin and end range. Just ignore. That is due to scripted batches
                    if (0 == this.beginCount && uint.MaxValue != beginRange.Location)
                    {
                        // At depth 0, a DELIMITER directive or a dollar quote before the opener
                        // ends this pass without consuming anything, leaving the caller to handle
                        // it first.
                        match = MySQLDelimiterRegularExpression.Match(this.query, (int)searchRange.Location, (int)searchRange.Length);
                        if (match.Success)
                        {
                            NSRange delimiterRange = new NSRange(match.Index, match.Length);
                            if (delimiterRange.Location < beginRange.Location)
                                break;
                        }

                        // Check for dollar quote ... ?
                        match = dollarQuoteRegularExpression.Match(this.query, (int)searchRange.Location, (int)searchRange.Length);
                        if (match.Success)
                        {
                            NSRange delimiterRange = new NSRange(match.Index, match.Length);
                            if (delimiterRange.Location < beginRange.Location)
                                break;
                        }
                    }

                    if (uint.MaxValue != beginRange.Location)
                    {
                        if (uint.MaxValue == endRange.Location ||
                            (uint.MaxValue != endRange.Location && beginRange.Location < endRange.Location))
                        {
                            // Statements before the opener are split only at depth 0; inside a
                            // block they stay part of the enclosing statement.
                            searchRange = new NSRange(searchRange.Location,
                                beginRange.Location - searchRange.Location);
                            if (0 != searchRange.Length && 0 == this.beginCount)
                                SplitByDelimiter(ref searchRange, token);

                            searchRange = new NSRange(beginRange.MaxRange,
                                token.Range.MaxRange - beginRange.MaxRange);
                            this.beginCount++;
                            // In a do-while, continue jumps to the always-true condition, so
                            // another pass starts with the moved range.
                            continue;
                        }
                    }

                    if (uint.MaxValue != endRange.Location)
                    {
                        searchRange = new NSRange(endRange.MaxRange,
                            token.Range.MaxRange - endRange.MaxRange);
                        // Reached when an END comes before any opener, or when there is no opener
                        // at all.
                        this.beginCount--;
                    }

                    if (uint.MaxValue == beginRange.Location && uint.MaxValue == endRange.Location) break;
                } while (true);
            }
        };

        /// <summary>
        /// Returns the statements in order; an empty query yields an empty list. When cancelled is
        /// true after enumeration, the statements found so far are returned without the unsplit
        /// tail.
        /// </summary>
        public static List<string> SplitQueriesBySemiQuote(string query, SQLMetaDataTokenizerOptions tokenizerOptions, ref bool cancelled)
        {
            SQLMetadataTokenizer tokenizer = new SQLMetadataTokenizer(query, tokenizerOptions);

            SQLHighlighterProcessor processor = new SQLHighlighterProcessor(query);

            // Every token in the full range goes through ProcessToken, which fills
            // processor.queriesToExecute.
            tokenizer.EnumerateTokensWithBlock(processor.ProcessToken, new NSRange(0, query.Length));

            if (cancelled) return processor.queriesToExecute;

            // Ok, now that we are done, we need to split apart any left over.
            if (processor.lastSemiQuote != (uint)query.Length)
            {
                // Example: "SELECT 1;SELECT 2" leaves lastSemiQuote at 9, so "SELECT 2" is
                // appended as the final statement.
                NSRange findRange = new NSRange(processor.lastSemiQuote, (uint)query.Length - processor.lastSemiQuote);
                string remainingQuery = query.Substring((int)findRange.Location, (int)findRange.Length);
                processor.queriesToExecute.Add(remainingQuery);
            }

            // If the last element is empty/whitespace and we have elements .. remove it
            string lastObject = processor.queriesToExecute.LastOrDefault();
            // A trailing entry that holds only whitespace, such as the "\n" after the last ';' in
            // "SELECT 1;\n", is removed; earlier entries are not checked.
            if (!string.IsNullOrEmpty(lastObject))
            {
                lastObject = lastObject.Trim();
                if (0 == lastObject.Length && 0 != processor.queriesToExecute.Count)
                    processor.queriesToExecute.RemoveAt(processor.queriesToExecute.Count - 1);
            }

            return processor.queriesToExecute;
        }
    }
}
