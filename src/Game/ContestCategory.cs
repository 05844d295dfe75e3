namespace Game
{
    /// <summary>
    /// Whose music plays during the replay: nobody's (cheering), the player's or the battler's.
    /// </summary>
    public enum DanceStatus
    {
        NoPlay,
        PlayerPlay,
        BattlerPlay
    }

    public enum RoleType
    {
        Player,
        Oppenont
    }

    /// <summary>
    /// Stage effect kinds. Records store the number, so the order must not change.
    /// </summary>
    public enum ContestCategory
    {
        Light,
        Smoke,
        Firework,
        BodyEffect
    }

    public static class PartyCategoryExtensions
    {
        /// <summary>
        /// The effect prefab's path in Resources: Firework index 2 gives "ContestEffect/Firework_2".
        /// </summary>
        public static string GetItemScenePrefabsName(this ContestCategory category, int index)
        {
            return string.Format("ContestEffect/{0}_{1}", category, index);
        }
    }
}
