using strange.extensions.signal.impl;

/// <summary>
/// Asks for stars to be generated; the arguments are the two numbers the sender passes (the
/// clinic sends 5 and 13 per tool).
/// </summary>
public class GenerateStarSingal : Signal<int, int>
{ }

namespace Game
{
    /// <summary>
    /// A scene is being left; the argument is the scene that ends.
    /// </summary>
    public class EndSceneSignal : Signal<TallenorSceneID>
    { }

    /// <summary>
    /// A flying coin has reached the score bar; the argument is the score it carries.
    /// </summary>
    public class GoldFlyToScoreBarFinishSignal : Signal<int>
    { }
}
