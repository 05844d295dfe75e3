/*
 * Get loads the file's flat key-to-text JSON object into a static dictionary on first use, then
 * answers every call from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace Game
{
    /// <summary>
    /// Texts by key, read once from Data/localization.json beside the program.
    /// </summary>
    public static class GameLocalization
    {
        private static Dictionary<string, string> texts;

        public static string Get(string key)
        {
            if (texts == null)
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Data", "localization.json");
                texts = JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(path));
            }

            // An absent key throws KeyNotFoundException instead of returning null.
            return texts[key];
        }
    }
}
