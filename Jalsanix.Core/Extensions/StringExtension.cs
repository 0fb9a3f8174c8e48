/*
 * Helpers that trim spaces and tabs from line ends, parse a currency string with its first
 * character dropped, capitalise a first letter, walk characters with their neighbours through a
 * callback that can stop early, replace a character range and count one character. Each method
 * stands alone and none calls another, so they can be changed independently.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;

namespace Jalsanix.Core.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Remove all whitespace from end of every line.
        /// </summary>
        /// <param name="srcString"></param>
        /// <returns></returns>
        public static string RemoveWhitespaceFromEndOfLines(this string srcString)
        {
            StringBuilder returnString = new StringBuilder(srcString);

            for (int charIndex = 0; returnString.Length != 0 && charIndex < returnString.Length; charIndex++)
            {
                // The next character defaults to NUL at the last index, so trailing whitespace at
                // the very end of the string is removed like whitespace before a line break.
                char nextCharacter = (char)0x0;
                if (charIndex < returnString.Length - 1)
                    nextCharacter = returnString[charIndex + 1];
                char currentCharacter = returnString[charIndex];

                if (' ' == currentCharacter || '\t' == currentCharacter)
                {
                    if (nextCharacter == (char)0x0 || '\r' == nextCharacter || '\n' == nextCharacter)
                    {
                        returnString.Remove(charIndex, 1);
                        // Stepping back lets the loop's increment land on the character before the
                        // removed one, whose new neighbour may now be a line break. For "a \t\n",
                        // the tab is removed and the index becomes 0, the loop moves to 1, the
                        // space now precedes '\n' and is removed, and the result is "a\n".
                        charIndex = Math.Max(charIndex - 2, -1);
                    }
                }
            }

            return returnString.ToString();
        }

        public static double AsDouble(this string price)
        {
            // The first character is dropped without being checked, and the rest is parsed with
            // invariant culture: "$1,234.50" becomes 1234.5. An empty string throws from Substring
            // before parsing.
            price = price.Substring(1);
            if (decimal.TryParse(price, NumberStyles.Currency, CultureInfo.InvariantCulture, out decimal amount))
                return (double) amount;
            throw new FormatException("Unable to parse value as currency: " + price);
        }

        public static string FirstLetterToUpperCaseOrConvertNullToEmptyString(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            // Only index 0 changes, using the current culture's uppercase rules, so "élan" becomes
            // "Élan" and the rest keeps its case.
            char[] characters = s.ToCharArray();
            characters[0] = char.ToUpper(characters[0]);
            return new string(characters);
        }

        /// <summary>
        /// The callback gets NUL as the previous character on the first call and as the next
        /// character on the last call. Setting stop to true ends the walk after that call.
        /// </summary>
        public delegate void EnumerateStringBlock(char previousCharacter, char currentCharacter, char nextCharacter, uint index, ref bool stop);

        public static void EnumerateCharactersWithBlock(this string inputString, EnumerateStringBlock enumerateStringBlock)
        {
            // No point going further ...
            if (inputString.Length == 0)
                return;

            int length = inputString.Length;
            char previousCharacter = (char)0x0;
            char nextCharacter = (char)0x0;
            bool stop = false;

            for (int charIndex = 0; charIndex < length; charIndex++)
            {
                // Special handling for end
                if (charIndex < length - 1)
                    nextCharacter = inputString[charIndex + 1];
                else
                    nextCharacter = (char)0x0;

                char currentCharacter = inputString[charIndex];
                enumerateStringBlock(previousCharacter, currentCharacter, nextCharacter, (uint)charIndex,
                    ref stop);

                // Should we stop?
                if (stop)
                    return;

                // Save for next
                previousCharacter = currentCharacter;
            }
        }

        /// <summary>
        /// Returns a new string in which a specified string length of characters starting at a specified location have been replaced with a different string.
        /// </summary>
        /// <param name="index">The zero-based starting position of a substring in this instance.</param>
        /// <param name="length">The number of characters in the substring.</param>
        /// <param name="replace">The string that replaces the substring.</param>
        /// <returns></returns>
        public static string StringByReplacingCharactersAtRange(this String str, int index, int length, string replace)
        {
            // Remove throws if index plus length runs past the end. For example, "abcdef" with
            // index 1, length 2 and "Z" gives "aZdef".
            StringBuilder instance = new StringBuilder(str);
            instance.Remove(index, length);
            instance.Insert(index, replace);
            return instance.ToString();
        }

        public static uint InstancesOfCharacter(this string inputString, char characterToCount)
        {
            uint count = 0;

            // Matching is exact char equality, so case differs: 'a' is not counted for 'A'. An
            // empty string gives 0.
            foreach (char character in inputString)
            {
                if (character == characterToCount)
                    count++;
            }

            return count;
        }
    }

}
