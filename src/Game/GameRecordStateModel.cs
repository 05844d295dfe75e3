using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// The player's progress: fans, shows completed and one-time flags (kept in memory).
    /// </summary>
    public class GameRecordStateModel
    {
        public int CharacterFans;

        public int ShowCompleteTimes;

        Dictionary<string, bool> flags = new Dictionary<string, bool>();

        public bool HasKey(string key)
        {
            return flags.ContainsKey(key);
        }

        public void SetData(string key, bool value)
        {
            flags[key] = value;
        }
    }
}
