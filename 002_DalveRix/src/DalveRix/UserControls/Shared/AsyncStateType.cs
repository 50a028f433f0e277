/*
 * Loading, empty, error and offline states for asynchronously loaded content.
 */
namespace DalveRix.UserControls.Shared
{
    public enum AsyncStateType
    {
        Loading,
        Empty,
        Error,
        Offline
    }
}
