using System;

namespace GleamTech.Security
{
    /// <summary>
    /// Type of logon opperation to perform. 
    /// </summary>
    public enum LogonProvider
    {
        /// <summary>
        ///  Default. For ADSI this is "LOGON32_PROVIDER_DEFAULT"
        /// </summary>
        Default = 0,
        /// <summary>
        /// Windows NT 3.5 and above 
        /// </summary>
        WinNt35 = 1,
        /// <summary>
        /// Windows NT 4.0 and above 
        /// </summary>
        WinNt40 = 2,
        /// <summary>
        /// Windows NT 5.0 and above 
        /// </summary>
        WinNt50 = 3
    }
}
