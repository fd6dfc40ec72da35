namespace GleamTech.Security
{
    /// <summary>
    /// The kinds of Windows logon (the values of LogonUser's dwLogonType).
    /// </summary>
    public enum LogonType
    {
        LogonUser = 2,
        Interactive = LogonUser,
        Network = 3,
        NetworkCleartext = 8,
        NewCredentials = 9
    }
}
