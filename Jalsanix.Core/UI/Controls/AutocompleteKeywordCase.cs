/*
 * Three keyword casing choices for autocomplete: leave alone, uppercase, lowercase.
 */
namespace Jalsanix.Core.UI.Controls
{
    public enum AutocompleteKeywordCase
    {
        AutocompleteKeywordCaseLeaveAlone,
        AutocompleteKeywordCaseUppercase,
        AutocompleteKeywordCaseLowercase
    }
}
