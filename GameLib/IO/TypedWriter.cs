using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameLib.IO
{
    /// <summary>
    /// Writes values in GameLib's typed binary format: each value is a type tag followed by the
    /// value (BinaryWriter encoding, strings UTF-8 with a length prefix), so that TypedReader
    /// notices a file that does not match what it expects.
    /// </summary>
    public class TypedWriter
    {
        internal const byte INT = 1, FLOAT = 2, STRING = 3, BYTES = 4, STRING_LIST = 5;

        private readonly BinaryWriter mWriter;

        /// <summary>Writes from the stream's current position.</summary>
        public TypedWriter(FileStream stream)
        {
            mWriter = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        /// <summary>Writes from the given position of the stream (0: the start of the file).</summary>
        public TypedWriter(FileStream stream, int position)
            : this(stream)
        {
            stream.Position = position;
        }

        public void write(int value)
        {
            mWriter.Write(INT);
            mWriter.Write(value);
        }

        public void write(float value)
        {
            mWriter.Write(FLOAT);
            mWriter.Write(value);
        }

        public void write(string value)
        {
            mWriter.Write(STRING);
            mWriter.Write(value);
        }

        public void write(byte[] value)
        {
            mWriter.Write(BYTES);
            mWriter.Write(value.Length);
            mWriter.Write(value);
        }

        public void write(List<string> value)
        {
            mWriter.Write(STRING_LIST);
            mWriter.Write(value.Count);
            foreach (string s in value)
            {
                mWriter.Write(s);
            }
        }
    }
}
