/// <summary>
/// Gathers four compile-time string constants, two license names and two license keys, so other
/// code can refer to them by name.
/// </summary>
internal static class LicenseKeys
{
    public const string ProductLicenseNameFirst = "GleamTech.License.8978347";

    public const string SecondaryLicenseKey = "YOUR-SECONDARY-LICENSE-KEY";

    public const string ProductLicenseNameSecond = "GleamTech.License.3812675";

    public const string PrimaryLicenseKey = "YOUR-PRIMARY-LICENSE-KEY";
}
