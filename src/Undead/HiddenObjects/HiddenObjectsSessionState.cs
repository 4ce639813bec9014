/*
 * How a finished session ended; HiddenObjectsController.Finish sets it before reporting the
 * session.
 */
namespace Undead.HiddenObjects
{
    public enum HiddenObjectsSessionState
    {
        Won,
        Lost,
        Abandoned
    }
}
