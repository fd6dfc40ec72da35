/// <summary>
/// Converts lengths among meters, centimeters and inches with fixed factors. Each conversion is a
/// single multiply or divide, so InchesToCentimeters(1) gives 2.54 and MetersToInches(1) gives
/// about 39.37.
/// </summary>
internal static class UnitConversion
{
    private const double CentimetersPerMeter = 100;
    private const double CentimetersPerInch = 2.54;
    /// <summary>
    /// Equals 100 / 2.54.
    /// </summary>
    private const double InchesPerMeter = 39.37007874015748;

    public static double MetersToCentimeters(double x)
    {
        return x * CentimetersPerMeter;
    }

    public static double CentimetersToMeters(double x)
    {
        return x / CentimetersPerMeter;
    }

    public static double MetersToInches(double x)
    {
        return x * InchesPerMeter;
    }

    public static double InchesToMeters(double x)
    {
        return x / InchesPerMeter;
    }

    public static double InchesToCentimeters(double x)
    {
        return x * CentimetersPerInch;
    }

    public static double CentimetersToInches(double x)
    {
        return x / CentimetersPerInch;
    }
}
