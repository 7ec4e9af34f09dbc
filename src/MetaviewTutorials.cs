using UnityEngine;
// Exoa TutorialEngine
using Exoa.TutorialEngine;

public class MetaviewTutorials : MonoBehaviour
{
    [ContextMenu("MetaviewStarter")]
    public void MetaviewStarter()
    {
        TutorialLoader.instance.Load("MetaviewStarter", true);
    }
    /// <summary>
    /// Subscribes before loading so an immediate completion is still caught.
    /// </summary>
    public void StartTutorial(string tutorial) {
        TutorialController.IsSkippable = true;
        // Removed first so a second start before completion doesn't add a second handler.
        TutorialEvents.OnTutorialComplete -= OnTutorialCompleted;
        TutorialEvents.OnTutorialComplete += OnTutorialCompleted;
        TutorialLoader.instance.Load(tutorial, true);
    }

    void OnTutorialCompleted()
    {
        // Unsubscribes so the homepage opens once per StartTutorial.
        TutorialEvents.OnTutorialComplete -= OnTutorialCompleted;
        PanelState.Instance.OpenTopPanel(PanelState.TopPanels.Homepage);
    }

}
