/*
 * Paints a translucent highlight behind one stored document range in an AvalonEdit text view,
 * drawn on the selection layer. Callers store the range with SetQueryRange or reset it with
 * ClearQueryRange. Draw paints nothing while the view's lines are invalid, while the editor has
 * any selection, or when the range's location equals NSRange.NotFound. Otherwise it clips the
 * range to the editor's text length and draws the part that overlaps the visible lines, using a
 * copy of the selection brush at 0.3 opacity.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Jalsanix.Core.MacOSCompatibility;

namespace Jalsanix.Core.UI.Controls
{
    internal class HSCurrentQueryRenderer : IBackgroundRenderer
    {
        private TextEditor textEditor;

        /// <summary>
        /// Location and Length index into textEditor.Text and are cast to int when drawing.
        /// </summary>
        private NSRange queryRange;

        public HSCurrentQueryRenderer(TextEditor textEditor)
        {
            this.textEditor = textEditor;
        }

		/// <summary>
		/// Only stores the range and asks for no redraw, so the new highlight shows on the next
		/// render pass.
		/// </summary>
		public void SetQueryRange(NSRange range)
		{
            queryRange = range;
		}

		public void ClearQueryRange()
		{
			queryRange = NSRange.NotFoundRange;
		}

		public KnownLayer Layer
        {
            get { return KnownLayer.Selection; }
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            if (drawingContext == null)
                throw new ArgumentNullException("drawingContext");

            if (!textView.VisualLinesValid)
            {
                // Don't draw any highlights if the visual lines are invalid.
                // The visual lines will be refreshed eventually, and we'll be invalidated then.
                return;
            }

            var visualLines = textView.VisualLines;
            if (visualLines.Count == 0)
                return; // nothing visible

            // Any active selection hides the query highlight, so the two are never painted
            // together.
            if (textEditor.SelectionLength != 0)
            {
                return;
            }

            if (NSRange.NotFound == queryRange.Location)
            {
                return;
            }

            // The visible span runs from the start of the first visible document line to the end
            // of the last one.
            int viewStart = visualLines.First().FirstDocumentLine.Offset;
            int viewEnd = visualLines.Last().LastDocumentLine.EndOffset;
            TextSegmentCollection<TextSegment> textSegmentCollection = new TextSegmentCollection<TextSegment>();

            int length = (int)queryRange.Length;

            // Clips a range that runs past the text: with 10 characters, location 8 and length 5
            // give 13 > 10, so length becomes 10 - 8 = 2; a location of 12 gives Max(0, -2) = 0.
            if(queryRange.Location + queryRange.Length > textEditor.Text.Length)
            {
                length = Math.Max(0, textEditor.Text.Length - (int)queryRange.Location);
            }

            TextSegment textSegment = new TextSegment()
            {
                StartOffset = (int)queryRange.Location,
                Length = length
            };

            textSegmentCollection.Add(textSegment);
            // The brush is cloned so that setting its opacity leaves the editor's own selection
            // brush unchanged.
            var selectionBrush = textEditor.TextArea.SelectionBrush.Clone();
            selectionBrush.Opacity = 0.3;
            Background = selectionBrush;

            // The collection holds the single query segment, which is drawn only if it overlaps
            // the visible span.
            foreach (var segment in textSegmentCollection.FindOverlappingSegments(viewStart, viewEnd - viewStart))
            {
                BackgroundGeometryBuilder geoBuilder = new BackgroundGeometryBuilder();
                geoBuilder.AlignToWholePixels = true;
                geoBuilder.BorderThickness = 0;
                geoBuilder.CornerRadius = 0;
                geoBuilder.AddSegment(textView, segment);
				Geometry geometry = geoBuilder.CreateGeometry();
				if (geometry != null)
				{
					drawingContext.DrawGeometry(this.Background, null, geometry);
				}
			}
		}

        /// <summary>
        /// Each draw that gets past the checks above overwrites this with the cloned brush.
        /// </summary>
        public Brush Background { get; set; }
    }
}
