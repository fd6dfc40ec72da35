// Stand-in (stubs/AccountManagement) for System.DirectoryServices.AccountManagement's UserPrincipal: a user
// account found in a PrincipalContext, or, given to a PrincipalSearcher, the query whose SamAccountName and
// UserPrincipalName (with "*" wildcards) the accounts must match.
namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal : IDisposable
    {
        public UserPrincipal(PrincipalContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        internal PrincipalContext Context { get; }

        public string SamAccountName { get; set; }

        public string UserPrincipalName { get; set; }

        public string DisplayName { get; internal set; }

        public string EmailAddress { get; internal set; }

        public string Description { get; internal set; }

        public void Dispose()
        {
        }
    }
}
