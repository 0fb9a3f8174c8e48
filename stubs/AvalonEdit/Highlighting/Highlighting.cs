// Stand-in for AvalonEdit's highlighting model (ICSharpCode.AvalonEdit.Highlighting): definitions
// registered by name, their rule sets (rules, spans) and named colours.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
	public sealed class HighlightingManager
	{
		private readonly Dictionary<string, IHighlightingDefinition> definitions = new Dictionary<string, IHighlightingDefinition>();

		public static HighlightingManager Instance { get; } = new HighlightingManager();

		/// <summary>The definition registered under the name, or null.</summary>
		public IHighlightingDefinition GetDefinition(string name)
		{
			lock (definitions)
			{
				definitions.TryGetValue(name, out IHighlightingDefinition definition);
				return definition;
			}
		}

		/// <summary>Registers (or replaces) a definition under a name. Nothing here looks definitions up by file extension.</summary>
		public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
		{
			lock (definitions)
			{
				definitions[name] = highlighting;
			}
		}
	}

	public interface IHighlightingDefinition
	{
		HighlightingRuleSet MainRuleSet { get; }

		IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
	}

	public sealed class HighlightingRuleSet
	{
		public IList<HighlightingRule> Rules { get; } = new List<HighlightingRule>();

		public IList<HighlightingSpan> Spans { get; } = new List<HighlightingSpan>();
	}

	/// <summary>Colours each match of its expression.</summary>
	public class HighlightingRule
	{
		public Regex Regex { get; set; }

		public HighlightingColor Color { get; set; }
	}

	/// <summary>Colours text from a match of its start expression to a match of its end expression (or the line's end).</summary>
	public sealed class HighlightingSpan
	{
		public Regex StartExpression { get; set; }

		public Regex EndExpression { get; set; }

		public HighlightingColor SpanColor { get; set; }

		/// <summary>The rules that apply inside the span; null for none.</summary>
		public HighlightingRuleSet RuleSet { get; set; }
	}

	public class HighlightingColor
	{
		public string Name { get; set; }

		public HighlightingBrush Foreground { get; set; }
	}

	public abstract class HighlightingBrush
	{
		public abstract Brush GetBrush();
	}

	/// <summary>A brush of one colour, given as a WPF colour string ("#RRGGBB", "#AARRGGBB" or a colour name).</summary>
	internal sealed class SimpleHighlightingBrush : HighlightingBrush
	{
		private readonly string color;

		internal SimpleHighlightingBrush(string color)
		{
			this.color = color;
		}

		public override Brush GetBrush()
		{
			SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
			brush.Freeze();
			return brush;
		}
	}
}
