/*
 * A contract for deciding whether a file name passes the given search options.
 */
namespace RenneBex
{
    public interface IFileMatcher
    {
        bool FileMatches(SearchOptions p_SearchOptions, string filename);
    }
}
