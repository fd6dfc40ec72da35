namespace GleamTech.FileVista.Models
{
    /// <summary>
    /// Where a user's account lives. Stored as its number in [User].[Type]; the users of databases
    /// older than 6.5 became Application users (Update6_5 sets 0).
    /// </summary>
    public enum UserType
    {
        Application = 0,
        ActiveDirectoryDs = 1,
        ActiveDirectoryLds = 2,
        Machine = 3
    }
}
