/*
 * Tests for ByteConverterLE and ByteConverterBE: sizes 1, 2 and 4 in each byte order, reading at
 * an offset, one byte as unsigned against two and four bytes as signed, four-byte floats, and what
 * the converters return for any other size.
 */
using Xunit;

namespace NorraTia.Tests
{
    public class ByteConverterTests
    {
        [Fact]
        public void EachSizeKeepsItsByteOrder()
        {
            var le = new ByteConverterLE();
            var be = new ByteConverterBE();
            Assert.Equal(new byte[] { 0x12 }, be.ToByte(0x12, 1));
            Assert.Equal(new byte[] { 0x34, 0x12 }, le.ToByte(0x1234, 2));
            Assert.Equal(new byte[] { 0x12, 0x34 }, be.ToByte(0x1234, 2));
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, le.ToByte(0x12345678, 4));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, be.ToByte(0x12345678, 4));
            Assert.Equal(0x1234, be.ToInt(new byte[] { 0x12, 0x34 }));
            Assert.Equal(0x12345678, le.ToInt(new byte[] { 0x78, 0x56, 0x34, 0x12 }));
            // Offset 1 with length 2 reads 0x34 0x56, giving 0x3456.
            Assert.Equal(0x3456, be.ToInt(new byte[] { 0x12, 0x34, 0x56 }, 1, 2));
        }

        [Fact]
        public void OneByteReadsUnsignedAndTwoAndFourSigned()
        {
            var be = new ByteConverterBE();
            // 0xFF alone is 255, while 0xFFFF is -1 and 0xFFFFFFFE is -2.
            Assert.Equal(255, be.ToInt(new byte[] { 0xFF }));
            Assert.Equal(-1, be.ToInt(new byte[] { 0xFF, 0xFF }));
            Assert.Equal(-2, be.ToInt(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }));
            // For one and two bytes ToFloat gives the integer value, so 0xFFFE gives -2.
            Assert.Equal(255f, be.ToFloat(new byte[] { 0xFF }));
            Assert.Equal(-2f, be.ToFloat(new byte[] { 0xFF, 0xFE }));
        }

        [Fact]
        public void FourBytesReadAsFloatInTheirOrder()
        {
            // Four bytes are an IEEE 754 single: 0x3F800000 is 1.0 in either byte order.
            Assert.Equal(1.0f, new ByteConverterBE().ToFloat(new byte[] { 0x3F, 0x80, 0x00, 0x00 }));
            Assert.Equal(1.0f, new ByteConverterLE().ToFloat(new byte[] { 0x00, 0x00, 0x80, 0x3F }));
        }

        [Fact]
        public void OtherSizesAreNotHandled()
        {
            var le = new ByteConverterLE();
            // For three bytes ToByte and ToFloat return null, and ToInt returns 0.
            Assert.Null(le.ToByte(1, 3));
            Assert.Equal(0, le.ToInt(new byte[3]));
            Assert.Null(le.ToFloat(new byte[3]));
        }
    }
}
