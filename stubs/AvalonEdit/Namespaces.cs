// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): namespaces that the program imports but calls
// nothing in. Each holds only an internal marker, so that the imports resolve.
namespace ICSharpCode.AvalonEdit.Search
{
	internal static class NamespaceMarker
	{
	}
}

namespace ICSharpCode.AvalonEdit.Snippets
{
	internal static class NamespaceMarker
	{
	}
}
