/*
 * A StringWriter that reports the encoding passed to its constructor rather than its default, so
 * writers such as XmlWriter declare that encoding.
 */
using System.IO;
using System.Text;

namespace Sims3.Gameplay.Utilities
{
    public class StringWriterWithEncoding : StringWriter
    {
        private Encoding mEncoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            this.mEncoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return this.mEncoding; }
        }
    }
}
