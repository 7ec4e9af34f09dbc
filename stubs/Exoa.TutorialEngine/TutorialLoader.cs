// Stands in for Exoa Tutorial Engine's loader (Exoa.TutorialEngine.TutorialLoader).
// Host entry: TutorialLoader.HostCompleteTutorial() ends the running tutorial, as its last step does,
// and raises TutorialEvents.OnTutorialComplete.
using System;

namespace Exoa.TutorialEngine
{
    /// <summary>
    /// Opens tutorials by name; the one running is kept in currentTutorial.
    /// </summary>
    public class TutorialLoader
    {
        public static TutorialLoader instance = new TutorialLoader();

        /// <summary>
        /// The running tutorial, null when none runs.
        /// </summary>
        public string currentTutorial;

        /// <summary>
        /// Opens the tutorial of that name and prints it.
        /// </summary>
        public void Load(string tutorialName, bool start)
        {
            currentTutorial = tutorialName;
            Console.WriteLine("Tutorial: " + tutorialName);
        }

        /// <summary>
        /// Ends the running tutorial (see the top of this file).
        /// </summary>
        public static void HostCompleteTutorial()
        {
            if (instance.currentTutorial == null)
            {
                return;
            }
            Console.WriteLine("Tutorial complete: " + instance.currentTutorial);
            instance.currentTutorial = null;
            TutorialEvents.OnTutorialComplete?.Invoke();
        }
    }
}
