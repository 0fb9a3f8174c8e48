// Stand-in for AvalonEdit's code completion (ICSharpCode.AvalonEdit.CodeCompletion): a small window
// under the caret listing completion entries. The text area keeps the keyboard: Up/Down/PageUp/
// PageDown move through the list, Enter or Tab (or a double click) inserts the selected entry over
// the text typed since the start offset, Escape closes the window, as does focus leaving the editor.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
	/// <summary>
	/// Unlike AvalonEdit's ICompletionData, this stub's interface has no Description or Priority
	/// members.
	/// </summary>
	public interface ICompletionData
	{
		ImageSource Image { get; }

		/// <summary>The text the list is searched by.</summary>
		string Text { get; }

		/// <summary>What the list shows.</summary>
		object Content { get; }

		void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
	}

	public class CompletionWindow : Window
	{
		private readonly TextArea textArea;
		private bool closing;

		public CompletionWindow(TextArea textArea)
		{
			this.textArea = textArea;
			StartOffset = textArea.Caret.Offset;
			CompletionList = new CompletionList();
			Content = CompletionList;

			WindowStyle = WindowStyle.None;
			ResizeMode = ResizeMode.NoResize;
			ShowInTaskbar = false;
			ShowActivated = false;
			SizeToContent = SizeToContent.Height;
			Width = 280;
			MaxHeight = 300;
			Owner = Window.GetWindow(textArea);

			// Below the caret, in device-independent units.
			Rect caret = textArea.GetRectFromCharacterIndex(textArea.Caret.Offset);
			Point position = textArea.PointToScreen(caret.BottomLeft);
			PresentationSource source = PresentationSource.FromVisual(textArea);
			if (source != null)
			{
				position = source.CompositionTarget.TransformFromDevice.Transform(position);
			}
			Left = position.X;
			Top = position.Y;

			CompletionList.MouseDoubleClick += delegate (object sender, MouseButtonEventArgs e) { RequestInsertion(e); };
			// Unlike AvalonEdit's window, this stub does not refilter the list or close when the
			// caret moves back past StartOffset; the selection follows typing only through calls
			// to SelectItem.
			textArea.PreviewKeyDown += TextArea_PreviewKeyDown;
			textArea.LostKeyboardFocus += CloseWhenFocusLeaves;
			LostKeyboardFocus += CloseWhenFocusLeaves;
		}

		public CompletionList CompletionList { get; }

		/// <summary>Where the text the entry replaces begins.</summary>
		public int StartOffset { get; set; }

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			closing = !e.Cancel;
		}

		protected override void OnClosed(EventArgs e)
		{
			textArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
			textArea.LostKeyboardFocus -= CloseWhenFocusLeaves;
			base.OnClosed(e);
		}

		private void CloseWhenFocusLeaves(object sender, KeyboardFocusChangedEventArgs e)
		{
			DependencyObject focused = e.NewFocus as DependencyObject;
			bool inside = focused != null && (focused == textArea || Window.GetWindow(focused) == this);
			if (!inside && !closing)
			{
				Close();
			}
		}

		private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Down:
					CompletionList.MoveSelection(1);
					break;
				case Key.Up:
					CompletionList.MoveSelection(-1);
					break;
				case Key.PageDown:
					CompletionList.MoveSelection(8);
					break;
				case Key.PageUp:
					CompletionList.MoveSelection(-8);
					break;
				case Key.Enter:
				case Key.Tab:
					RequestInsertion(e);
					break;
				case Key.Escape:
					Close();
					break;
				default:
					return;
			}
			e.Handled = true;
		}

		private void RequestInsertion(EventArgs e)
		{
			ICompletionData data = CompletionList.SelectedItem as ICompletionData;
			TextSegment segment = new TextSegment
			{
				StartOffset = StartOffset,
				Length = Math.Max(0, textArea.Caret.Offset - StartOffset)
			};

			Close();
			if (data != null)
			{
				data.Complete(textArea, segment, e);
			}
			textArea.Focus();
		}
	}

	public class CompletionList : ListBox
	{
		private readonly ObservableCollection<ICompletionData> completionData = new ObservableCollection<ICompletionData>();

		public CompletionList()
		{
			ItemsSource = completionData;

			FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
			image.SetBinding(Image.SourceProperty, new Binding(nameof(ICompletionData.Image)));
			image.SetValue(WidthProperty, 16.0);
			image.SetValue(HeightProperty, 16.0);
			image.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
			FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
			content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(ICompletionData.Content)));
			FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel));
			row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			row.AppendChild(image);
			row.AppendChild(content);
			ItemTemplate = new DataTemplate { VisualTree = row };
		}

		/// <summary>Whether SelectItem also hides the entries that do not contain the text.</summary>
		public bool IsFiltering { get; set; } = true;

		public IList<ICompletionData> CompletionData
		{
			get { return completionData; }
		}

		/// <summary>Selects the first entry that starts with the text (ignoring case).</summary>
		public void SelectItem(string text)
		{
			if (IsFiltering)
			{
				// AvalonEdit rates how well each entry matches, including camel-case initials, and
				// selects the best one; this stub keeps every entry that contains the text and
				// selects the first that starts with it.
				Items.Filter = item => ((ICompletionData)item).Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
			}

			SelectedItem = completionData.FirstOrDefault(d => d.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase));
			if (SelectedItem != null)
			{
				ScrollIntoView(SelectedItem);
			}
		}

		internal void MoveSelection(int by)
		{
			if (Items.Count == 0)
			{
				return;
			}
			SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, SelectedIndex + by));
			ScrollIntoView(SelectedItem);
		}
	}
}
