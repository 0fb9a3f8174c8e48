// Stand-in for AvalonEdit's XSHD loader (ICSharpCode.AvalonEdit.Highlighting.Xshd): reads a syntax
// definition in the XSHD 2008 format (xmlns http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008)
// into named colours (<Color>), the main and named rule sets (<RuleSet>), keyword lists
// (<Keywords><Word>), rules (<Rule>) and spans (<Span>).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
	public static class HighlightingLoader
	{
		private static readonly XNamespace Xshd = "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008";

		/// <summary>
		/// Reads a definition. Colours and rule sets are referred to by name within the file, so
		/// nothing is looked up through the resolver.
		/// </summary>
		public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
		{
			XElement root = XDocument.Load(reader).Root;
			if (root.Name != Xshd + "SyntaxDefinition")
			{
				throw new FormatException("Not an XSHD syntax definition: " + root.Name);
			}

			XshdDefinition definition = new XshdDefinition();
			foreach (XElement color in root.Elements(Xshd + "Color"))
			{
				HighlightingColor named = ColorOf(color, definition) ?? new HighlightingColor();
				named.Name = (string)color.Attribute("name");
				definition.Colors.Add(named);
			}

			// Named rule sets exist before any span refers to them.
			foreach (XElement ruleSet in root.Elements(Xshd + "RuleSet").Where(r => r.Attribute("name") != null))
			{
				definition.RuleSets.Add((string)ruleSet.Attribute("name"), new HighlightingRuleSet());
			}
			if (root.Elements(Xshd + "RuleSet").All(r => r.Attribute("name") != null))
			{
				throw new FormatException("The syntax definition has no main rule set.");
			}

			RegexOptions options = RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture;
			foreach (XElement ruleSet in root.Elements(Xshd + "RuleSet"))
			{
				string name = (string)ruleSet.Attribute("name");
				ReadRuleSet(ruleSet, name == null ? definition.MainRuleSet : definition.RuleSets[name], options, definition);
			}
			return definition;
		}

		private static void ReadRuleSet(XElement element, HighlightingRuleSet ruleSet, RegexOptions options, XshdDefinition definition)
		{
			bool? ignoreCase = (bool?)element.Attribute("ignoreCase");
			if (ignoreCase != null)
			{
				options = ignoreCase.Value ? options | RegexOptions.IgnoreCase : options & ~RegexOptions.IgnoreCase;
			}

			foreach (XElement child in element.Elements())
			{
				if (child.Name == Xshd + "Keywords")
				{
					ruleSet.Rules.Add(new HighlightingRule
					{
						Regex = KeywordsRegex(child.Elements(Xshd + "Word").Select(w => w.Value.Trim()), options),
						Color = ColorOf(child, definition)
					});
				}
				else if (child.Name == Xshd + "Rule")
				{
					// A rule's expression is element text, written across lines with #-comments.
					ruleSet.Rules.Add(new HighlightingRule
					{
						Regex = new Regex(child.Value, options | RegexOptions.IgnorePatternWhitespace),
						Color = ColorOf(child, definition)
					});
				}
				else if (child.Name == Xshd + "Span")
				{
					ruleSet.Spans.Add(ReadSpan(child, options, definition));
				}
			}
		}

		private static HighlightingSpan ReadSpan(XElement element, RegexOptions options, XshdDefinition definition)
		{
			HighlightingSpan span = new HighlightingSpan
			{
				StartExpression = SpanRegex(element, "begin", "Begin", options) ?? throw new FormatException("A span has no begin."),
				EndExpression = SpanRegex(element, "end", "End", options),
				SpanColor = ColorOf(element, definition)
			};

			XElement nested = element.Element(Xshd + "RuleSet");
			string ruleSetName = (string)element.Attribute("ruleSet");
			if (nested != null)
			{
				span.RuleSet = new HighlightingRuleSet();
				ReadRuleSet(nested, span.RuleSet, options, definition);
			}
			else if (ruleSetName != null)
			{
				if (!definition.RuleSets.TryGetValue(ruleSetName, out HighlightingRuleSet named))
				{
					throw new FormatException("Could not find rule set named '" + ruleSetName + "'.");
				}
				span.RuleSet = named;
			}
			return span;
		}

		/// <summary>The expression given as an attribute, or as element text (written like a rule's).</summary>
		private static Regex SpanRegex(XElement span, string attributeName, string elementName, RegexOptions options)
		{
			string attribute = (string)span.Attribute(attributeName);
			if (attribute != null)
			{
				return new Regex(attribute, options);
			}
			XElement element = span.Element(Xshd + elementName);
			return element == null ? null : new Regex(element.Value, options | RegexOptions.IgnorePatternWhitespace);
		}

		/// <summary>Matches any of the words as a whole word; longer words are tried first.</summary>
		private static Regex KeywordsRegex(IEnumerable<string> words, RegexOptions options)
		{
			IEnumerable<string> alternatives = words
				.Where(w => w.Length > 0)
				.OrderByDescending(w => w.Length)
				.Select(w => (IsWordChar(w[0]) ? @"\b" : "") + Regex.Escape(w) + (IsWordChar(w[w.Length - 1]) ? @"\b" : ""));
			return new Regex("(?>" + string.Join("|", alternatives) + ")", options);
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>The named colour the element refers to (color="Name"), or its own foreground, or null.</summary>
		private static HighlightingColor ColorOf(XElement element, XshdDefinition definition)
		{
			string name = (string)element.Attribute("color");
			if (name != null)
			{
				return definition.Colors.FirstOrDefault(c => c.Name == name)
					?? throw new FormatException("Could not find color named '" + name + "'.");
			}

			string foreground = (string)element.Attribute("foreground");
			return foreground == null ? null : new HighlightingColor { Foreground = new SimpleHighlightingBrush(foreground) };
		}

		private sealed class XshdDefinition : IHighlightingDefinition
		{
			internal readonly List<HighlightingColor> Colors = new List<HighlightingColor>();

			internal readonly Dictionary<string, HighlightingRuleSet> RuleSets = new Dictionary<string, HighlightingRuleSet>();

			public HighlightingRuleSet MainRuleSet { get; } = new HighlightingRuleSet();

			public IEnumerable<HighlightingColor> NamedHighlightingColors
			{
				get { return Colors; }
			}
		}
	}
}
