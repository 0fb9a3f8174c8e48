/*
 * Splits a SQL string into typed ranges for highlighting: quoted strings, comments, numbers,
 * optional @ variables, and unknown runs between them. EnumerateTokensWithBlock walks the
 * characters once with a state machine. Each state decides where its token ends, reports it
 * through a wrapper that drops empty ranges and turns a stop request into cancellation in the
 * options, then starts the next token. An open token carries UInt32.MaxValue as its length until
 * closed, and whatever is still open after the walk is closed at the end of the string. The
 * options also supply a stop index and flags for hash comments, nested block comments and @
 * variables.
 */
using System;
using Jalsanix.Core.MacOSCompatibility;
using SQLPro.Core.Highlighting.Tokenizer;
using Jalsanix.Core.Extensions;


namespace SQLPro.Core.Highlighting.Tokenizer
{
	public class SQLMetadataTokenizer : HSTokenizer
	{
		private string stringToParse;
		/// <summary>
		/// Read throughout the walk and also written: a stop request from the caller's block sets
		/// Cancelled here.
		/// </summary>
		private SQLMetaDataTokenizerOptions tokenizerOptions;

		public SQLMetadataTokenizer(string stringToParse, SQLMetaDataTokenizerOptions tokenizerOptions)
		{
			this.stringToParse = stringToParse;
			this.tokenizerOptions = tokenizerOptions;
		}

