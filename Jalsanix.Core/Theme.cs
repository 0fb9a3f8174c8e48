/*
 * Loads the query editor's color themes from JSON resources embedded in this assembly, keys them
 * by display name, and picks the theme in use from the application preferences. The static
 * constructor runs the load before any member is used. ThemeFromJSONString turns one JSON document
 * into colors and a font, with fallbacks for a missing schema color and a font that is not
 * installed. The CurrentTheme getter first looks up the preferred name, or "Default", among the
 * loaded themes, and otherwise returns a stored theme, building a hard-coded one the first time it
 * is needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalsanix.Core 
{
	public class Theme
	{
		/// <summary>
		/// Returns the dictionary that ReloadAllThemes built, not a copy, so callers share the same
		/// instance.
		/// </summary>
		public static IDictionary<string, Theme> AllThemes
		{
			get { return _allThemes; }
		}

		[ExcludeFromCodeCoverage]
		static Theme()
		{
			ReloadAllThemes();

			if (!string.IsNullOrEmpty(ApplicationPrefereces.Instance.QueryEditorThemeName)
				&& _allThemes.ContainsKey(ApplicationPrefereces.Instance.QueryEditorThemeName))
			{
				CurrentTheme = _allThemes[ApplicationPrefereces.Instance.QueryEditorThemeName];
			}
		}

		private static void ReloadAllThemes()
		{
			// Themes are collected in a local dictionary and assigned to _allThemes only after
			// every matching resource has been parsed.
			IDictionary<string, Theme> themes = new Dictionary<string, Theme>();
			var assembly = Assembly.GetExecutingAssembly();

			foreach (string resourceName in assembly.GetManifestResourceNames())
			{
				// Only resources whose names begin with the assembly name plus ".Themes" are read;
				// for an assembly named "Jalsanix.Core", "Jalsanix.Core.Themes.Dark.json" would
				// match.
				if (resourceName.StartsWith(assembly.GetName().Name+".Themes"))
				{
					using (Stream stream = assembly.GetManifestResourceStream(resourceName))
					using (StreamReader reader = new StreamReader(stream))
					{
						Theme theme = ThemeFromJSONString(reader.ReadToEnd());
						// The indexer overwrites on a duplicate display name, so the resource
						// enumerated last wins.
						themes[theme.DisplayName] = theme;
					}
				}
			}

			HSLogHelper.LogInfo(string.Format("Loaded {0} themes.", themes.Count));
			_allThemes = themes;
		}

		public static Theme ThemeFromJSONString(string themeString)
		{
			var theme = new Theme();
			// Every key except schemaColor is read without a presence check.
			dynamic themeJson = JsonConvert.DeserializeObject(themeString);
			theme.DisplayName = themeJson["displayName"].Value;
			theme.Version = (ulong)themeJson["version"].Value;

			var converter = new System.Drawing.ColorConverter();
			theme.CommentColor = ProcessColorString(themeJson["commentColor"].Value);
			theme.FunctionColor = ProcessColorString(themeJson["functionColor"].Value);
			// schemaColor is optional and defaults to #f8f8f8 when the key is absent.
			theme.SchemaNameColor = ProcessColorString(themeJson, "schemaColor", (Color)converter.ConvertFromString("#f8f8f8"));
			theme.TableNameColor = ProcessColorString(themeJson["tableColor"].Value);
			theme.ColumnNameColor = ProcessColorString(themeJson["columnColor"].Value);
			theme.KeywordColor = ProcessColorString(themeJson["keywordColor"].Value);
			theme.NumberColor = ProcessColorString(themeJson["numberColor"].Value);
			theme.StringColor = ProcessColorString(themeJson["stringColor"].Value);
			theme.VariableColor = ProcessColorString(themeJson["variableColor"].Value);
			theme.PlainTextColor = ProcessColorString(themeJson["plainTextColor"].Value);
			theme.BackgroundColor = ProcessColorString(themeJson["backgroundColor"].Value);
			theme.SelectionColor = ProcessColorString(themeJson["selectionColor"].Value);
			string fontName = themeJson["fontName"].Value;
			float fontSize = (float)themeJson["fontSize"].Value;
			Font font = null;

			// When the named family is not installed, GDI+ substitutes another family, so
			// comparing names case-insensitively detects substitution; a mismatch disposes the
			// font and falls back to the generic monospace family at the same size.
			System.Drawing.Font requestedFont = new Font(fontName, fontSize);
			if (String.Compare(fontName, requestedFont.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				font = requestedFont;
			}
			else
			{
				requestedFont.Dispose();
			}
			if (font == null)
			{
				font = new Font(System.Drawing.FontFamily.GenericMonospace, fontSize);
			}
			theme.Font = font;
			return theme;
		}

		private static Color ProcessColorString(JObject jObject, string key, Color defaultColor)
		{
			// An absent key yields the caller's default; a present value is parsed by the string
			// overload.
			if (!jObject.ContainsKey(key))
				return defaultColor;
			return ProcessColorString(jObject.Value<string>(key));
		}

		/// <summary>
		/// Handle input such as "#ff0000", "ff0000"
		/// </summary>
		private static Color ProcessColorString(string colorString)
		{
			var converter = new System.Drawing.ColorConverter();
			// A leading "#" is added when missing, so "ff0000" and "#ff0000" produce the same
			// color.
			if (!colorString.StartsWith("#"))
				colorString = "#" + colorString;
			return (Color)converter.ConvertFromString(colorString);
		}

		public string File { get; set; }
		public string DisplayName { get; set; }
		public ulong Version { get; set; }
		public Color PlainTextColor { get; set; }
		public Color FunctionColor { get; set; }
		public Color CommentColor { get; set; }
		
		public Color StringColor { get; set; }
		public Color NumberColor { get; set; }
		public Color VariableColor { get; set; }
		public Color KeywordColor { get; set; }
		
		public Color TableNameColor { get; set; }
		public Color SchemaNameColor { get; set; }
		public Color ColumnNameColor { get; set; }
		

		public Color BackgroundColor { get; set; }
		public Color SelectionColor { get; set; }

		public Font Font { get; set; }

		private static IDictionary<string, Theme> _allThemes;

		/// <summary>
		/// Read only when the preferred name is not a loaded theme; it holds either the last value
		/// set or the hard-coded fallback.
		/// </summary>
		private static Theme _currentTheme;
		public static Theme CurrentTheme
		{
			get
			{
				// The preference is read again on every access, so changing it switches themes
				// without calling the setter.
				string themeName = ApplicationPrefereces.Instance.QueryEditorThemeName;
				if (string.IsNullOrEmpty(themeName))
				{
					themeName = "Default";
				}

				if (Theme.AllThemes.ContainsKey(themeName))
				{
					return Theme.AllThemes[themeName];
				}

				// The fallback is built only while nothing is stored, so the warning is logged
				// once and later calls return the same object.
				if (_currentTheme == null)
				{
					HSLogHelper.LogWarningFormat("Unable to set theme ({0}). Using default hard-coded.", ApplicationPrefereces.Instance.QueryEditorThemeName);
					var converter = new System.Drawing.ColorConverter();
					var theme = new Theme
					{
						SchemaNameColor = (Color)converter.ConvertFromString("#f8f8f8"),
						TableNameColor = (Color)converter.ConvertFromString("#836C28"),
						ColumnNameColor = (Color)converter.ConvertFromString("#286C83"),
						PlainTextColor = (Color)converter.ConvertFromString("#000000"),
						FunctionColor = (Color)converter.ConvertFromString("#2E0D6E"),
						CommentColor = (Color)converter.ConvertFromString("#007400"),
						KeywordColor = (Color)converter.ConvertFromString("#1C00CF"),
						StringColor = (Color)converter.ConvertFromString("#C41A16"),
						NumberColor = (Color)converter.ConvertFromString("#AA0D91"),
						VariableColor = (Color)converter.ConvertFromString("#3F6E74"),
						BackgroundColor = (Color)converter.ConvertFromString("#ffffff"),
						SelectionColor = (Color)converter.ConvertFromString("#A7CAFF")
					};
					CurrentTheme = theme;
					_currentTheme = theme;
					// The fallback sets no DisplayName or Version, which stay null and 0; its font
					// is 11-point generic monospace.
					_currentTheme.Font = new Font(FontFamily.GenericMonospace, 11f);
				}
				return _currentTheme;
			}
			set
			{
				_currentTheme = value;
			}
		}
	}
}
