using UnityEngine;

namespace Game
{
    /// <summary>
    /// The replay's pause button: shows the play icon while paused, the pause icon otherwise.
    /// </summary>
    public class GamePauseButtonView : MonoBehaviour
    {
        [SerializeField] GameObject m_PauseIcon;
        [SerializeField] GameObject m_PlayIcon;

        public void changeStatus(bool isPause)
        {
            m_PlayIcon.SetActive(isPause);
            m_PauseIcon.SetActive(!isPause);
        }
    }
}
