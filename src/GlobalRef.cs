using Michsky.UI.Shift;
using TMPro;
using UnityEngine;

/// <summary>
/// References to scene objects that several scripts share; the scene assigns them.
/// </summary>
public class GlobalRef : MonoBehaviour
{
    public static GlobalRef Instance;

    public DevelopmentInfoPanel DevelopmentInfo;
    public TMP_InputField LiDARIPInputField;
    public TMP_InputField LiDARPortInputField;
    public TMP_InputField PWInputField;
    public Camera FusionCamera;
    public SliderManager PixelSizeSlider;
    public SliderManager DynamicPointsDecaySlider;
    public SliderManager StaticPointsDecaySlider;
    public ws_script WebSocket_Default;

    void Awake()
    {
        if (Instance == null) Instance = this;
    }
}
