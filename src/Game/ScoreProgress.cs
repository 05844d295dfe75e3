using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// One category's score bar: a filled image and a "score/100" text.
    /// </summary>
    public class ScoreProgress : MonoBehaviour
    {
        public ScoreType Type;

        [SerializeField]
        private Image m_Progress;

        [SerializeField]
        private Text m_ScoreText;

        const float FillTime = 0.5f;

        /// <summary>
        /// Fills the bar from 0 to score over 0.5 s.
        /// </summary>
        public IEnumerator SetProgress(int score)
        {
            float time = 0;
            while (time < FillTime)
            {
                time += Time.deltaTime;
                ShowScore(Mathf.Lerp(0, score, time / FillTime));
                yield return null;
            }
            ShowScore(score);
        }

        public void SetProgressNoAnim(int score)
        {
            ShowScore(score);
        }

        void ShowScore(float score)
        {
            m_Progress.fillAmount = score / 100;
            m_ScoreText.text = (int)score + "/100";
        }
    }
}
