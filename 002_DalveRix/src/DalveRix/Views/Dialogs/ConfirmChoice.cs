/*
 * Negative, neutral and positive choices for a confirmation prompt.
 */
namespace DalveRix.Views.Dialogs
{
    public enum ConfirmChoice
    {
        Negative,
        Neutral,
        Positive
    }
}
