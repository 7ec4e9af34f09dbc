// Stands in for Shift UI's slider wrapper (Michsky.UI.Shift.SliderManager).
using UnityEngine;
using UnityEngine.UI;

namespace Michsky.UI.Shift
{
    /// <summary>
    /// Holds the slider it manages; the slider is made with the component, so it is never null.
    /// </summary>
    public class SliderManager : MonoBehaviour
    {
        public Slider mainSlider = new Slider();
    }
}
