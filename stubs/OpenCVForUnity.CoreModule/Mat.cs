// Stands in for OpenCV for Unity's matrix (OpenCVForUnity.CoreModule.Mat), over an OpenCvSharp matrix.
using Cv = OpenCvSharp;

namespace OpenCVForUnity.CoreModule
{
    /// <summary>
    /// A matrix; its data lives in cvMat. Making one needs the native OpenCV runtime.
    /// </summary>
    public class Mat
    {
        /// <summary>
        /// The OpenCvSharp matrix that holds the data.
        /// </summary>
        public Cv.Mat cvMat;

        public Mat(int rows, int cols, int type)
        {
            cvMat = new Cv.Mat(rows, cols, (Cv.MatType)type);
        }

        public int rows()
        {
            return cvMat.Rows;
        }

        public int cols()
        {
            return cvMat.Cols;
        }

        /// <summary>
        /// Writes the values from element (row, col) on, in row-major order, converted to the element type.
        /// </summary>
        public unsafe void put(int row, int col, params double[] data)
        {
            byte* p = cvMat.DataPointer + row * cvMat.Step() + col * cvMat.ElemSize();
            int depth = cvMat.Depth();
            for (int i = 0; i < data.Length; i++)
            {
                if (depth == Cv.MatType.CV_64F) ((double*)p)[i] = data[i];
                else if (depth == Cv.MatType.CV_32F) ((float*)p)[i] = (float)data[i];
                else p[i] = (byte)System.Math.Clamp(System.Math.Round(data[i]), 0, 255);
            }
        }
    }
}
