namespace Game
{
    /// <summary>
    /// Scenes the game moves between. Each scene is loaded by this name.
    /// </summary>
    public enum TallenorSceneID
    {
        Clinic,
        Contest,
        Spa,
        Hairsalon
    }
}
