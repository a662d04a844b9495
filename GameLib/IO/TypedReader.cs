/*
 * Reads values in the tagged binary format that TypedWriter produces. Each read method first
 * checks the one-byte type tag through expect, then decodes the value with a BinaryReader over the
 * caller's stream. Counts read from the file pass through checkCount before any buffer or list is
 * sized. Reads must come in the same order and with the same types as the writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameLib.IO
{
    /// <summary>
    /// Reads what TypedWriter wrote; a value of another type than asked for, or a file that ends
    /// early, throws (InvalidDataException, EndOfStreamException).
    /// </summary>
    public class TypedReader
    {
        private readonly BinaryReader mReader;

        public TypedReader(FileStream stream)
        {
            // leaveOpen is true, so the stream stays open and owned by the caller. UTF-8 matches
            // the encoding TypedWriter uses for its length-prefixed strings.
            mReader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public int readInt()
        {
            expect(TypedWriter.INT);
            return mReader.ReadInt32();
        }

        public float readFloat()
        {
            expect(TypedWriter.FLOAT);
            return mReader.ReadSingle();
        }

        public string readString()
        {
            expect(TypedWriter.STRING);
            return mReader.ReadString();
        }

        public byte[] readBytes()
        {
            expect(TypedWriter.BYTES);
            // Bytes are stored as an Int32 length followed by that many raw bytes.
            return readExactly(mReader.ReadInt32());
        }

        public List<string> readListOfString()
        {
            expect(TypedWriter.STRING_LIST);
            int count = mReader.ReadInt32();
            // Each string takes at least one byte for its length prefix, so a count above the
            // remaining bytes cannot be valid; the check also bounds the list capacity.
            checkCount(count);
            List<string> list = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(mReader.ReadString());
            }
            return list;
        }

        private void expect(byte tag)
        {
            byte found = mReader.ReadByte();
            if (found != tag)
            {
                throw new InvalidDataException("Typed data: expected type " + tag + ", found " + found);
            }
        }

        private byte[] readExactly(int count)
        {
            checkCount(count);
            // ReadBytes returns a shorter array at the end of the stream instead of throwing,
            // hence the length check.
            byte[] bytes = mReader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }

        /// <summary>A count larger than the rest of the stream can only come from a damaged file.</summary>
        private void checkCount(int count)
        {
            // Example: with 10 bytes left, a count of 11 throws and a count of 10 passes. Needs a
            // stream that reports Length and Position.
            if (count < 0 || count > mReader.BaseStream.Length - mReader.BaseStream.Position)
            {
                throw new InvalidDataException("Typed data: bad count " + count);
            }
        }
    }
}
