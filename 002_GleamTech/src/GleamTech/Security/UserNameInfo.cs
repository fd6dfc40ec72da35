namespace GleamTech.Security
{
    /// <summary>
    /// The parts of a user name written as <c>user</c>, <c>DOMAIN\user</c> or <c>user@domain</c>.
    /// </summary>
    public class UserNameInfo
    {
        public UserNameInfo(string userName)
        {
            UserName = userName;

            var backslash = userName.IndexOf('\\');
            var at = userName.LastIndexOf('@');
            if (backslash >= 0)
            {
                Domain = userName.Substring(0, backslash);
                UserNameWithoutDomain = userName.Substring(backslash + 1);
            }
            else if (at >= 0)
            {
                Domain = userName.Substring(at + 1);
                UserNameWithoutDomain = userName.Substring(0, at);
            }
            else
            {
                Domain = string.Empty;
                UserNameWithoutDomain = userName;
            }
        }

        public string UserName { get; }

        public string Domain { get; }

        public string UserNameWithoutDomain { get; }
    }
}
