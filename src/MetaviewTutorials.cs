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
        TutorialEvents.OnTutorialComplete += OnTutorialCompleted;
        TutorialLoader.instance.Load(tutorial, true);
    }

    void OnTutorialCompleted()
    {
        // Unsubscribes so repeated StartTutorial calls don't stack handlers and open the homepage
        // several times.
        TutorialEvents.OnTutorialComplete -= OnTutorialCompleted;
        PanelState.Instance.OpenTopPanel(PanelState.TopPanels.Homepage);
    }

}
