using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// A judge's medal showing the judge's score with one decimal, e.g. "9.5".
    /// </summary>
    public class ShowNpcMedal : MonoBehaviour
    {
        [SerializeField]
        private Text m_ScoreText;

        /// <summary>
        /// Shows the score and scales the medal in from 0 over 0.3 s.
        /// </summary>
        public void ShowMedal(float score)
        {
            ShowMedalNoAnim(score);
            transform.localScale = Vector3.zero;
            LeanTween.scale(gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack);
        }

        public void ShowMedalNoAnim(float score)
        {
            LeanTween.cancel(gameObject);
            m_ScoreText.text = score.ToString("0.0", CultureInfo.InvariantCulture);
            transform.localScale = Vector3.one;
        }
    }
}
