// Stand-in for AvalonEdit's rendering layer (ICSharpCode.AvalonEdit.Rendering): a surface behind
// the text area's text on which background renderers draw, with the visible lines and a builder
// for the geometry that covers a range of text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Rendering
{
	public enum KnownLayer
	{
		Background,
		Selection
	}

	public interface IBackgroundRenderer
	{
		KnownLayer Layer { get; }

		void Draw(TextView textView, DrawingContext drawingContext);
	}

	public sealed class VisualLine
	{
		internal VisualLine(DocumentLine documentLine)
		{
			FirstDocumentLine = documentLine;
			LastDocumentLine = documentLine;
		}

		public DocumentLine FirstDocumentLine { get; }

		public DocumentLine LastDocumentLine { get; }
	}

	public class TextView : FrameworkElement
	{
		private readonly TextArea textArea;

		internal TextView(TextArea textArea)
		{
			this.textArea = textArea;
			ClipToBounds = true;
			BackgroundRenderers = new List<IBackgroundRenderer>();
		}

		public IList<IBackgroundRenderer> BackgroundRenderers { get; }

		public void InvalidateLayer(KnownLayer knownLayer)
		{
			InvalidateVisual();
		}

		/// <summary>Whether the text area has laid out its lines.</summary>
		public bool VisualLinesValid
		{
			get { return textArea.IsArrangeValid && textArea.GetFirstVisibleLineIndex() >= 0; }
		}

		/// <summary>The lines on screen, one for each line the text area shows (a wrapped line shows as several).</summary>
		public ReadOnlyCollection<VisualLine> VisualLines
		{
			get
			{
				List<VisualLine> lines = new List<VisualLine>();
				int first = textArea.GetFirstVisibleLineIndex();
				int last = textArea.GetLastVisibleLineIndex();
				for (int i = Math.Max(first, 0); first >= 0 && i <= last; i++)
				{
					lines.Add(new VisualLine(textArea.Document.GetLineByOffset(textArea.GetCharacterIndexFromLineIndex(i))));
				}
				return lines.AsReadOnly();
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			foreach (KnownLayer layer in new[] { KnownLayer.Background, KnownLayer.Selection })
			{
				foreach (IBackgroundRenderer renderer in BackgroundRenderers)
				{
					if (renderer.Layer == layer)
					{
						renderer.Draw(this, drawingContext);
					}
				}
			}
		}

		/// <summary>
		/// The rectangles that cover a range of text on the visible lines. Where the range goes on
		/// past the end of a line, its rectangle reaches the right edge.
		/// </summary>
		internal IEnumerable<Rect> GetRectsForSegment(ISegment segment)
		{
			string text = textArea.Text;
			int first = textArea.GetFirstVisibleLineIndex();
			int last = textArea.GetLastVisibleLineIndex();
			for (int i = first; first >= 0 && i <= last; i++)
			{
				int lineStart = textArea.GetCharacterIndexFromLineIndex(i);
				int lineEnd = lineStart + textArea.GetLineLength(i);
				int start = Math.Max(segment.Offset, lineStart);
				int end = Math.Min(segment.EndOffset, lineEnd);
				if (start > end)
				{
					continue;
				}

				Rect startRect = textArea.GetRectFromCharacterIndex(start);
				bool pastLineEnd = segment.EndOffset > lineEnd || (end == lineEnd && end > start && text[end - 1] == '\n');
				double right = pastLineEnd ? ActualWidth
					: end > start ? textArea.GetRectFromCharacterIndex(end - 1, true).Left
					: startRect.Left;
				yield return new Rect(startRect.Left, startRect.Top, Math.Max(0, right - startRect.Left), startRect.Height);
			}
		}
	}

	public sealed class BackgroundGeometryBuilder
	{
		private readonly List<Rect> rects = new List<Rect>();
		private double pixelsPerDip = 1;

		public bool AlignToWholePixels { get; set; }

		public double BorderThickness { get; set; }

		public double CornerRadius { get; set; }

		public void AddSegment(TextView textView, ISegment segment)
		{
			pixelsPerDip = VisualTreeHelper.GetDpi(textView).PixelsPerDip;
			rects.AddRange(textView.GetRectsForSegment(segment));
		}

		/// <summary>The geometry covering the added segments, or null when they cover nothing.</summary>
		public Geometry CreateGeometry()
		{
			if (rects.Count == 0)
			{
				return null;
			}

			GeometryGroup geometry = new GeometryGroup();
			foreach (Rect added in rects)
			{
				Rect rect = added;
				// Leaves room for a border of the given thickness drawn around the geometry.
				rect.Inflate(-BorderThickness / 2, -BorderThickness / 2);
				if (rect.IsEmpty)
				{
					continue;
				}
				if (AlignToWholePixels)
				{
					rect = new Rect(
						new Point(Math.Round(rect.Left * pixelsPerDip) / pixelsPerDip, Math.Round(rect.Top * pixelsPerDip) / pixelsPerDip),
						new Point(Math.Round(rect.Right * pixelsPerDip) / pixelsPerDip, Math.Round(rect.Bottom * pixelsPerDip) / pixelsPerDip));
				}
				geometry.Children.Add(new RectangleGeometry(rect, CornerRadius, CornerRadius));
			}
			return geometry.Children.Count == 0 ? null : geometry;
		}
	}
}
