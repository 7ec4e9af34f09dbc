namespace Draverix
{
    /// <summary>
    /// Column positions found in a PCD header; -1 when the field is missing.
    /// </summary>
    public struct pcdElementIndex
    {
        public int frame_idIndex;
    }
}
