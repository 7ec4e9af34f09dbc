namespace Draverix
{
    /// <summary>
    /// Details of a local point-cloud file: path, byte size, start time in whole seconds, frame count.
    /// </summary>
    public struct LocalFileMsg
    {
        public string fullPath;
        public long size;
        public ulong timesStamp;
        public int frames;
    }
}
