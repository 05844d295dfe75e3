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

        private int m_FillRun;

        /// <summary>
        /// Fills the bar from 0 to score over 0.5 s; a later SetProgress or SetProgressNoAnim ends it.
        /// </summary>
        public IEnumerator SetProgress(int score)
        {
            int run = ++m_FillRun;
            float time = 0;
            while (time < FillTime)
            {
                if (run != m_FillRun)
                    yield break;
                time += Time.deltaTime;
                ShowScore(Mathf.Lerp(0, score, time / FillTime));
                yield return null;
            }
            ShowScore(score);
        }

        public void SetProgressNoAnim(int score)
        {
            m_FillRun++;
            ShowScore(score);
        }

        void ShowScore(float score)
        {
            m_Progress.fillAmount = score / 100;
            m_ScoreText.text = (int)score + "/100";
        }
    }
}
