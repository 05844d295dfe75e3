using System.Collections.Generic;

/// <summary>
/// Countries known to the game. The replay flow sets the recorded player's country; its flag
/// is a texture in Resources.
/// </summary>
public class CountryJsonData
{
    public static CountryJsonData Instance { get; } = new CountryJsonData();

    /// <summary>Two-letter code of the recorded player's country, such as "us".</summary>
    public string recordCountry;

    /// <summary>Countries with a flag, "Flags/flag_" + code.</summary>
    static readonly HashSet<string> s_FlagCountries = new HashSet<string>()
    {
        "us", "gb", "cn", "fr", "de", "jp", "br", "il"
    };

    /// <summary>
    /// The recorded country's flag path; an unknown or unset country gives the default flag.
    /// </summary>
    public string GetRecordCountryIcon()
    {
        return s_FlagCountries.Contains(recordCountry) ? "Flags/flag_" + recordCountry : "Flags/flag_default";
    }
}
