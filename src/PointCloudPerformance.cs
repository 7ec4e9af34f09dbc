using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Performance page: point density and angular resolution of the points in a selected rectangle,
/// as seen from the sensor at the origin (angles from ExtensionMethods.ToHV).
/// </summary>
public class PointCloudPerformance : MonoBehaviour
{
    public static PointCloudPerformance Instance;

    public bool IsPerformancePage;
    /// <summary>
    /// Selected points (display coordinates) with their scanline and index within the scanline.
    /// </summary>
    public List<Vector3> ARVec3List = new List<Vector3>();
    public List<int> ARScanLineList = new List<int>();
    public List<int> ARScanIndexList = new List<int>();
    public TMP_Text AngleResolutionText;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Points per square degree: count over the horizontal × vertical angle spanned by the
    /// rectangle corners a and b seen from the sensor. E.g. 100 points over 2° × 0.5° give 100.
    /// </summary>
    public float CarculatePPD2(Vector3 a, Vector3 b, int count)
    {
        Vector2 ha = a.ToHV(), hb = b.ToHV();
        return count / (Mathf.Abs(ha.y - hb.y) * Mathf.Abs(ha.x - hb.x));
    }

    /// <summary>
    /// Horizontal resolution = mean angle between neighbours (index i and i+1) of one scanline;
    /// vertical resolution = mean angle between the mean elevations of successive scanlines, per
    /// scanline step. The lists are cleared for the next selection.
    /// </summary>
    public void CalculateAngleResolution()
    {
        Dictionary<long, float> horizontal = new Dictionary<long, float>();
        SortedDictionary<int, Vector2> vertical = new SortedDictionary<int, Vector2>();
        for (int i = 0; i < ARVec3List.Count; i++)
        {
            Vector2 hv = ARVec3List[i].ToHV();
            horizontal[((long)ARScanLineList[i] << 32) + ARScanIndexList[i]] = hv.y;
            Vector2 sum;
            vertical.TryGetValue(ARScanLineList[i], out sum);
            vertical[ARScanLineList[i]] = sum + new Vector2(hv.x, 1);
        }
        float hSum = 0, vSum = 0;
        int hCount = 0, vCount = 0;
        foreach (KeyValuePair<long, float> p in horizontal)
        {
            float next;
            if (horizontal.TryGetValue(p.Key + 1, out next))
            {
                hSum += Mathf.Abs(next - p.Value);
                hCount++;
            }
        }
        int lastLine = 0;
        float lastV = 0;
        bool first = true;
        foreach (KeyValuePair<int, Vector2> p in vertical)
        {
            float v = p.Value.x / p.Value.y;
            if (!first)
            {
                vSum += Mathf.Abs(v - lastV) / (p.Key - lastLine);
                vCount++;
            }
            first = false;
            lastLine = p.Key;
            lastV = v;
        }
        AngleResolutionText.text = "Horizontal: " + (hSum / hCount).ToString("F4") + "°  Vertical: " + (vSum / vCount).ToString("F4") + "°";
        ARVec3List.Clear();
        ARScanLineList.Clear();
        ARScanIndexList.Clear();
    }
}
