// Stands in for TextMesh Pro's UI text (TMPro.TextMeshProUGUI).
namespace TMPro
{
    /// <summary>
    /// A UI text; prints its text changes like TMP_Text.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
