using System;
using System.Collections.Generic;

/// <summary>
/// Countries known to the game. The replay flow sets the recorded player's country; its flag
/// is a texture in Resources.
/// </summary>
public class CountryJsonData
{
    static CountryJsonData s_Instance;
    public static CountryJsonData Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new CountryJsonData();
            }
            return s_Instance;
        }
    }

    /// <summary>Two-letter code of the recorded player's country, such as "us".</summary>
    public string recordCountry;

    const string DefaultFlag = "Flags/flag_default";
    Dictionary<string, string> m_FlagPaths;

    public CountryJsonData()
    {
        m_FlagPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "us", "Flags/flag_us" },
            { "gb", "Flags/flag_gb" },
            { "cn", "Flags/flag_cn" },
            { "fr", "Flags/flag_fr" },
            { "de", "Flags/flag_de" },
            { "jp", "Flags/flag_jp" },
            { "br", "Flags/flag_br" },
            { "il", "Flags/flag_il" },
        };
    }

    /// <summary>
    /// The recorded country's flag path; an unknown or unset country gives the default flag.
    /// </summary>
    public string GetRecordCountryIcon()
    {
        string path;
        if (!string.IsNullOrEmpty(recordCountry) && m_FlagPaths.TryGetValue(recordCountry, out path))
        {
            return path;
        }
        return DefaultFlag;
    }
}
