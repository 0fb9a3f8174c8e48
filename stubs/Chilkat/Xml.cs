/*
 * Stands in for Chilkat.Xml of the Chilkat .NET component (not served on NuGet): the few calls the
 * program makes to read error elements out of a log, done with System.Xml. An instance wraps one
 * element of a parsed document.
 */
using System;
using System.Text;
using System.Xml;

namespace Chilkat
{
    public class Xml
    {
        private XmlElement element;

        public bool LastMethodSuccess { get; private set; }

        /// <summary>
        /// The text directly inside this element, without that of its child elements.
        /// </summary>
        public string Content
        {
            get
            {
                if (this.element == null)
                    return string.Empty;

                var builder = new StringBuilder();
                foreach (XmlNode child in this.element.ChildNodes)
                {
                    if (child is XmlCharacterData && !(child is XmlComment))
                        builder.Append(child.Value);
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Parses the text; on success this object becomes the document's root element.
        /// </summary>
        public bool LoadXml(string xmlData)
        {
            var document = new XmlDocument();
            try
            {
                document.LoadXml(xmlData ?? string.Empty);
            }
            catch (XmlException)
            {
                this.LastMethodSuccess = false;
                return false;
            }

            this.element = document.DocumentElement;
            this.LastMethodSuccess = true;
            return true;
        }

        public Xml GetRoot()
        {
            this.LastMethodSuccess = this.element != null;
            if (this.element == null)
                return null;

            return new Xml() { element = this.element.OwnerDocument.DocumentElement };
        }

        /// <summary>
        /// The first element named tag below this one in document order, starting after afterPtr when
        /// it is given; null, with LastMethodSuccess false, when there is none.
        /// </summary>
        public Xml SearchForTag(Xml afterPtr, string tag)
        {
            this.LastMethodSuccess = false;
            if (this.element == null)
                return null;

            bool started = afterPtr == null || afterPtr.element == null;
            foreach (XmlElement candidate in this.element.GetElementsByTagName("*"))
            {
                if (!started)
                {
                    started = candidate == afterPtr.element;
                    continue;
                }

                if (candidate.Name == tag)
                {
                    this.LastMethodSuccess = true;
                    return new Xml() { element = candidate };
                }
            }

            return null;
        }
    }
}
