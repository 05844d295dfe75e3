namespace Game
{
    /// <summary>
    /// The three contest categories, each scored out of 100.
    /// </summary>
    public enum ScoreType
    {
        Style,
        Fiteness,
        Floor
    }
}
