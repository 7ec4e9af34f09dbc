using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The colour swatches of the point types; colour mode 3 paints type n with TypeColorImages[n].
/// </summary>
public class ColorManager : MonoBehaviour
{
    public static ColorManager Instance;

    public List<Image> TypeColorImages = new List<Image>();

    private void Awake()
    {
        if (Instance == null) Instance = this;
        // Without swatches from the scene, 16 are made with hues evenly round the colour wheel.
        if (TypeColorImages.Count == 0)
        {
            for (int i = 0; i < 16; i++)
            {
                Image image = new GameObject("TypeColor" + i).AddComponent<Image>();
                float h = i / 16f;
                // Fully saturated hue h in [0, 1): red, yellow, green, cyan, blue, magenta.
                image.color = new Color(Mathf.Clamp01(Mathf.Abs(h * 6 - 3) - 1), Mathf.Clamp01(2 - Mathf.Abs(h * 6 - 2)), Mathf.Clamp01(2 - Mathf.Abs(h * 6 - 4)));
                TypeColorImages.Add(image);
            }
        }
    }
}
