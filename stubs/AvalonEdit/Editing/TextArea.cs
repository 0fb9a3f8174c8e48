// Stand-in for AvalonEdit's editing surface (ICSharpCode.AvalonEdit.Editing): a WPF TextBox that
// does the typing, selection, clipboard, undo and scrolling, and reports caret moves, selection
// changes and typed text the way the editor's users listen for them.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
	public class TextArea : TextBox
	{
		private int caretOffset;
		private int selectionStart;
		private int selectionLength;

		internal TextArea(TextDocument document)
		{
			Document = document;
			document.TextArea = this;
			Caret = new Caret(this);
			TextView = new TextView(this);

			AcceptsReturn = true;
			AcceptsTab = true;
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			Background = Brushes.Transparent;
			BorderThickness = new Thickness(0);

			AddHandler(TextBoxBase.SelectionChangedEvent, new RoutedEventHandler(OnTextBoxSelectionChanged));
			AddHandler(TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(OnTextInputDone), true);
			AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(delegate { TextView.InvalidateVisual(); }));
			TextChanged += delegate { TextView.InvalidateVisual(); };
		}

		public TextDocument Document { get; }

		public Caret Caret { get; }

		public TextView TextView { get; }

		/// <summary>Raised when the selected range changes (not when only the caret moves).</summary>
		public new event EventHandler SelectionChanged;

		/// <summary>Raised before typed text goes into the document.</summary>
		public event TextCompositionEventHandler TextEntering;

		/// <summary>Raised after typed text went into the document.</summary>
		public event TextCompositionEventHandler TextEntered;

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);
			if (!e.Handled && TextEntering != null)
			{
				TextEntering(this, e);
			}
		}

		private void OnTextInputDone(object sender, TextCompositionEventArgs e)
		{
			// The text box marks the input handled once it has inserted it; listeners get fresh
			// arguments so that they can tell whether one of them handled it.
			if (!IsReadOnly && !string.IsNullOrEmpty(e.Text) && TextEntered != null)
			{
				TextEntered(this, new TextCompositionEventArgs(e.Device, e.TextComposition) { RoutedEvent = TextCompositionManager.TextInputEvent });
			}
		}

		private void OnTextBoxSelectionChanged(object sender, RoutedEventArgs e)
		{
			if (CaretIndex != caretOffset)
			{
				caretOffset = CaretIndex;
				Caret.RaisePositionChanged();
			}

			int start = base.SelectionStart;
			int length = base.SelectionLength;
			if ((start != selectionStart || length != selectionLength) && (length != 0 || selectionLength != 0))
			{
				selectionStart = start;
				selectionLength = length;
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				selectionStart = start;
				selectionLength = length;
			}

			TextView.InvalidateVisual();
		}
	}

	public sealed class Caret
	{
		private readonly TextArea textArea;

		internal Caret(TextArea textArea)
		{
			this.textArea = textArea;
		}

		public int Offset
		{
			get { return textArea.CaretIndex; }
			set { textArea.CaretIndex = value; }
		}

		public event EventHandler PositionChanged;

		internal void RaisePositionChanged()
		{
			PositionChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Draws the numbers of the document lines beside the text area.</summary>
	internal sealed class LineNumberMargin : FrameworkElement
	{
		private readonly TextArea textArea;

		internal LineNumberMargin(TextArea textArea)
		{
			this.textArea = textArea;
			textArea.TextChanged += delegate { InvalidateMeasure(); InvalidateVisual(); };
			textArea.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(delegate { InvalidateVisual(); }));
		}

		private FormattedText Format(string text)
		{
			return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
				new Typeface(textArea.FontFamily, textArea.FontStyle, textArea.FontWeight, textArea.FontStretch),
				textArea.FontSize, textArea.Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			int lineCount = 1;
			foreach (char c in textArea.Text)
			{
				if (c == '\n') lineCount++;
			}

			return new Size(Format(new string('9', lineCount.ToString().Length)).Width + 8, 0);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			int first = textArea.GetFirstVisibleLineIndex();
			int last = textArea.GetLastVisibleLineIndex();
			if (first < 0)
			{
				return;
			}

			string text = textArea.Text;
			int counted = 0;
			int lineNumber = 1;
			drawingContext.PushOpacity(0.5);
			for (int i = first; i <= last; i++)
			{
				int lineStart = textArea.GetCharacterIndexFromLineIndex(i);
				for (; counted < lineStart; counted++)
				{
					if (text[counted] == '\n') lineNumber++;
				}

				// A wrapped continuation of a line gets no number.
				if (lineStart == 0 || text[lineStart - 1] == '\n')
				{
					FormattedText number = Format(lineNumber.ToString(CultureInfo.CurrentCulture));
					double top = textArea.GetRectFromCharacterIndex(lineStart).Top;
					drawingContext.DrawText(number, new Point(ActualWidth - 4 - number.Width, top));
				}
			}
			drawingContext.Pop();
		}
	}
}
