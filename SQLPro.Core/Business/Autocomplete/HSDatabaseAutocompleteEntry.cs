/*
 * Declares a public class with no members, so it holds no data or behavior.
 */
namespace SQLPro.Core.Business.Autocomplete {
    using Newtonsoft.Json;

    public class HSDatabaseAutocompleteEntry
    {
    }
}
