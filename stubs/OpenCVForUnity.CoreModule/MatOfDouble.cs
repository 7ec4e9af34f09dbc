// Stands in for OpenCV for Unity's column of doubles (OpenCVForUnity.CoreModule.MatOfDouble).
namespace OpenCVForUnity.CoreModule
{
    /// <summary>
    /// An n x 1 CV_64FC1 matrix holding the given values.
    /// </summary>
    public class MatOfDouble : Mat
    {
        public MatOfDouble(params double[] values) : base(values.Length, 1, CvType.CV_64FC1)
        {
            put(0, 0, values);
        }
    }
}
