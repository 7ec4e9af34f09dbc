// Stands in for OpenCV for Unity's element types (OpenCVForUnity.CoreModule.CvType); values as in OpenCV.
namespace OpenCVForUnity.CoreModule
{
    /// <summary>
    /// Matrix element types: depth + ((channels - 1) &lt;&lt; 3).
    /// </summary>
    public class CvType
    {
        public const int CV_8UC3 = 16;
        public const int CV_32FC1 = 5;
        public const int CV_64FC1 = 6;
    }
}
