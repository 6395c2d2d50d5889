using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;

namespace ElsaNor
{
    /// <summary>
    /// Converts between WinRT buffers and byte arrays.
    /// </summary>
    public class DataConverter
    {
        public static byte[] BufferToBytes(IBuffer buffer)
        {
            return buffer.ToArray();
        }

        public static IBuffer BytesToBuffer(byte[] data)
        {
            return data.AsBuffer();
        }
    }
}
