/*
 * A StringWriter that reports a chosen encoding, UTF-8 by default, so XmlSerializer writes that
 * encoding name into the XML declaration it emits.
 */
using System.IO;
using System.Text;

namespace Torritix.Pla.P1.MessageClient
{
    public sealed class CustomStringWriter : StringWriter
	{
		private readonly Encoding stringWriterEncoding;

		public CustomStringWriter() : this(Encoding.UTF8)
		{
		}

		public CustomStringWriter(Encoding encoding)
		{
			this.stringWriterEncoding = encoding;
		}

		public override Encoding Encoding
		{
			get
			{
				return this.stringWriterEncoding;
			}
		}
	}
}
