using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Fits a plane to the points of a selected rectangle. Planes are shown as a·x + b·y + c·z + d = 0
/// with (a, b, c) a unit normal, so |d| is the distance of the sensor (the origin) to the plane.
/// </summary>
public class FitPlane : MonoBehaviour
{
    public static FitPlane Instance;

    public List<Vector3> Vector3List_RANSAC = new List<Vector3>();
    public List<Vector3> Vector3List_OLS = new List<Vector3>();
    public TMP_Text RANSACResultText;
    public TMP_Text OLSResultText;
    public TMP_Text PerformanceResultText;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Ordinary least squares with coordinate w = axis depending on the other two (u, v) =
    /// (axis + 1, axis + 2) mod 3: w = a·u + b·v + c, solved from the 3×3 normal equations by
    /// Cramer's rule. Returns (a, b, c); axis 2 gives z = a·x + b·y + c.
    /// </summary>
    static Vector3 LeastSquares(List<Vector3> pts, int axis)
    {
        double suu = 0, suv = 0, svv = 0, su = 0, sv = 0, suw = 0, svw = 0, sw = 0;
        int n = pts.Count;
        foreach (Vector3 p in pts)
        {
            double u = p[(axis + 1) % 3], v = p[(axis + 2) % 3], w = p[axis];
            suu += u * u; suv += u * v; svv += v * v;
            su += u; sv += v;
            suw += u * w; svw += v * w; sw += w;
        }
        double det = suu * (svv * n - sv * sv) - suv * (suv * n - sv * su) + su * (suv * sv - svv * su);
        double a = (suw * (svv * n - sv * sv) - suv * (svw * n - sv * sw) + su * (svw * sv - svv * sw)) / det;
        double b = (suu * (svw * n - sw * sv) - suw * (suv * n - sv * su) + su * (suv * sw - svw * su)) / det;
        double c = (suu * (svv * sw - sv * svw) - suv * (suv * sw - su * svw) + suw * (suv * sv - svv * su)) / det;
        return new Vector3((float)a, (float)b, (float)c);
    }

    /// <summary>
    /// w = a·u + b·v + c as a unit normal and d.
    /// </summary>
    static void ToNormalForm(Vector3 coef, int axis, out Vector3 normal, out float d)
    {
        normal = Vector3.zero;
        normal[(axis + 1) % 3] = coef.x;
        normal[(axis + 2) % 3] = coef.y;
        normal[axis] = -1;
        float length = normal.magnitude;
        normal /= length;
        d = coef.z / length;
    }

