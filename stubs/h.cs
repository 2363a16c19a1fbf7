// Stand-in for the maker's hidden-string reader: it decodes nothing, and cf returns
// string.Empty for every id.
namespace telmeren.Updater
{
    internal static class h
    {
        internal static string cf(int id)
        {
            return string.Empty;
        }
    }
}
