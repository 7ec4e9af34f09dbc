// Stands in for Crosstales File Browser's extension filter (Crosstales.FB.ExtensionFilter).
namespace Crosstales.FB
{
    /// <summary>
    /// A named group of file extensions offered by a dialog.
    /// </summary>
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
}