    /// <summary>
    /// RANSAC: for each of iterations random triples (fixed seed), the plane through them counts
    /// the points nearer than threshold; the plane with most such inliers wins. It is accepted when
    /// the inliers are at least ratio of all points, and then refitted to its inliers by least
    /// squares along the normal's main axis. Returns the inlier count (0 if rejected).
    /// </summary>
    int Ransac(List<Vector3> pts, float threshold, float ratio, int iterations, out Vector3 normal, out float d)
    {
        System.Random random = new System.Random(0);
        int best = 0;
        normal = Vector3.zero;
        d = 0;
        for (int it = 0; it < iterations; it++)
        {
            Vector3 p0 = pts[random.Next(pts.Count)], p1 = pts[random.Next(pts.Count)], p2 = pts[random.Next(pts.Count)];
            Vector3 n = Vector3.Cross(p1 - p0, p2 - p0).normalized;
            // Collinear or repeated picks give no plane.
            if (n == Vector3.zero) continue;
            float nd = -Vector3.Dot(n, p0);
            int inliers = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                if (Mathf.Abs(Vector3.Dot(n, pts[i]) + nd) < threshold) inliers++;
            }
            if (inliers > best)
            {
                best = inliers;
                normal = n;
                d = nd;
            }
        }
        if (best < ratio * pts.Count)
            return 0;
        List<Vector3> inlierPoints = new List<Vector3>();
        foreach (Vector3 p in pts)
        {
            if (Mathf.Abs(Vector3.Dot(normal, p) + d) < threshold) inlierPoints.Add(p);
        }
        int axis = Mathf.Abs(normal.x) > Mathf.Abs(normal.y) ? (Mathf.Abs(normal.x) > Mathf.Abs(normal.z) ? 0 : 2) : (Mathf.Abs(normal.y) > Mathf.Abs(normal.z) ? 1 : 2);
        ToNormalForm(LeastSquares(inlierPoints, axis), axis, out normal, out d);
        return best;
    }

    static string PlaneText(Vector3 n, float d)
    {
        return "a=" + n.x.ToString("F4") + " b=" + n.y.ToString("F4") + " c=" + n.z.ToString("F4") + " d=" + d.ToString("F4");
    }

    public void FitPlaneWithMultiAlgorithm(float threshold, float ratio, int iterations)
    {
        Vector3 n;
        float d;
        int inliers = Ransac(Vector3List_RANSAC, threshold, ratio, iterations, out n, out d);
        RANSACResultText.text = inliers == 0 ? "RANSAC: no plane" :
            "RANSAC: " + PlaneText(n, d) + " inliers=" + inliers + "/" + Vector3List_RANSAC.Count;
    }

    /// <summary>
    /// Least squares z = a·x + b·y + c over all points (z is the sensor's forward axis, so this
    /// suits a target facing the sensor), with its unit-normal form and RMS residual along z.
    /// </summary>
    public void FitPlaneWithOLS()
    {
        Vector3 coef = LeastSquares(Vector3List_OLS, 2);
        Vector3 n;
        float d;
        ToNormalForm(coef, 2, out n, out d);
        double rss = 0;
        foreach (Vector3 p in Vector3List_OLS)
        {
            double r = p.z - (coef.x * p.x + coef.y * p.y + coef.z);
            rss += r * r;
        }
        OLSResultText.text = "OLS: z=" + coef.x.ToString("F4") + "x+" + coef.y.ToString("F4") + "y+" + coef.z.ToString("F4") +
            "  " + PlaneText(n, d) + " rms=" + System.Math.Sqrt(rss / Vector3List_OLS.Count).ToString("F4");
    }

    /// <summary>
    /// Performance figures of a flat target: the RANSAC plane, the target's distance from the
    /// sensor (|d|), the ranging precision (standard deviation of the inliers' signed distances to
    /// the plane), the incidence angle (normal vs the direction to the points' centre), the point
    /// density calculateUnit (points per square degree) with the mean angular spacing
    /// 1/sqrt(density), and the intensity mean and standard deviation.
    /// </summary>
    public void FitPlaneForPerformance(float threshold, float ratio, int iterations, float calculateUnit, float intensityAvg, float roughness)
    {
        Vector3 n;
        float d;
        int inliers = Ransac(Vector3List_RANSAC, threshold, ratio, iterations, out n, out d);
        if (inliers == 0)
        {
            PerformanceResultText.text = "RANSAC: no plane";
            return;
        }
        float sum = 0, sum2 = 0;
        int count = 0;
        Vector3 centre = Vector3.zero;
        foreach (Vector3 p in Vector3List_RANSAC)
        {
            centre += p;
            float e = Vector3.Dot(n, p) + d;
            if (Mathf.Abs(e) < threshold)
            {
                sum += e;
                count++;
            }
        }
        centre /= Vector3List_RANSAC.Count;
        float mean = sum / count;
        foreach (Vector3 p in Vector3List_RANSAC)
        {
            float e = Vector3.Dot(n, p) + d;
            if (Mathf.Abs(e) < threshold) sum2 += (e - mean) * (e - mean);
        }
        float precision = Mathf.Sqrt(sum2 / count);
        float incidence = Vector3.Angle(n, centre);
        if (incidence > 90) incidence = 180 - incidence;
        PerformanceResultText.text = "Plane: " + PlaneText(n, d) +
            "\nDistance: " + Mathf.Abs(d).ToString("F3") + " m  Precision(1σ): " + (precision * 100).ToString("F2") + " cm  Incidence: " + incidence.ToString("F2") + "°" +
            "\nPoints: " + Vector3List_RANSAC.Count + " (inliers " + count + ")  Density: " + calculateUnit.ToString("F2") + " pts/deg²  Angular spacing: " + (1 / Mathf.Sqrt(calculateUnit)).ToString("F4") + "°" +
            "\nIntensity avg: " + intensityAvg.ToString("F2") + "  Intensity σ: " + roughness.ToString("F2");
    }
}
