using UnityEngine;

namespace Game
{
    /// <summary>
    /// Marks the replay's dance positions object; nothing is called on it.
    /// </summary>
    public class DancePosControl : MonoBehaviour
    {
    }
}
