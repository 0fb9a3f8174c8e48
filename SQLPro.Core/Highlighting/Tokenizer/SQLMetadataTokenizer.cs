using System;
using Jalsanix.Core.MacOSCompatibility;
using SQLPro.Core.Highlighting.Tokenizer;
using Jalsanix.Core.Extensions;


namespace SQLPro.Core.Highlighting.Tokenizer
{
	public class SQLMetadataTokenizer : HSTokenizer
	{
		private string stringToParse;
		private SQLMetaDataTokenizerOptions tokenizerOptions;

		public SQLMetadataTokenizer(string stringToParse, SQLMetaDataTokenizerOptions tokenizerOptions)
		{
			this.stringToParse = stringToParse;
			this.tokenizerOptions = tokenizerOptions;
		}

		private bool IsHexCharacter(char characater)
		{
			if ('a' == characater || 'b' == characater || 'c' == characater || 'd' == characater || 'e' == characater ||
				 'f' == characater || 'A' == characater || 'B' == characater || 'C' == characater || 'D' == characater ||
				 'E' == characater || 'F' == characater)
			{
				return true;
			}
			return false;
		}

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

			SQLParserTokenizerToken currentStringType = new SQLParserTokenizerToken();
			currentStringType.Type = SQLParsingState.SQLParsingStateUnknown;
			currentStringType.Range = new NSRange(0, UInt32.MaxValue);
			int commentLevel = 0;

			var possiblyHex = false;
			uint consecutiveForwardSlash = 0;
			uint nextIndexWeCareAbout = 0;

			var finishedTokenBlock = new FinishedTokenBlock((token) =>
			 {
				 if (token.Range.Length == 0)
				 {
					 return;
				 }
				 bool stopEmnuration = false;
				 tokenEnumerationBlock(token, 0, ref stopEmnuration);

				 if (stopEmnuration)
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
					if (tokenizerOptions != null && tokenizerOptions.StopPreParserAtIndex == index)
					{
						stop = true;
						return;
					}

					// No need to do analysis on something we already know
					if (index < currentStringType.Range.Location || index < nextIndexWeCareAbout)
					{
						return;
					}

					switch (state)
					{
						case SQLParsingState.SQLParsingStateNumeric:
							{
								var numberWithSpaceSoFar = index - currentStringType.Range.Location;
								var shouldContinue = false;
								if (numberWithSpaceSoFar == 1 && 'x' == currentCharacter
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
									currentStringType.Range = new NSRange(currentStringType.Range.Location,
									index - currentStringType.Range.Location);

									finishedTokenBlock(currentStringType);
									state = StateFromCharacter(previousCharacter, currentCharacter, nextCharacter);
									if (SQLParsingState.SQLParsingStateMultlineComment == state)
									{
										commentLevel++;
										nextIndexWeCareAbout = index + 2;
									}
									currentStringType = new SQLParserTokenizerToken();
									currentStringType.Type = state;
									currentStringType.Range = new NSRange(index, UInt32.MaxValue);
								}
							}
							break;
						case SQLParsingState.SQLParsingStateVariable:
							var stateCondition =
							(Char.IsNumber(currentCharacter) || Char.IsLower(currentCharacter) || Char.IsUpper(currentCharacter)
							 || '_' == currentCharacter | '@' == currentCharacter);
							if (stateCondition == false)
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
									index - currentStringType.Range.Location);
								finishedTokenBlock(currentStringType);
								state = StateFromCharacter(previousCharacter, currentCharacter, nextCharacter);
								if (SQLParsingState.SQLParsingStateMultlineComment == state)
								{
									commentLevel++;
									nextIndexWeCareAbout = index + 2;
								}

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index, UInt32.MaxValue);
							}
							break;
						case SQLParsingState.SQLParsingStateUnknown:
							if ('\'' == currentCharacter)
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location);

