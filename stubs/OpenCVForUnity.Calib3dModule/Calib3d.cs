// Stands in for OpenCV for Unity's camera calibration functions (OpenCVForUnity.Calib3dModule.Calib3d).
using OpenCVForUnity.CoreModule;
using Cv = OpenCvSharp;

namespace OpenCVForUnity.Calib3dModule
{
    /// <summary>
    /// Camera calibration functions, done by OpenCV.
    /// </summary>
    public class Calib3d
    {
        /// <summary>
        /// Removes lens distortion from src into dst, given the intrinsic matrix and distortion coefficients.
        /// </summary>
        public static void undistort(Mat src, Mat dst, Mat cameraMatrix, Mat distCoeffs)
        {
            Cv.Cv2.Undistort(src.cvMat, dst.cvMat, cameraMatrix.cvMat, distCoeffs.cvMat);
        }
    }
}
