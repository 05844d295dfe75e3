using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// The versus card before a replayed contest: the player's side slides in from the left, then
    /// the battler's from the right, each with avatar, name and rank.
    /// </summary>
    public class GameDanceVSControl : MonoBehaviour
    {
        [SerializeField] GameObject m_PlayerPanel;
        [SerializeField] Image m_PlayerAvatar;
        [SerializeField] Text m_PlayerName;
        [SerializeField] Text m_PlayerRank;
        [SerializeField] GameObject m_BattlerPanel;
        [SerializeField] Image m_BattlerAvatar;
        [SerializeField] Text m_BattlerName;
        [SerializeField] Text m_BattlerRank;

        const float SlideDistance = 1000f;
        const float SlideTime = 0.5f;

        Sprite m_PlayerBlank;
        Sprite m_BattlerBlank;
        bool m_BlankSaved;

        /// <summary>
        /// Puts the avatar image at path on the player's or the battler's side. A missing or
        /// empty path, or a file that is not an image, keeps the blank avatar.
        /// </summary>
        public IEnumerator ProcessDownloadImage(string path, bool isPlayer, Vector2 size)
        {
            SaveBlankAvatars();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                yield break;
            }
            Texture2D texture = new Texture2D((int)size.x, (int)size.y);
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                yield break;
            }
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, size.x, size.y), new Vector2(0.5f, 0.5f));
            if (isPlayer)
            {
                m_PlayerAvatar.sprite = sprite;
            }
            else
            {
                m_BattlerAvatar.sprite = sprite;
            }
        }

        /// <summary>
        /// Shows the player's side and waits until it has slid in.
        /// </summary>
        public IEnumerator ShowVSFirstStep(string name, int rank)
        {
            m_PlayerName.text = name;
            m_PlayerRank.text = GetRankText(rank);
            SlideIn(m_PlayerPanel, -SlideDistance);
            yield return new WaitForSeconds(SlideTime);
        }

        /// <summary>
        /// Shows the battler's side; it slides in while the caller goes on.
        /// </summary>
        public void ShowVSSecondStep(string name, int rank)
        {
            m_BattlerName.text = name;
            m_BattlerRank.text = GetRankText(rank);
            SlideIn(m_BattlerPanel, SlideDistance);
        }

        /// <summary>
        /// Back to the empty card: sides hidden, texts cleared, blank avatars.
        /// </summary>
        public void ResetVs()
        {
            SaveBlankAvatars();
            LeanTween.cancel(m_PlayerPanel);
            LeanTween.cancel(m_BattlerPanel);
            m_PlayerPanel.SetActive(false);
            m_BattlerPanel.SetActive(false);
            m_PlayerName.text = string.Empty;
            m_PlayerRank.text = string.Empty;
            m_BattlerName.text = string.Empty;
            m_BattlerRank.text = string.Empty;
            m_PlayerAvatar.sprite = m_PlayerBlank;
            m_BattlerAvatar.sprite = m_BattlerBlank;
        }

        /// <summary>
        /// Remembers the avatars the card starts with, before anything replaces them.
        /// </summary>
        void SaveBlankAvatars()
        {
            if (m_BlankSaved)
            {
                return;
            }
            m_BlankSaved = true;
            m_PlayerBlank = m_PlayerAvatar.sprite;
            m_BattlerBlank = m_BattlerAvatar.sprite;
        }

        /// <summary>
        /// Rank indexes start at 0, so index 0 reads "No.1".
        /// </summary>
        string GetRankText(int rank)
        {
            return "No." + (rank + 1);
        }

        /// <summary>
        /// The panel rests at local x 0 and comes in from x = from.
        /// </summary>
        void SlideIn(GameObject panel, float from)
        {
            panel.SetActive(true);
            panel.transform.localPosition = new Vector3(from, 0, 0);
            LeanTween.moveLocalX(panel, 0f, SlideTime).setEase(LeanTweenType.easeOutBack);
        }
    }
}
