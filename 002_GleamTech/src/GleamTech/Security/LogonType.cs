namespace GleamTech.Security
{
    /// <summary>
    /// The kinds of Windows logon (the values of LogonUser's dwLogonType).
    /// </summary>
    public enum LogonType
    {
        LogonUser = 2,
        Network = 3,
        NewCredentials = 9
    }
}
