// Stands in for OpenCV for Unity's rectangle (OpenCVForUnity.CoreModule.Rect).
namespace OpenCVForUnity.CoreModule
{
    /// <summary>
    /// An integer rectangle in pixels (top-left corner, size).
    /// </summary>
    public class Rect
    {
        public int x, y, width, height;

        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}
