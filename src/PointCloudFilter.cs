using UnityEngine;

/// <summary>
/// Optional range filter of a frame: points nearer than MinDistance or farther than MaxDistance
/// are blanked to Vector3.zero (the empty point) in place.
/// </summary>
public class PointCloudFilter : MonoBehaviour
{
    public static PointCloudFilter Instance;

    public bool EnableFilter;
    public float MinDistance = 0.5f;
    public float MaxDistance = 300f;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Filters the first count points of pmi and returns how many are left.
    /// </summary>
    public int Startfilter(PointsMeshInstance pmi, int count)
    {
        int left = 0;
        for (int i = 0; i < count; i++)
        {
            float d = pmi.points[i].magnitude;
            if (d < MinDistance || d > MaxDistance)
            {
                pmi.points[i] = Vector3.zero;
            }
            else
            {
                left++;
            }
        }
        return left;
    }
}