								var newIndex = index;
								if (previousCharacter == 'N' || previousCharacter == 'n')
								{
									currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location - 1);
									newIndex--;
								}

								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateSingleQuoteString;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(newIndex, UInt32.MaxValue);
							}
							else if ('"' == currentCharacter)
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location);
								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateDoubleQuoteString;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index, UInt32.MaxValue);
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
									currentStringType.Range = new NSRange(currentStringType.Range.Location,
												 index - currentStringType.Range.Location);
									finishedTokenBlock(currentStringType);
									state = SQLParsingState.SQLParsingStateVariable;

									currentStringType = new SQLParserTokenizerToken();
									currentStringType.Type = state;
									currentStringType.Range = new NSRange(index, UInt32.MaxValue);
								}
							}
							else if (IsCurrentStateNumeric(previousCharacter, currentCharacter))
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location);

								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateNumeric;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index, UInt32.MaxValue);
								possiblyHex = false;
							}
							else if (currentCharacter == '/' && nextCharacter == '*')
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location);

								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateMultlineComment;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index, UInt32.MaxValue);
								commentLevel++;
								nextIndexWeCareAbout = index + 2;
							}
							else if (currentCharacter == '-' && nextCharacter == '-')
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location);

								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateSingleLineComment;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index, UInt32.MaxValue);
							}
							else if (currentCharacter == '#' && tokenizerOptions.HashMarksAreComments)
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location);

								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateSingleLineComment;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index, UInt32.MaxValue);
							}
							break;
						case SQLParsingState.SQLParsingStateDoubleQuoteString:
							if (currentCharacter == '"' && previousCharacter != '\\')
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location + 1);

								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateUnknown;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index + 1, UInt32.MaxValue);
							}
							break;
						case SQLParsingState.SQLParsingStateSingleQuoteString:
							if (currentCharacter == '\\')
							{
								consecutiveForwardSlash++;
							}
							if (currentCharacter == '\'' && consecutiveForwardSlash % 2 == 0)
							{
								currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location + 1);

								finishedTokenBlock(currentStringType);
								state = SQLParsingState.SQLParsingStateUnknown;

								currentStringType = new SQLParserTokenizerToken();
								currentStringType.Type = state;
								currentStringType.Range = new NSRange(index + 1, UInt32.MaxValue);
							}
							if (currentCharacter != '\\')
							{
								consecutiveForwardSlash = 0;
							}
							break;
						case SQLParsingState.SQLParsingStateSingleLineComment:
							{
								if (currentCharacter == '\n' || (currentCharacter == '\r') && nextCharacter != '\n')
								{
									currentStringType.Range = new NSRange(currentStringType.Range.Location,
												 index - currentStringType.Range.Location + 1);

									finishedTokenBlock(currentStringType);
									state = SQLParsingState.SQLParsingStateUnknown;

									currentStringType = new SQLParserTokenizerToken();
									currentStringType.Type = state;
									currentStringType.Range = new NSRange(index + 1, UInt32.MaxValue);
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
									currentStringType.Range = new NSRange(currentStringType.Range.Location,
											 index - currentStringType.Range.Location + 2);
									finishedTokenBlock(currentStringType);
									state = SQLParsingState.SQLParsingStateUnknown;

									currentStringType = new SQLParserTokenizerToken();
									currentStringType.Type = state;
									currentStringType.Range = new NSRange(index + 2, UInt32.MaxValue);
								}
							}
							break;
					}
				});

			if (tokenizerOptions.Cancelled)
			{
				return;
			}

			if (currentStringType != null)
			{
				if (-1 == (int)currentStringType.Range.Length)
				{
					currentStringType.Range = new NSRange(currentStringType.Range.Location,
							  (UInt32)stringToParse.Length - currentStringType.Range.Location);
					finishedTokenBlock(currentStringType);
				}
			}
		}

		private delegate void FinishedTokenBlock(SQLParserTokenizerToken token);
	}
}
