/*
 * Builds a shell item id list for a Windows Search results folder that matches a query inside a
 * given scope. Create loads a query parser for the SystemIndex catalog and wraps the scope item in
 * a shell item array. It then configures a search folder factory with the query as display name
 * and the array as scope. It parses the query into a condition, resolves it against the current
 * local time and asks the factory for the folder's id list. The public constructor calls Create,
 * copies the result into itself and disposes the temporary list.
 */
using System;
using RenneBex.Com;
using RenneBex.Com.Search;

namespace RenneBex
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/bb762594(v=vs.85).aspx
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa969393(v=vs.85).aspx
    /// http://social.msdn.microsoft.com/Forums/en-US/vcmfcatl/thread/bab741e5-1abe-4473-a460-3ea58d12f4d3/
    /// </summary>
    public class SearchFolder : ItemIdList
    {
        /// <summary>
        /// The search result folder of the query text within the scope (see <see cref="Create"/>).
        /// </summary>
        public SearchFolder(string query, ItemIdList searchScope) : this(Create(query, searchScope))
        {
        }

        /// <summary>
        /// Copies the list from Create into this instance and then disposes the original, so the
        /// new object owns its own copy.
        /// </summary>
        private SearchFolder(ItemIdList created) : base(CopyItemIdList(created))
        {
            if (created != null)
                created.Dispose();
        }

        public static ItemIdList Create(string query, ItemIdList searchScope)
        {
            // An empty query also raises ArgumentNullException, not only a null one.
            if (string.IsNullOrEmpty(query)) throw new ArgumentNullException("query");

            if (searchScope == null) throw new ArgumentNullException("searchScope");
            // An invalid scope gives null instead of throwing.
            if (searchScope.IsInvalid) return null;

            IQueryParserManager queryParserManager = null;
            // Type.GetTypeFromCLSID with true throws if the class is not registered, so a missing
            // search component surfaces as an exception here (off Windows: REGDB_E_CLASSNOTREG).
            queryParserManager = OSVersion.IsWindows ? Activator.CreateInstance(Type.GetTypeFromCLSID(ShellApi.CLSID_IQueryParserManager, true)) as IQueryParserManager : throw new System.Runtime.InteropServices.COMException(null, unchecked((int)0x80040154));

            IQueryParser queryParser2 = null;
            queryParserManager.CreateLoadedParser("SystemIndex", 1024 /* LOCALE_USER_DEFAULT */, ref ShellApi.IID_IQueryParser, out queryParser2);
            (queryParserManager as IQueryParserManager).InitializeOptions(false, true, queryParser2);

            IShellItemArray itemArray = null;
            // SetScope takes an item array, so the single scope item is wrapped in a one-element
            // array.
            VistaControl.SHCreateShellItemArrayFromShellItem(searchScope.c_, ref ShellApi.IID_IShellItemArray, out itemArray);

            object searchFolderFinder = null;
            searchFolderFinder = Activator.CreateInstance(Type.GetTypeFromCLSID(ShellApi.CLSID_SearchFolderItemFactory, true)) as ISearchFolderItemFactory;
            (searchFolderFinder as ISearchFolderItemFactory).SetDisplayName(query);
            (searchFolderFinder as ISearchFolderItemFactory).SetScope(itemArray);

            // The current local time is the reference point Resolve uses for relative terms in the
            // query.
            ShellApi.NativeMethods.GetLocalTime(out Com.SYSTEMTIME utcTime);

            IQuerySolution querySolution = null;
            queryParser2.Parse(query, null, out querySolution);

            ICondition mainCondition = null;
            IEntity connection = null;
            // GetQuery returns the parsed condition tree, which is then resolved into the final
            // condition for the factory.
            querySolution.GetQuery(out mainCondition, out connection);

            ICondition condition = null;
            querySolution.Resolve(mainCondition, 0x00000040, ref utcTime, out condition);

            IntPtr searchPidl = IntPtr.Zero;
            (searchFolderFinder as ISearchFolderItemFactory).SetCondition(condition);
            (searchFolderFinder as ISearchFolderItemFactory).GetIDList(out searchPidl);

            // The id list from GetIDList is wrapped in a new ItemIdList that the caller then
            // holds.
            return new ItemIdList(searchPidl);
        }
    }
}
