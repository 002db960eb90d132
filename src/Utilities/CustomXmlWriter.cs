/*
 * Writes indented XML text through a fixed 8192-char buffer. The buffer is flushed either to a
 * script error file handle or to a StringWriter, depending on which constructor was used. Start
 * and end element calls push and pop element names on a stack, and the stack depth sets the
 * two-space indentation. Element-string and comment calls each write one complete line and leave
 * the stack unchanged. WriteEndDocument must come last: it closes every still-open element,
 * flushes, and closes the file when writing to a handle.
 */
using System;
using System.Collections;
using System.IO;
using Sims3.SimIFace;
using Environment = System.Environment;

namespace Sims3.Gameplay.Utilities
{
	/// <summary>
	/// A name/value pair written as name="value" inside a start tag, with the value emitted as
	/// given.
	/// </summary>
	public class CustomXmlAttribute
	{
		// Private constructor
		private CustomXmlAttribute() {}

		public CustomXmlAttribute(string attrName, string attrValue)
		{
			name  = attrName;
			value = attrValue;
		}

		public string name;
		public string value;
	};

	public class CustomXmlWriter
	{
		/// <summary>
		/// Leaves mStringWriter null, which is what routes flushes and the final close to the
		/// Simulator file calls.
		/// </summary>
		public CustomXmlWriter(uint fileHandle)
		{
			mNodes			= new Stack();
			mBufferPosition = 0;

			mFileHandle = fileHandle;
		}

		/// <summary>
		/// mFileHandle stays zero, and WriteEndDocument closes nothing for this target.
		/// </summary>
		public CustomXmlWriter(StringWriter stringWriter)
		{
			mStringWriter	= stringWriter;
			mNodes			= new Stack();
			mBufferPosition = 0;
		}

		/// <summary>
		/// Copies in chunks so the buffer always keeps one free slot for the terminator that
		/// FlushBufferToFile writes.
		/// </summary>
		private void WriteToBuffer(string str)
		{
			// NOTE:
			// NULL strings are invalid and will cause our process to crash. There
			// is intentionally PT_ASSERT() in the System.String code.
			if (str == null)
			{
				str = "NULL_STRING";
			}

			int pos = 0;
			int len = str.Length;

			while (len > 0)
			{
				int toCopyLen = len;

#pragma warning disable 665
				// Example: with 8000 chars buffered, a 500-char string meets 500 >= 191, so the
				// buffer is flushed and all 500 fit. From an empty buffer, a 10000-char string is
				// copied as 8191 chars, then flushed again for the other 1809.
				if (toCopyLen >= (kBufferSize - mBufferPosition - 1))
				{
					// Flush whatever we already have in the buffer and start copying from empty buffer.
					FlushBufferToFile();

					// At this point we can assume mBufferPosition is zero.
					// Copy size must be less than total buffer size - 1 (for terminating nul-char).
					if (toCopyLen >= (kBufferSize - 1))
					{
						toCopyLen = kBufferSize - 1;
					}
				}

				str.CopyTo(pos, mBuffer, mBufferPosition, toCopyLen);

				mBufferPosition = mBufferPosition + toCopyLen;
				pos            += toCopyLen;
				len            -= toCopyLen;
#pragma warning restore 665
			}
		}

		public void WriteStartDocument()
		{
			WriteToBuffer("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			WriteToBuffer(Environment.NewLine);
		}

		public void WriteEndDocument()
		{
			while (mNodes.Count > 0)
			{
				WriteEndElement();
			}

			FlushBufferToFile();

			if (mStringWriter == null)
			{
				Simulator.CloseScriptErrorFile(mFileHandle);
			}
		}

		public void WriteStartElement(string localName)
		{
			WriteStartElement(localName, null);
		}

		public void WriteStartElement(string localName, params CustomXmlAttribute[] attributes)
		{
			GetIndentation();

			WriteToBuffer("<");
			WriteToBuffer(localName);

			if (attributes != null)
			{
				foreach (CustomXmlAttribute currentAttribute in attributes)
				{
					WriteToBuffer(" ");
					WriteToBuffer(currentAttribute.name);
					WriteToBuffer("=\"");
					WriteToBuffer(currentAttribute.value);
					WriteToBuffer("\"");
				}
			}

			WriteToBuffer(">");

			WriteToBuffer(Environment.NewLine);

			// Pushed after the tag's line is written, so this tag sits at the parent's depth and
			// its children one level deeper.
			mNodes.Push(localName);
		}

		public void WriteEndElement()
		{
			if (mNodes.Count > 0)
			{
				// Popping before GetIndentation puts the closing tag at its start tag's depth;
				// with nothing open, the call writes nothing.
				String xmlNodeName = (String)(mNodes.Pop());

				GetIndentation();

				WriteToBuffer("</");
				WriteToBuffer(xmlNodeName);
				WriteToBuffer(">");

				WriteToBuffer(Environment.NewLine);
			}
		}

		public void WriteElementString(string localName, string value)
		{
			WriteElementString(localName, value, null);
		}

		/// <summary>
		/// Writes start tag, value and end tag on one line and pushes nothing.
		/// </summary>
		public void WriteElementString(string localName, string value, CustomXmlAttribute[] attributes)
		{
			GetIndentation();

			WriteToBuffer("<");
			WriteToBuffer(localName);

			if (attributes != null)
			{
				foreach (CustomXmlAttribute currentAttribute in attributes)
				{
					WriteToBuffer(" ");
					WriteToBuffer(currentAttribute.name);
					WriteToBuffer("=\"");
					WriteToBuffer(currentAttribute.value);
					WriteToBuffer("\"");
				}
			}

			WriteToBuffer(">");
			WriteToBuffer(value);
			WriteToBuffer("</");
			WriteToBuffer(localName);
			WriteToBuffer(">");

			WriteToBuffer(Environment.NewLine);
		}

		public void WriteComment(string commentText)
		{
			GetIndentation();

			WriteToBuffer("<!--");
			WriteToBuffer(commentText);
			WriteToBuffer("-->");

			WriteToBuffer(Environment.NewLine);
		}

		// Private methods
		private void GetIndentation()
		{
			// Example: three open elements give six spaces.
			for (int indent = 0; indent < mNodes.Count; indent++)
			{
				WriteToBuffer("  ");
			}
		}

		/// <summary>
		/// The file target is handed the whole array after the terminator is placed, while the
		/// StringWriter gets only the mBufferPosition chars in use.
		/// </summary>
		private void FlushBufferToFile()
		{
			// First, null terminate the buffer.
			mBuffer[mBufferPosition] = '\0';

			if (mStringWriter == null)
			{
				Simulator.AppendToScriptErrorFile(mFileHandle, mBuffer);
			}
			else
			{
				mStringWriter.Write(mBuffer, 0, mBufferPosition);
				mStringWriter.Flush();
			}

			// Re-set the buffer to be empty again.
			// Account for the first character possibly been null-terminator.
			mBufferPosition = 0;
			mBuffer[mBufferPosition] = '\0';
		}

		// Private data
		private char[]			mBuffer = new char[kBufferSize];
		private const int		kBufferSize = 8192;
		private Stack mNodes;
		private int				mBufferPosition;

		private uint mFileHandle;
		private StringWriter	mStringWriter;
	}
}
