namespace Game
{
    /// <summary>
    /// Game-centre counters, kept in memory.
    /// </summary>
    public class GameCenterData
    {
        public static GameCenterData Instance { get; } = new GameCenterData();

        /// <summary>
        /// Workouts completed in this run of the program.
        /// </summary>
        public int CompleteTimes { get; private set; }

        public void AddCompleteTimes()
        {
            CompleteTimes++;
        }
    }
}
