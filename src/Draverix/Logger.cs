namespace Draverix
{
    /// <summary>
    /// Logger of the player; named by an alias only, nothing calls it.
    /// </summary>
    public class Logger
    {
    }
}
