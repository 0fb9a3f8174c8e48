// Stand-in for AvalonEdit's document model (ICSharpCode.AvalonEdit.Document): the text of an
// editor, its undo grouping, lines and segments. The text itself lives in the editor's text area.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Document
{
	public sealed class TextDocument
	{
		internal TextArea TextArea { get; set; }

		public TextDocument()
		{
			UndoStack = new UndoStack(this);
		}

		public UndoStack UndoStack { get; }

		/// <summary>Replaces the whole text as one edit that can be undone.</summary>
		public string Text
		{
			get { return TextArea.Text; }
			set
			{
				TextArea.BeginChange();
				TextArea.SelectAll();
				TextArea.SelectedText = value ?? string.Empty;
				TextArea.Select(0, 0);
				TextArea.EndChange();
			}
		}

		public void Replace(ISegment segment, string text)
		{
			TextArea.BeginChange();
			TextArea.Select(segment.Offset, segment.Length);
			TextArea.SelectedText = text;
			TextArea.Select(segment.Offset + text.Length, 0);
			TextArea.EndChange();
		}

		/// <summary>The line holding the given offset, without its line break.</summary>
		internal DocumentLine GetLineByOffset(int offset)
		{
			string text = TextArea.Text;
			int start = offset == 0 ? 0 : text.LastIndexOf('\n', offset - 1) + 1;
			int end = text.IndexOfAny(new[] { '\r', '\n' }, offset);
			return new DocumentLine(start, end < 0 ? text.Length : end);
		}
	}

	public sealed class UndoStack
	{
		private readonly TextDocument document;

		internal UndoStack(TextDocument document)
		{
			this.document = document;
		}

		/// <summary>Edits until the matching EndUndoGroup are undone as one.</summary>
		public void StartUndoGroup()
		{
			document.TextArea.BeginChange();
		}

		public void EndUndoGroup()
		{
			document.TextArea.EndChange();
		}
	}

	public sealed class DocumentLine
	{
		internal DocumentLine(int offset, int endOffset)
		{
			Offset = offset;
			EndOffset = endOffset;
		}

		public int Offset { get; }

		public int EndOffset { get; }
	}

	public interface ISegment
	{
		int Offset { get; }

		int Length { get; }

		int EndOffset { get; }
	}

	public class TextSegment : ISegment
	{
		public int StartOffset { get; set; }

		public int Length { get; set; }

		public int EndOffset
		{
			get { return StartOffset + Length; }
		}

		int ISegment.Offset
		{
			get { return StartOffset; }
		}
	}

	public sealed class TextSegmentCollection<T> where T : TextSegment
	{
		private readonly List<T> segments = new List<T>();

		public void Add(T item)
		{
			segments.Add(item);
		}

		/// <summary>The segments that overlap or touch the range [offset, offset + length].</summary>
		public ReadOnlyCollection<T> FindOverlappingSegments(int offset, int length)
		{
			int endOffset = offset + length;
			return segments.Where(s => s.StartOffset <= endOffset && s.EndOffset >= offset).ToList().AsReadOnly();
		}
	}
}
