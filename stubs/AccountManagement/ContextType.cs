// Stand-in (stubs/AccountManagement) for System.DirectoryServices.AccountManagement's ContextType: the store
// a PrincipalContext searches.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }
}
