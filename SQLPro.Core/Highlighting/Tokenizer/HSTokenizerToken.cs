/*
 * Token holding a numeric type code and the NSRange it covers; TypeString and IsComment default to
 * empty and false for subclasses to override.
 */
using System;
using Jalsanix.Core.MacOSCompatibility;

namespace SQLPro.Core.Highlighting.Tokenizer
{
    public class HSTokenizerToken
    {
        public uint Type { get; set; }
        public virtual string TypeString { get { return string.Empty; } }
        public virtual bool IsComment { get { return false; } }
        public NSRange Range { get; set; }
    }
}
