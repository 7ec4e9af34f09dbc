using UnityEngine;

/// <summary>
/// Value ranges for the debug render modes: a value at Min samples the start of the colour
/// gradient and one at Max its end.
/// </summary>
public class DebugMode : MonoBehaviour
{
    public static DebugMode Instance;

    /// <summary>
    /// When on, render modes 3..7 all use the universal range.
    /// </summary>
    public bool UseUniversalValue;
    public float MinUniversalValue = 0;
    public float MaxUniversalValue = 255;
    public float MinScanlineValue = 0;
    public float MaxScanlineValue = 200;
    public float MinIndexValue = 0;
    public float MaxIndexValue = 2000;
    public float MinScanlineSequenceValue = 0;
    public float MaxScanlineSequenceValue = 2000;
    public float MinAxisDistanceValue = 0;
    public float MaxAxisDistanceValue = 100;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }
}
