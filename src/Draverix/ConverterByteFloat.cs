using System.Runtime.InteropServices;

namespace Draverix
{
    /// <summary>
    /// One array seen as bytes and as floats: writes through myfloats land in mybytes.
    /// myfloats.Length reports the byte count, so it is not used.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public class ConverterByteFloat
    {
        [FieldOffset(0)] public byte[] mybytes;
        [FieldOffset(0)] public float[] myfloats;
    }
}