		/// <summary>
		/// Covers only the letters a–f and A–F; digits are tested separately with Char.IsNumber.
		/// </summary>
		private bool IsHexCharacter(char character)
		{
			if ('a' == character || 'b' == character || 'c' == character || 'd' == character || 'e' == character ||
				 'f' == character || 'A' == character || 'B' == character || 'C' == character || 'D' == character ||
				 'E' == character || 'F' == character)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A number starts only after whitespace, '\0' or one of the listed punctuation and
		/// operator characters, so the digit in "t1" stays in the unknown run. Because '.' is
		/// listed, "1.5" yields three tokens: "1", "." and "5".
		/// </summary>
		private bool IsCurrentStateNumeric(char previousCharacter, char currentCharacter)
		{
			if (
				 (Char.IsWhiteSpace(previousCharacter) || previousCharacter == '\0' || '(' == previousCharacter
					  || ',' == previousCharacter || '[' == previousCharacter || '.' == previousCharacter
					  || ':' == previousCharacter || '=' == previousCharacter || '\\' == previousCharacter
					  || '/' == previousCharacter
					  || '+' == previousCharacter || '-' == previousCharacter || '*' == previousCharacter)
				&& Char.IsNumber(currentCharacter))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Chooses the state for the character that ended a numeric or variable token, so that
		/// character can open a string, comment or number at once; '#' comments, @ variables and
		/// the N string prefix are not detected here.
		/// </summary>
		private SQLParsingState StateFromCharacter(char previousCharacter, char currentCharacter, char nextCharacter)
		{
			if ('"' == currentCharacter)
			{
				return SQLParsingState.SQLParsingStateDoubleQuoteString;
			}
			if ('\'' == currentCharacter)
			{
				return SQLParsingState.SQLParsingStateSingleQuoteString;
			}

			if ('/' == currentCharacter && '*' == nextCharacter)
			{
				return SQLParsingState.SQLParsingStateMultlineComment;
			}
			if ('-' == currentCharacter && '-' == nextCharacter)
			{
				return SQLParsingState.SQLParsingStateSingleLineComment;
			}
			if (IsCurrentStateNumeric(previousCharacter, currentCharacter))
			{
				return SQLParsingState.SQLParsingStateNumeric;
			}

			return SQLParsingState.SQLParsingStateUnknown;
		}

		public override sealed void EnumerateTokensWithBlock(
			 TokenEnumerationBlock tokenEnumerationBlock, NSRange range)
		{
			if (String.IsNullOrEmpty(stringToParse))
			{
				return;
			}

			if (tokenEnumerationBlock == null)
			{
				return;
			}

			var state = SQLParsingState.SQLParsingStateUnknown;

			SQLParserTokenizerToken currentToken = new SQLParserTokenizerToken();
			currentToken.Type = SQLParsingState.SQLParsingStateUnknown;
			// A length of UInt32.MaxValue marks the token as still open; the final step reads it
			// back as -1 when cast to int.
			currentToken.Range = new NSRange(0, UInt32.MaxValue);
			int commentLevel = 0;

			// Set by an 'x' as the second character of a number, so "0x1F" stays one numeric
			// token; letters a–f then continue the number.
			var possiblyHex = false;
			// Counts backslashes immediately before the current character inside a single-quoted
			// string, so a quote after an odd count does not close the string.
			uint consecutiveBackslashes = 0;
			uint nextIndexWeCareAbout = 0;

			var finishedTokenBlock = new FinishedTokenBlock((token) =>
			 {
				 if (token.Range.Length == 0)
				 {
					 return;
				 }
				 bool stopEnumeration = false;
				 // A true stopEnumeration is not acted on directly; it sets Cancelled, which the
				 // character callback checks at its next step.
				 tokenEnumerationBlock(token, 0, ref stopEnumeration);

				 if (stopEnumeration)
				 {
					 tokenizerOptions.Cancelled = true;
				 }
			 });

			stringToParse.EnumerateCharactersWithBlock((char previousCharacter, char currentCharacter, char nextCharacter, uint index, ref bool stop) =>
				{
					if (tokenizerOptions != null && tokenizerOptions.Cancelled)
					{
						stop = true;
						return;
					}
					// Stopping at the caller's index still lets the final step close the open
					// token at the end of the string, even though later characters were not
					// examined.
					if (tokenizerOptions != null && tokenizerOptions.StopPreParserAtIndex == index)
					{
						stop = true;
						return;
					}

					// No need to do analysis on something we already know
					if (index < currentToken.Range.Location || index < nextIndexWeCareAbout)
					{
						return;
					}

					// Indices before the current token's start occur after an N string prefix
					// moves the start back, and indices below nextIndexWeCareAbout are the second
					// character of a comment marker; both were returned above.
					switch (state)
					{
						case SQLParsingState.SQLParsingStateNumeric:
							{
								// Distance from the token's first digit, so 1 means the current
								// character is the second one.
								var numberLengthSoFar = index - currentToken.Range.Location;
								var shouldContinue = false;
								if (numberLengthSoFar == 1 && 'x' == currentCharacter
									&& (Char.IsNumber(nextCharacter) || IsHexCharacter(nextCharacter) || nextCharacter == '\0'))
								{
									possiblyHex = true;
									shouldContinue = true;
								}
								else if (Char.IsNumber(currentCharacter) || (possiblyHex && IsHexCharacter(currentCharacter)))
								{
									shouldContinue = true;
								}
								else
								{
									shouldContinue = false;
								}

								if (shouldContinue == false)
								{
									currentToken.Range = new NSRange(currentToken.Range.Location,
									index - currentToken.Range.Location);

									finishedTokenBlock(currentToken);
									// The character that ended the number is examined again, so in
									// "1--x" the dashes begin a single-line comment right after
									// "1".
									state = StateFromCharacter(previousCharacter, currentCharacter, nextCharacter);
									if (SQLParsingState.SQLParsingStateMultlineComment == state)
									{
										commentLevel++;
										nextIndexWeCareAbout = index + 2;
									}
									currentToken = new SQLParserTokenizerToken();
									currentToken.Type = state;
									currentToken.Range = new NSRange(index, UInt32.MaxValue);
								}
							}
							break;
						// Letters, digits, '_' and '@' continue a variable, so "@@ROWCOUNT" is one
						// token.
						case SQLParsingState.SQLParsingStateVariable:
							var isVariableCharacter =
							(Char.IsNumber(currentCharacter) || Char.IsLower(currentCharacter) || Char.IsUpper(currentCharacter)
							 || '_' == currentCharacter | '@' == currentCharacter);
							if (isVariableCharacter == false)
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
									index - currentToken.Range.Location);
								finishedTokenBlock(currentToken);
								state = StateFromCharacter(previousCharacter, currentCharacter, nextCharacter);
								if (SQLParsingState.SQLParsingStateMultlineComment == state)
								{
									commentLevel++;
									nextIndexWeCareAbout = index + 2;
								}

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index, UInt32.MaxValue);
							}
							break;
						case SQLParsingState.SQLParsingStateUnknown:
							if ('\'' == currentCharacter)
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location);

								var newIndex = index;
								// An N or n prefix belongs to the string token: in "x=N'a'" the
								// quote is at index 3, so the unknown run "x=" gets length 3 - 0 -
								// 1 = 2 and the string starts at index 2.
								if (previousCharacter == 'N' || previousCharacter == 'n')
								{
									currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location - 1);
									newIndex--;
								}

								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateSingleQuoteString;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(newIndex, UInt32.MaxValue);
							}
							else if ('"' == currentCharacter)
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location);
								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateDoubleQuoteString;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index, UInt32.MaxValue);
							}
							else if (tokenizerOptions.IncludeMSSQLVariables && currentCharacter == '@')
							{
								// Start of a SQL Server variable. 
								// See if the previousCharacter is a whitespace, or something else.
								if (Char.IsWhiteSpace(previousCharacter) || '+' == previousCharacter
									  || '-' == previousCharacter || '=' == previousCharacter
									  || '(' == previousCharacter || ',' == previousCharacter
									  || index == 0)
								{
									currentToken.Range = new NSRange(currentToken.Range.Location,
												 index - currentToken.Range.Location);
									finishedTokenBlock(currentToken);
									state = SQLParsingState.SQLParsingStateVariable;

									currentToken = new SQLParserTokenizerToken();
									currentToken.Type = state;
									currentToken.Range = new NSRange(index, UInt32.MaxValue);
								}
							}
							else if (IsCurrentStateNumeric(previousCharacter, currentCharacter))
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location);

								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateNumeric;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index, UInt32.MaxValue);
								// Cleared so a previous hex number cannot let letters continue
								// this one.
								possiblyHex = false;
							}
							else if (currentCharacter == '/' && nextCharacter == '*')
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location);

								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateMultlineComment;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index, UInt32.MaxValue);
								commentLevel++;
								// Counts this opening so nested comments can be matched when that
								// option is on.
								nextIndexWeCareAbout = index + 2;
							}
							else if (currentCharacter == '-' && nextCharacter == '-')
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location);

								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateSingleLineComment;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index, UInt32.MaxValue);
							}
							else if (currentCharacter == '#' && tokenizerOptions.HashMarksAreComments)
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location);

								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateSingleLineComment;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index, UInt32.MaxValue);
							}
							break;
						case SQLParsingState.SQLParsingStateDoubleQuoteString:
							// Ends at the first double quote not directly after a backslash; the
							// extra 1 keeps the closing quote in the token, and the next token
							// starts after it.
							if (currentCharacter == '"' && previousCharacter != '\\')
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location + 1);

								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateUnknown;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index + 1, UInt32.MaxValue);
							}
							break;
						case SQLParsingState.SQLParsingStateSingleQuoteString:
							if (currentCharacter == '\\')
							{
								consecutiveBackslashes++;
							}
							// An even count means the quote is not escaped: in 'a\\' the two
							// backslashes cancel out and the quote closes the string.
							if (currentCharacter == '\'' && consecutiveBackslashes % 2 == 0)
							{
								currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location + 1);

								finishedTokenBlock(currentToken);
								state = SQLParsingState.SQLParsingStateUnknown;

								currentToken = new SQLParserTokenizerToken();
								currentToken.Type = state;
								currentToken.Range = new NSRange(index + 1, UInt32.MaxValue);
							}
							if (currentCharacter != '\\')
							{
								consecutiveBackslashes = 0;
							}
							break;
						case SQLParsingState.SQLParsingStateSingleLineComment:
							{
								// Ends at '\n' or at a '\r' not followed by '\n', so for "\r\n"
								// the comment ends at the '\n'; the line break is included in the
								// token.
								if (currentCharacter == '\n' || (currentCharacter == '\r') && nextCharacter != '\n')
								{
									currentToken.Range = new NSRange(currentToken.Range.Location,
												 index - currentToken.Range.Location + 1);

									finishedTokenBlock(currentToken);
									state = SQLParsingState.SQLParsingStateUnknown;

									currentToken = new SQLParserTokenizerToken();
									currentToken.Type = state;
									currentToken.Range = new NSRange(index + 1, UInt32.MaxValue);
								}
							}
							break;
						case SQLParsingState.SQLParsingStateMultlineComment:
							if (tokenizerOptions.AllowNestedMultilineComments && currentCharacter == '/' && nextCharacter == '*')
							{
								commentLevel++;
								nextIndexWeCareAbout = index + 2;
							}
							else if (currentCharacter == '*' && nextCharacter == '/')
							{
								commentLevel--;
								nextIndexWeCareAbout = index + 2;
								if (!tokenizerOptions.AllowNestedMultilineComments || commentLevel == 0)
								{
									currentToken.Range = new NSRange(currentToken.Range.Location,
											 index - currentToken.Range.Location + 2);
									finishedTokenBlock(currentToken);
									state = SQLParsingState.SQLParsingStateUnknown;

									currentToken = new SQLParserTokenizerToken();
									currentToken.Type = state;
									currentToken.Range = new NSRange(index + 2, UInt32.MaxValue);
								}
							}
							break;
					}
				});

			// After cancellation the open token is not reported.
			if (tokenizerOptions.Cancelled)
			{
				return;
			}

			if (currentToken != null)
			{
				// A token still open at the end is reported up to the string's length, so an
				// unterminated string or comment runs to the end; a zero-length remainder is
				// dropped by the wrapper.
				if (-1 == (int)currentToken.Range.Length)
				{
					currentToken.Range = new NSRange(currentToken.Range.Location,
							  (UInt32)stringToParse.Length - currentToken.Range.Location);
					finishedTokenBlock(currentToken);
				}
			}
		}

		private delegate void FinishedTokenBlock(SQLParserTokenizerToken token);
	}
}
