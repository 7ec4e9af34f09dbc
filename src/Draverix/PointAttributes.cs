using System.Collections.Generic;

namespace Draverix
{
    /// <summary>
    /// Per-point attributes of one frame beside the positions, indexed by the source point index,
    /// and the frame's time stamp.
    /// </summary>
    public class PointAttributes
    {
        public Dictionary<string, byte[]> byteAttributeDic = new Dictionary<string, byte[]>();
        public Dictionary<string, int[]> intAttributeDic = new Dictionary<string, int[]>();
        public double timestamp;

        /// <summary>
        /// Creates the "facet" and "intensity" arrays for capacity points.
        /// </summary>
        public PointAttributes(int capacity)
        {
            byteAttributeDic["facet"] = new byte[capacity];
            intAttributeDic["intensity"] = new int[capacity];
        }
    }
}
