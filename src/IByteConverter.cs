namespace NorraTia
{
    /// <summary>
    /// Converts register bytes of one byte order; a board driver gets one through BoardBase.
    /// </summary>
    public interface IByteConverter
    {
        long? ToInt(byte[] v, int startindex, int size);
        byte[] ToByte(long v, int bytesize);
    }
}
