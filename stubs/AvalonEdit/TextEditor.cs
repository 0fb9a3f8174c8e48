// Stand-in for AvalonEdit's TextEditor control (ICSharpCode.AvalonEdit): a control that holds a
// text area (typing, selection, caret, undo, scrolling), the background layer behind its text and
// a line-number margin. It keeps the highlighting definition it is given; it draws the text in
// the text area's one foreground colour.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
	public class TextEditor : Control
	{
		private static readonly ControlTemplate EditorTemplate = CreateTemplate();

		private readonly Grid root = new Grid();
		private readonly LineNumberMargin lineNumberMargin;

		public TextEditor()
		{
			Document = new TextDocument();
			TextArea = new TextArea(Document);
			Options = new TextEditorOptions();
			lineNumberMargin = new LineNumberMargin(TextArea) { Visibility = Visibility.Collapsed };

			// The text box's own style sets its colours and context menu: the editor's win.
			TextArea.SetBinding(ForegroundProperty, new Binding(nameof(Foreground)) { Source = this });
			TextArea.SetBinding(TextBoxBase.CaretBrushProperty, new Binding(nameof(Foreground)) { Source = this });
			TextArea.SetBinding(ContextMenuProperty, new Binding(nameof(ContextMenu)) { Source = this });
			TextArea.TextChanged += delegate { TextChanged?.Invoke(this, EventArgs.Empty); };

			root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			root.ColumnDefinitions.Add(new ColumnDefinition());
			Grid.SetColumn(TextArea.TextView, 1);
			Grid.SetColumn(TextArea, 1);
			root.Children.Add(lineNumberMargin);
			root.Children.Add(TextArea.TextView);
			root.Children.Add(TextArea);

			Template = EditorTemplate;
		}

		private static ControlTemplate CreateTemplate()
		{
			FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border), "PART_Border");
			border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
			border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
			border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
			return new ControlTemplate(typeof(TextEditor)) { VisualTree = border };
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (GetTemplateChild("PART_Border") is Border border)
			{
				border.Child = root;
			}
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			if (e.NewFocus == this)
			{
				// Typing goes to the text area.
				TextArea.Focus();
				e.Handled = true;
			}
		}

		public TextDocument Document { get; }

		public TextArea TextArea { get; }

		public TextEditorOptions Options { get; }

		public IHighlightingDefinition SyntaxHighlighting { get; set; }

		public event EventHandler TextChanged;

		public string Text
		{
			get { return TextArea.Text; }
			set { TextArea.Text = value; }
		}

		public string SelectedText
		{
			get { return TextArea.SelectedText; }
		}

		public int SelectionStart
		{
			get { return TextArea.SelectionStart; }
			set { TextArea.SelectionStart = value; }
		}

		public int SelectionLength
		{
			get { return TextArea.SelectionLength; }
		}

		public bool IsReadOnly
		{
			get { return TextArea.IsReadOnly; }
			set { TextArea.IsReadOnly = value; }
		}

		public bool WordWrap
		{
			get { return TextArea.TextWrapping == TextWrapping.Wrap; }
			set
			{
				TextArea.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
				TextArea.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
			}
		}

		public bool ShowLineNumbers
		{
			get { return lineNumberMargin.Visibility == Visibility.Visible; }
			set { lineNumberMargin.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		public void Cut()
		{
			TextArea.Cut();
		}

		public void Paste()
		{
			TextArea.Paste();
		}
	}

	public class TextEditorOptions
	{
		// The text area shows plain text, so links are never made whatever these say.
		public bool EnableEmailHyperlinks { get; set; } = true;

		public bool EnableHyperlinks { get; set; } = true;
	}
}
