namespace Game
{
    /// <summary>
    /// Ids of the game's roles.
    /// </summary>
    public static class GameRoleID
    {
        public const string Ava = "Ava";
        public const string Coach = "Coach";
    }
}
