// Stand-in for the AvalonEdit text editor (ICSharpCode.AvalonEdit): maps its XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
