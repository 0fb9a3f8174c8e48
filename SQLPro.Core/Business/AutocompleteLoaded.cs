/*
 * A callback type whose only argument is the SQLProAutocompleteHelper that raises it.
 */
namespace SQLPro.Core.Business
{
    public delegate void AutocompleteLoaded(SQLProAutocompleteHelper sender);
}
