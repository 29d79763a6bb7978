/*
 * Turns integers and floats into byte arrays of 1, 2 or 4 bytes and back, in a chosen byte order.
 * The base class always works through BitConverter and passes its bytes through Shuffle.
 * ByteConverterLE keeps BitConverter's order and ByteConverterBE reverses it, so on a
 * little-endian machine they give little- and big-endian layouts.
 */
using System;
using System.Linq;

namespace NorraTia
{
    abstract class ByteConverterBase
    {
        /// <summary>
        /// Maps between BitConverter's byte order and the target order; it is applied in both
        /// directions, so it must be its own inverse.
        /// </summary>
        protected abstract byte[] Shuffle(byte[] LEdata);

        /// <summary>
        /// Size 1 keeps only the low byte, and sizes 2 and 4 cut v to that unsigned width, e.g. v =
        /// -1 with size 2 gives FF FF; any other size returns null.
        /// </summary>
        public byte[] ToByte(long v, int bytesize)
        {
            switch (bytesize)
            {
                case 1:
                    return new byte[] { (byte)v };
                case 2:
                    return Shuffle(BitConverter.GetBytes((ushort)v));
                case 4:
                    return Shuffle(BitConverter.GetBytes((uint)v));
                default:
                    return null;
            }
        }

        /// <summary>
        /// One byte is read as unsigned (FF gives 255), while 2 and 4 bytes are read as signed, so
        /// FF FF gives -1 in either byte order.
        /// </summary>
        public long? ToInt(byte[] v)
        {
            switch (v.Length)
            {
                case 1:
                    return v[0];
                case 2:
                    return BitConverter.ToInt16(Shuffle(v), 0);
                case 4:
                    return BitConverter.ToInt32(Shuffle(v), 0);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Four bytes are read as an IEEE single-precision float; two bytes as a signed 16-bit
        /// integer widened to float, e.g. big-endian 00 02 gives 2.0; other lengths give null.
        /// </summary>
        public float? ToFloat(byte[] v)
        {
            switch (v.Length)
            {
                case 1:
                    return v[0];
                case 2:
                    return BitConverter.ToInt16(Shuffle(v), 0);
                case 4:
                    return BitConverter.ToSingle(Shuffle(v), 0);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Array.Copy throws when index plus length runs past the end of data, so the ranged
        /// overloads below inherit that check.
        /// </summary>
        private byte[] SubArray(byte[] data, int index, int length)
        {
            byte[] result = new byte[length];
            System.Array.Copy(data, index, result, 0, length);
            return result;
        }

        public long? ToInt(byte[] v, int startindex, int size)
        {
            return ToInt(SubArray(v, startindex, size));
        }

        public float? ToFloat(byte[] v, int startindex, int size)
        {
            return ToFloat(SubArray(v, startindex, size));
        }

        public byte[] ToByte(byte v)
        {
            return ToByte(v, 1);
        }

        public byte[] ToByte(ushort v)
        {
            return ToByte(v, 2);
        }

        public byte[] ToByte(short v)
        {
            return ToByte(v, 2);
        }

        public byte[] ToByte(uint v)
        {
            return ToByte(v, 4);
        }

        public byte[] ToByte(int v)
        {
            return ToByte(v, 4);
        }
    }

    class ByteConverterLE : ByteConverterBase, IByteConverter
    {
        protected override byte[] Shuffle(byte[] LEdata)
        {
            return LEdata;
        }
    }

    class ByteConverterBE : ByteConverterBase, IByteConverter
    {
        protected override byte[] Shuffle(byte[] LEdata)
        {
            // Enumerable.Reverse builds a new array, so the caller's array is left unchanged; e.g.
            // ushort 0x1234 from BitConverter on a little-endian machine, 34 12, becomes 12 34.
            return LEdata.Reverse().ToArray();
        }
    }
}
