namespace Game
{
    /// <summary>
    /// Kind of tap button the gym spawns. A double button is two halves, each tapped on its own.
    /// </summary>
    public enum ButtonType
    {
        None,
        One,
        Double
    }
}
