// Stand-in (stubs/AccountManagement) for System.DirectoryServices.AccountManagement's PrincipalSearcher: lists
// the user accounts of the query principal's context that match the query.
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalSearcher : IDisposable
    {
        private readonly UserPrincipal _queryFilter;

        public PrincipalSearcher(UserPrincipal queryFilter)
        {
            _queryFilter = queryFilter ?? throw new ArgumentNullException(nameof(queryFilter));
        }

        public IEnumerable<UserPrincipal> FindAll()
        {
            return _queryFilter.Context.FindUsers(_queryFilter.SamAccountName, _queryFilter.UserPrincipalName);
        }

        public void Dispose()
        {
        }
    }
}
