// Stands in for Exoa Tutorial Engine's controller (Exoa.TutorialEngine.TutorialController).
namespace Exoa.TutorialEngine
{
    /// <summary>
    /// Tutorial settings.
    /// </summary>
    public class TutorialController
    {
        /// <summary>
        /// Whether the user may skip the tutorial.
        /// </summary>
        public static bool IsSkippable;
    }
}
