using System;
using System.IO;

namespace Draverix
{
    /// <summary>
    /// Stream reading helpers.
    /// </summary>
    public static class FileStreamExtensions
    {
        /// <summary>
        /// Reads count bytes, fewer only at the end of the file; returns the number read.
        /// </summary>
        public static int Jp_Read(this FileStream fs, byte[] buffer, int offset, int count)
        {
            return fs.ReadAtLeast(buffer.AsSpan(offset, count), count, false);
        }
    }
}
