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
    }
}
