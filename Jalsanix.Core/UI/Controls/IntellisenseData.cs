using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Jalsanix.Core.UI.Controls
{
    /// <summary>
    /// An entry of the autocomplete list: shows its title and inserts its completion value
    /// (the keyword in the case to use, a favourite's query...).
    /// </summary>
    public class IntellisenseData : ICompletionData
    {
        public IntellisenseData(string text, string completionValue)
        {
            this.Text = text;
            this.CompletionValue = completionValue;
        }

        public ImageSource Image { get; set; }

        public string Text { get; private set; }

        public string CompletionValue { get; private set; }

        public object Content
        {
            get { return this.Text; }
        }

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, this.CompletionValue);
        }
    }
}
