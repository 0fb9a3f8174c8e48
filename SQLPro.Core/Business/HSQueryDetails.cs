/*
 * One statement of a script as the splitter hands it to a client: its text, where it stands in the
 * script and the line it starts on.
 */
using Jalsanix.Core.MacOSCompatibility;

namespace SQLPro.Core.Business
{
    public class HSQueryDetails
    {
        public string TargetQuery { get; set; }

        /// <summary>
        /// The number of lines in the script before the statement's first line.
        /// </summary>
        public uint LineNumberOffset { get; set; }

        /// <summary>
        /// Location and length of TargetQuery in the script.
        /// </summary>
        public NSRange QueryRange { get; set; }
    }
}
