using UnityEngine;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// A role's entrance (prefab "EnterSceneAnim", with an Animation whose clip sets the time):
    /// the role comes in from m_EnterOffset beside its place, reaches it as the clip ends, then
    /// this object goes away.
    /// </summary>
    public class GameRoleMoveAnimControl : MonoBehaviour
    {
        /// <summary>Where the role starts, from its target position.</summary>
        [SerializeField] Vector3 m_EnterOffset = new Vector3(-4f, 0, 2f);

        TallenorRoleEntity m_Role;
        Vector3 m_StartPos;
        Vector3 m_TargetPos;
        float m_Length;
        float m_Elapsed;

        /// <summary>True from Init until the role has arrived.</summary>
        public bool IsPlaying { get; private set; }

        public void Init(TallenorRoleEntity role, Vector3 targetPos, Vector3 euler)
        {
            Animation ani = GetComponent<Animation>();
            ani.Play();
            m_Length = ani.clip.length;
            m_Elapsed = 0;
            m_Role = role;
            m_TargetPos = targetPos;
            m_StartPos = targetPos + m_EnterOffset;
            m_Role.transform.localPosition = m_StartPos;
            m_Role.transform.localEulerAngles = euler;
            IsPlaying = true;
        }

        void Update()
        {
            if (!IsPlaying)
            {
                return;
            }
            // The role may be torn down mid-entrance when the replay is closed.
            if (m_Role == null)
            {
                Finish();
                return;
            }
            m_Elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(m_Elapsed / m_Length);
            m_Role.transform.localPosition = Vector3.Lerp(m_StartPos, m_TargetPos, t);
            if (t >= 1f)
            {
                m_Role.transform.localPosition = m_TargetPos;
                Finish();
            }
        }

        void Finish()
        {
            IsPlaying = false;
            Destroy(gameObject);
        }
    }
}
