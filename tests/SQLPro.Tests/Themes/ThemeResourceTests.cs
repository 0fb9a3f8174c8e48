/*
 * Checks that resources the WPF code reaches by name or by pack path exist and are well formed.
 * OpenResourceNamed finds a file through ResourceHelper.FindResourceNamed and reads it from the
 * owning assembly's ".g" resource set. This lets the light and dark dictionaries be parsed as XAML
 * and searched for the keys, template part names and caption menu headers the window code needs.
 * Editor themes are read from manifest resources in the same dynamic way Theme reads them, and
 * each colour is parsed with ColorConverter. The last two theories check fixed pack paths with
 * ResourceExists and that name lookups land on the exact file in the expected assembly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Jalsanix.Core.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace SQLPro.Tests.Themes
{
    public class ThemeResourceTests
    {
        /// <summary>
        /// The XAML language namespace, which carries the x:Key and x:Name attributes searched
        /// below.
        /// </summary>
        static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// The assembly that defines ResourceHelper; its manifest resources are the ones scanned
        /// for editor themes.
        /// </summary>
        static readonly Assembly Core = typeof(ResourceHelper).Assembly;

        /// <summary>
        /// Opens a resource of an assembly's WPF resource set, found by name the way
        /// ApplicationPrefereces.UpdateApplicationThemeDisplay finds the theme dictionaries.
        /// </summary>
        static Stream OpenResourceNamed(string name)
        {
            // The out parameter gives the simple name of the assembly where the match was found; a
            // null path means no resource matched.
            string path = ResourceHelper.FindResourceNamed(name, out string assemblyName);
            Assert.NotNull(path);
            // The owning assembly must already be loaded in the AppDomain, or First throws.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            // WPF compiles resources into "<assembly>.g.resources", which ResourceManager reaches
            // by the base name "<assembly>.g".
            return new ResourceManager(assemblyName + ".g", assembly).GetStream(path);
        }

        [Theory]
        [InlineData("HSWPFThemeLight.xaml")]
        [InlineData("HSWPFThemeDark.xaml")]
        public void ThemeDictionaryDefinesEveryKeyAndWindowPart(string file)
        {
            XDocument dictionary;
            using (var stream = OpenResourceNamed(file))
                dictionary = XDocument.Load(stream);

            // Only direct children of the root are read; elements without x:Key add null entries,
            // which do not affect the Contains checks.
            var keys = dictionary.Root.Elements().Select(e => (string)e.Attribute(Xaml + "Key")).ToList();
            foreach (var key in new[] { "HSWindowStyle", "TextboxForegroundBrush", "PrimaryTextBrush", "DataGridTextEditorStyle",
                "DataGrid.Static.Background", "DataGrid.Static.AlternateBackground", "AppIcon512x512" })
                Assert.Contains(key, keys);

            // Single throws if HSWindowStyle is missing or defined more than once, so a duplicated
            // key also fails the test.
            var style = dictionary.Root.Elements().Single(e => (string)e.Attribute(Xaml + "Key") == "HSWindowStyle");
            // Descendants walks the whole template, so a named part counts at any nesting depth.
            var names = style.Descendants().Select(e => (string)e.Attribute(Xaml + "Name")).Where(n => n != null).ToList();
            foreach (var part in new[] { "WindowShadowGrid", "PART_WindowFrame", "PART_WindowCaption", "PART_WindowCaptionText",
                "PART_WindowCaptionIcon", "PART_PanelCaptionButton", "PART_WindowCaptionMinimizeButton", "PART_WindowCaptionMaximizeButton",
                "PART_WindowCaptionRestoreButton", "PART_WindowCaptionCloseButton", "PART_CaptionContextMenu", "PART_Restore_Menu",
                "PART_Minimize_Menu", "PART_Maximize_Menu", "PART_Close_Menu", "PART_WindowBorderLeft", "PART_WindowBorderTopLeft",
                "PART_WindowBorderTop", "PART_WindowBorderTopRight", "PART_WindowBorderRight", "PART_WindowBorderBottomRight",
                "PART_WindowBorderBottom", "PART_WindowBorderBottomLeft" })
                Assert.Contains(part, names);

            // HSCustomWindow enables the caption menu items by these headers.
            var headers = style.Descendants().Select(e => (string)e.Attribute("Header")).ToList();
            // Header values are compared exactly, including case.
            Assert.Contains("Maximize", headers);
            Assert.Contains("Minimize", headers);
        }

        [Fact]
        public void EditorThemesParseAsThemeReadsThem()
        {
            // Theme.ReloadAllThemes: every manifest resource under "<assembly>.Themes".
            var prefix = Core.GetName().Name + ".Themes";
            var names = new List<string>();
            var converter = new ColorConverter();
            foreach (var resource in Core.GetManifestResourceNames().Where(r => r.StartsWith(prefix)))
            {
                string json;
                using (var reader = new StreamReader(Core.GetManifestResourceStream(resource)))
                    json = reader.ReadToEnd();

                // Read as Theme.ThemeFromJSONString reads it.
                dynamic o = JsonConvert.DeserializeObject(json);
                names.Add((string)o["displayName"].Value);
                // Cast through dynamic, so the version must be a positive integer; zero fails.
                Assert.True((ulong)o["version"].Value > 0);
                foreach (var key in new[] { "commentColor", "functionColor", "schemaColor", "tableColor", "columnColor", "keywordColor",
                    "numberColor", "stringColor", "variableColor", "plainTextColor", "backgroundColor", "selectionColor" })
                {
                    string colour = o[key].Value;
                    // A colour stored without '#' gets one prepended, so "1E1E1E" is parsed as
                    // "#1E1E1E"; each must convert to a Color.
                    Assert.IsType<Color>(converter.ConvertFromString(colour.StartsWith("#") ? colour : "#" + colour));
                }
                Assert.False(string.IsNullOrEmpty((string)o["fontName"].Value));
                // Font size is read as a float and must be above zero.
                Assert.True((float)o["fontSize"].Value > 0);
            }

            // ApplicationPrefereces.QueryEditorThemeName names these two.
            Assert.Equal(new[] { "Dark", "Default" }, names.OrderBy(n => n));
        }

        /// <summary>
        /// Paths the code loads through fixed pack URIs (the spinner's LoadComponent,
        /// SQLProDatabaseTreeBaseEntry.PathForImageName, SQLProErrorTreeEntry, the theme's AppIcon512x512).
        /// </summary>
        [Theory]
        [InlineData("Jalsanix.Core", "ui/progressspinners/ucspinnerapple.baml")]
        [InlineData("Jalsanix.Core", "assets/images/databasetree-table.png")]
        [InlineData("Jalsanix.Core", "assets/images/databasetree-column.png")]
        [InlineData("Jalsanix.Core", "assets/images/databasetree-pk.png")]
        [InlineData("Jalsanix.Core", "assets/images/appicon512x512.png")]
        [InlineData("SQLPro.Core", "assets/images/databasetreeerror-32.png")]
        public void ResourceReachedByPackPathExists(string assemblyName, string path)
        {
            // Paths are given in lower case, matching how WPF stores keys in its .g resource set.
            Assert.True(ResourceHelper.ResourceExists(Assembly.Load(assemblyName), path));
        }

        /// <summary>
        /// Images the code finds by name through ResourceHelper; the suffix search must hit the
        /// named file and not a longer name ending the same way.
        /// </summary>
        [Theory]
        [InlineData("Checkmark.png", "Jalsanix.Core")]
        [InlineData("CheckmarkDark.png", "Jalsanix.Core")]
        [InlineData("Refresh.png", "Jalsanix.Core")]
        [InlineData("RefreshDark.png", "Jalsanix.Core")]
        [InlineData("CloseTabLight-32.png", "SQLPro.Core")]
        [InlineData("CloseTabDark-32.png", "SQLPro.Core")]
        [InlineData("ConnectionWindowEditLight-32.png", "SQLPro.Core")]
        [InlineData("ConnectionWindowEditDark-32.png", "SQLPro.Core")]
        [InlineData("ConnectionWindowListListLight.png", "SQLPro.Core")]
        [InlineData("ConnectionWindowListListDark.png", "SQLPro.Core")]
        [InlineData("ConnectionWindowListGridLight.png", "SQLPro.Core")]
        [InlineData("ConnectionWindowListGridDark.png", "SQLPro.Core")]
        public void ImageFoundByName(string name, string expectedAssembly)
        {
            // Loads the assembly so it is present in the AppDomain before the lookup; the returned
            // value is not needed.
            Assembly.Load(expectedAssembly);

            string path = ResourceHelper.FindResourceNamed(name, out string assemblyName);

            Assert.Equal(expectedAssembly, assemblyName);
            // The expected path is the lowercased name under assets/images, so "Checkmark.png"
            // must give exactly "assets/images/checkmark.png" and no other resource ending the
            // same way.
            Assert.Equal("assets/images/" + name.ToLowerInvariant(), path);
        }
    }
}
