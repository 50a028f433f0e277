/*
 * Gives the settings class a public parameterless constructor.
 */
namespace DalveRix.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
        }
    }
}
