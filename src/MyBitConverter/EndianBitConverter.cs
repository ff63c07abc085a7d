using System;
using System.Buffers.Binary;

namespace MyBitConverter
{
    /// <summary>
    /// Reads unsigned integers stored big-endian, as the data pump header and records hold them.
    /// </summary>
    public class EndianBitConverter
    {
        public static readonly EndianBitConverter BigEndian = new EndianBitConverter();

        public ushort ToUInt16(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadUInt16BigEndian(value.AsSpan(startIndex));
        }

        public uint ToUInt32(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadUInt32BigEndian(value.AsSpan(startIndex));
        }

        public ulong ToUInt64(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadUInt64BigEndian(value.AsSpan(startIndex));
        }
    }
}
