using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// The contest's dance UI; the replay slides its turn banner in.
    /// </summary>
    public class ContestPlayDanceUIControl : MonoBehaviour
    {
        public Text m_TurnText;
    }
}
