/*
 * General is 0 and is the default; the other members name specific resource failures.
 */
using System.Security;
using GleamTech.IO;

namespace GleamTech.Reflection
{
    public enum AssemblyResourceExceptionKind
    {
        General,
        ResourceNotFound,
        ResourceOpenError
    }
}
