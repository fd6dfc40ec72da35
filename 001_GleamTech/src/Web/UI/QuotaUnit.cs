namespace GleamTech.Web.UI
{
    /// <summary>
    /// The unit of a quota or size limit. A size in a unit is size * 1024^(value + 1) bytes, and the
    /// names are the two letters parsed from values such as "500 MB".
    /// </summary>
    public enum QuotaUnit
    {
        KB = 0,
        MB = 1,
        GB = 2,
        TB = 3
    }
}
