// Stands in for Exoa Tutorial Engine's events (Exoa.TutorialEngine.TutorialEvents).
using System;

namespace Exoa.TutorialEngine
{
    /// <summary>
    /// Tutorial notifications.
    /// </summary>
    public class TutorialEvents
    {
        /// <summary>
        /// Called when a tutorial ends.
        /// </summary>
        public static Action OnTutorialComplete;
    }
}
