using System;

/// <summary>
/// Region-dependent formatting: the game sets the player's region (ISO 3166 country code) and shows
/// temperatures, given in Celsius, in the unit that region uses.
/// </summary>
public static class LocalisationUtils
{
    private static readonly string[] k_fahrenheitRegions = { "US", "BS", "BZ", "KY", "PW", "LR", "FM", "MH" };

    private static bool s_usesFahrenheit;

    public static void SetRegion(string region)
    {
        s_usesFahrenheit = Array.IndexOf(k_fahrenheitRegions, (region ?? string.Empty).Trim().ToUpperInvariant()) >= 0;
    }

    public static float LocaliseTemperature(float celsius)
    {
        return s_usesFahrenheit ? celsius * 9f / 5f + 32f : celsius;
    }

    public static string TemperatureSymbol
    {
        get { return s_usesFahrenheit ? "°F" : "°C"; }
    }
}
