// Stands in for OpenCV for Unity's texture helpers (OpenCVForUnity.UnityUtils.Utils). Textures hold rows from the
// bottom up, matrices from the top down, so rows are flipped; a 3-channel matrix holds RGB, a 1-channel one grey.
using OpenCVForUnity.CoreModule;
using UnityEngine;
using Cv = OpenCvSharp;

namespace OpenCVForUnity.UnityUtils
{
    /// <summary>
    /// Copies pixels between Texture2D and Mat of the same size.
    /// </summary>
    public class Utils
    {
        public static unsafe void texture2DToMat(Texture2D texture2D, Mat mat)
        {
            int w = texture2D.width, h = texture2D.height;
            Color32[] pixels = texture2D.GetPixels32();
            using (var rgba = new Cv.Mat(h, w, Cv.MatType.CV_8UC4))
            {
                for (int y = 0; y < h; y++)
                {
                    byte* row = rgba.DataPointer + (h - 1 - y) * rgba.Step();
                    for (int x = 0; x < w; x++, row += 4)
                    {
                        Color32 c = pixels[y * w + x];
                        row[0] = c.r;
                        row[1] = c.g;
                        row[2] = c.b;
                        row[3] = c.a;
                    }
                }
                int channels = mat.cvMat.Channels();
                if (channels == 3) Cv.Cv2.CvtColor(rgba, mat.cvMat, Cv.ColorConversionCodes.RGBA2RGB);
                else if (channels == 1) Cv.Cv2.CvtColor(rgba, mat.cvMat, Cv.ColorConversionCodes.RGBA2GRAY);
                else rgba.CopyTo(mat.cvMat);
            }
        }

        public static void matToTexture2D(Mat mat, Texture2D texture2D)
        {
            using (var rgba = new Cv.Mat())
            {
                int channels = mat.cvMat.Channels();
                if (channels == 3) Cv.Cv2.CvtColor(mat.cvMat, rgba, Cv.ColorConversionCodes.RGB2RGBA);
                else if (channels == 1) Cv.Cv2.CvtColor(mat.cvMat, rgba, Cv.ColorConversionCodes.GRAY2RGBA);
                else mat.cvMat.CopyTo(rgba);
                CopyToTexture(rgba, texture2D);
            }
        }

        /// <summary>
        /// Copies an RGBA matrix into the texture (rows flipped) and applies it; also used by UMP's player.
        /// </summary>
        internal static unsafe void CopyToTexture(Cv.Mat rgba, Texture2D texture2D)
        {
            int w = rgba.Cols, h = rgba.Rows;
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                byte* row = rgba.DataPointer + (h - 1 - y) * rgba.Step();
                for (int x = 0; x < w; x++, row += 4)
                {
                    pixels[y * w + x] = new Color32(row[0], row[1], row[2], row[3]);
                }
            }
            texture2D.SetPixels32(pixels);
            texture2D.Apply();
        }
    }
}
