/*
 * StringWriter whose Encoding property reports the encoding given at construction, so an XmlWriter
 * over it declares that encoding rather than UTF-16.
 */
using System.Text;
using System.IO;

namespace MineVik.Utility
{
    public class StringWriterWithEncoding : StringWriter
    {

        private Encoding _Encoding;
        public override Encoding Encoding
        {
            get { return _Encoding; }
        }

        public StringWriterWithEncoding(StringBuilder sb, Encoding encoding)
            : base(sb)
        {
            _Encoding = encoding;
        }
    }
}
