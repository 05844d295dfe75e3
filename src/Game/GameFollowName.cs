using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// A name tag that stays above a role.
    /// </summary>
    public class GameFollowName : MonoBehaviour
    {
        [SerializeField] Text m_NameText;
        /// <summary>Where the tag sits from the followed role: above its head.</summary>
        [SerializeField] Vector3 m_Offset = new Vector3(0, 2.2f, 0);
        Transform m_Target;

        public void InitFollowParent(Transform target, string name)
        {
            m_Target = target;
            m_NameText.text = name;
            transform.position = target.position + m_Offset;
        }

        void LateUpdate()
        {
            if (m_Target != null)
            {
                transform.position = m_Target.position + m_Offset;
            }
        }
    }
}
