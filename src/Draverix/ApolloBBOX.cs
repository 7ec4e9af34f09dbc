namespace Draverix
{
    /// <summary>
    /// A detection box of an Apollo record.
    /// </summary>
    public struct ApolloBBOX
    {
    }
}
