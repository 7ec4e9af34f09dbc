// Stands in for OpenCV for Unity's video reader (OpenCVForUnity.VideoioModule.VideoCapture); src/ only declares one.
namespace OpenCVForUnity.VideoioModule
{
    /// <summary>
    /// A video reader (unused: UMP's player reads the camera stream).
    /// </summary>
    public class VideoCapture
    {
    }
}
