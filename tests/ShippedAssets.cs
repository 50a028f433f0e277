// The content folder the program ships (002_DalveRix/Assets), found from this file's place in the repository.
static class ShippedAssets
{
    static string here([System.Runtime.CompilerServices.CallerFilePath] string file = "") => file;

    public static readonly string folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here()), "..", "002_DalveRix", "Assets"));
}
