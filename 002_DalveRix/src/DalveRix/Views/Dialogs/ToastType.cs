/*
 * Severity levels for toast notifications: info, success, warning and error.
 */
namespace DalveRix.Views.Dialogs
{
    public enum ToastType
    {
        Info,
        Success,
        Warning,
        Error
    }
}
