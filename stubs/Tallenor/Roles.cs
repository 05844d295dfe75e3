// Plain stand-in for the maker's avatar roles (dress, animation, shaping, makeup): keeps the values it is given.
using System.Collections.Generic;
using TallenorPlay;
using UnityEngine;

namespace TallenorPlay
{
    /// <summary>The body layer a dress item covers; items on a layer can be shown and hidden together.</summary>
    public enum TallenorDressCoverLayer { None, Head_Glasses, Top_Necklace, Top_Elbow }
}

namespace ZenmeNia
{
    /// <summary>Builds roles: a GameObject with the role components, a child "Model" with an Animator, and the dress items "head" and "body".</summary>
    public class TallenorRoleControl
    {
        /// <summary>What the player's own role wears.</summary>
        public List<string> MainRoleDress = new List<string> { "hair_001", "jacket_001", "glasses_001", "necklace_001", "elbow_001", "top_001", "shoes_001" };

        public TallenorRoleEntity CreateTempRole(string configId, string name, Transform parent, bool withShadow = true)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            GameObject model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            model.AddComponent<Animator>();

            TallenorRoleEntity entity = go.AddComponent<TallenorRoleEntity>();
            entity.configId = configId;
            go.AddComponent<TallenorRoleAnimation>();
            go.AddComponent<TallenorRoleDress>();
            go.AddComponent<TallenorRoleShadow>().enabled = withShadow;
            entity.Dress.AddDressItem(new List<string> { "head", "body" });
            return entity;
        }

        /// <summary>The player's own role, named "Player", dressed with MainRoleDress.</summary>
        public TallenorRoleEntity CreateMainRole(Transform parent)
        {
            TallenorRoleEntity entity = CreateTempRole("Player", "Player", parent);
            entity.Dress.AddDressItem(MainRoleDress);
            return entity;
        }
    }

    /// <summary>On the role's root object. Also holds the values ShapingRoleData and MakeupNewControl are given.</summary>
    public class TallenorRoleEntity : MonoBehaviour
    {
        public string configId;
        public string roleId;
        public GameRoleShapeData shapeData;
        public GameMakeupData makeupData;
        public int hairColorIndex;
        public int skinColorIndex;
        public Dictionary<TallenorMakeupCategory, int> makeup = new Dictionary<TallenorMakeupCategory, int>();

        public TallenorRoleAnimation Animation { get { return GetComponent<TallenorRoleAnimation>(); } }
        public TallenorRoleDress Dress { get { return GetComponent<TallenorRoleDress>(); } }
        public TallenorRoleShadow Shadow { get { return GetComponent<TallenorRoleShadow>(); } }
    }

    /// <summary>
    /// Plays CCAnimationData clips on the role's Animator and times them. When a clip ends it plays the
    /// next one of a PlayList, else, with auto-switch on, the next clip from the ISceneAnimationData.
    /// </summary>
    public class TallenorRoleAnimation : MonoBehaviour
    {
        Animator m_Animator;
        ISceneAnimationData m_Data;
        bool m_AutoSwitch = true;
        CCAnimationData m_Current;
        float m_Time;
        float m_Length;
        List<CCAnimationData> m_List;
        int m_ListIndex;

        /// <summary>The Animator on the child "Model".</summary>
        public Animator animator
        {
            get
            {
                if (m_Animator == null)
                {
                    m_Animator = transform.Find("Model").GetComponent<Animator>();
                }
                return m_Animator;
            }
        }

        public void SetAnimatorController(string name)
        {
            animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(name);
        }

        public void SetAnimationData(ISceneAnimationData data)
        {
            m_Data = data;
        }

        /// <summary>On by default.</summary>
        public void SetAutoSwithEnable(bool on)
        {
            m_AutoSwitch = on;
        }

        /// <summary>Plays the clip at once (dropping any PlayList): animator state, voice, and a fresh timer.</summary>
        public void Play(CCAnimationData data)
        {
            m_List = null;
            PlayClip(data);
        }

        /// <summary>Plays the clips one after another.</summary>
        public void PlayList(List<CCAnimationData> list)
        {
            m_List = new List<CCAnimationData>(list);
            m_ListIndex = 0;
            if (m_List.Count > 0)
            {
                PlayClip(m_List[0]);
            }
        }

        public float GetAnimatinClipLength(CCAnimationData data)
        {
            return Resources.Load<AnimationClip>(data.clipName).length;
        }

        void PlayClip(CCAnimationData data)
        {
            m_Current = data;
            m_Time = 0;
            m_Length = GetAnimatinClipLength(data);
            animator.Play(data.clipName);
            if (!string.IsNullOrEmpty(data.voiceName))
            {
                TallenorAudio.PlaySound(data.voiceName);
            }
        }

        void Update()
        {
            // Nothing is timed once the animator holds its pose (playback) or plays a state set from outside.
            if (m_Current == null || animator.recorderMode == AnimatorRecorderMode.Playback)
            {
                return;
            }
            if (animator.currentState != m_Current.clipName)
            {
                m_Current = null;
                m_List = null;
                return;
            }
            m_Time += Time.deltaTime * animator.speed;
            // A looping clip never ends.
            if (m_Time < m_Length || m_Current.wrapMode == WrapMode.Loop)
            {
                return;
            }

            m_Current = null;
            if (m_List != null && m_ListIndex + 1 < m_List.Count)
            {
                m_ListIndex++;
                PlayClip(m_List[m_ListIndex]);
                return;
            }
            m_List = null;
            if (m_AutoSwitch && m_Data != null)
            {
                Play(m_Data.GetNextAnimData());
            }
        }
    }

    /// <summary>
    /// The role's dress items: child objects named after the item id, each with a SkinnedMeshRenderer of
    /// that name holding one Material of that name. An item replaces the item of its category.
    /// </summary>
    public class TallenorRoleDress : MonoBehaviour
    {
        readonly List<TallenorDressItemModelSet> m_Items = new List<TallenorDressItemModelSet>();

        /// <summary>Adds the item; an item of the same category is removed (the same id is kept as it is).</summary>
        public void AddDressItem(string id)
        {
            if (GetDressItem(id) != null)
            {
                return;
            }
            string category = CategoryOf(id);
            foreach (TallenorDressItemModelSet old in GetDressItemsByCategory(category))
            {
                m_Items.Remove(old);
                old.gameObject.SetActive(false);
                Destroy(old.gameObject);
            }

            GameObject go = new GameObject(id);
            go.transform.SetParent(transform, false);
            SkinnedMeshRenderer renderer = go.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMaterial = new Material(id);
            TallenorDressItemHolder holder = new TallenorDressItemHolder { id = id, category = category, coverLayer = CoverLayerOf(category) };
            m_Items.Add(new TallenorDressItemModelSet(holder, new Renderer[] { renderer }, go));
        }

        public void AddDressItem(List<string> ids)
        {
            foreach (string id in ids)
            {
                AddDressItem(id);
            }
        }

        /// <summary>The item with that id, or null.</summary>
        public TallenorDressItemModelSet GetDressItem(string id)
        {
            return m_Items.Find(item => item.ItemHolder.id == id);
        }

        /// <summary>The items of that category (an empty list when none).</summary>
        public List<TallenorDressItemModelSet> GetDressItemsByCategory(string category)
        {
            return m_Items.FindAll(item => item.ItemHolder.category == category);
        }

        public void SetDressItemsActiveByCategory(string category, bool on)
        {
            foreach (TallenorDressItemModelSet item in GetDressItemsByCategory(category))
            {
                item.gameObject.SetActive(on);
            }
        }

        public void SetDressItemsActiveByCoverLayer(TallenorDressCoverLayer layer, bool on)
        {
            foreach (TallenorDressItemModelSet item in m_Items.FindAll(i => i.ItemHolder.coverLayer == layer))
            {
                item.gameObject.SetActive(on);
            }
        }

        /// <summary>The id up to the first '_' ("hair_001" gives "hair"), or the whole id.</summary>
        static string CategoryOf(string id)
        {
            int cut = id.IndexOf('_');
            return cut < 0 ? id : id.Substring(0, cut);
        }

        static TallenorDressCoverLayer CoverLayerOf(string category)
        {
            switch (category)
            {
                case "glasses": return TallenorDressCoverLayer.Head_Glasses;
                case "necklace": return TallenorDressCoverLayer.Top_Necklace;
                case "elbow": return TallenorDressCoverLayer.Top_Elbow;
                default: return TallenorDressCoverLayer.None;
            }
        }
    }

    /// <summary>One dress item on a role: what it is, its renderers, and its object.</summary>
    public class TallenorDressItemModelSet
    {
        public GameObject gameObject;

        public TallenorDressItemModelSet(TallenorDressItemHolder holder, Renderer[] renderers, GameObject go)
        {
            ItemHolder = holder;
            ItemRenderers = renderers;
            gameObject = go;
        }

        public TallenorDressItemHolder ItemHolder { get; private set; }
        public Renderer[] ItemRenderers { get; private set; }
    }

    public class TallenorDressItemHolder
    {
        public string id;
        public string category;
        public TallenorDressCoverLayer coverLayer;
    }

    /// <summary>The role's ground shadow; keeps the height it is frozen at.</summary>
    public class TallenorRoleShadow : MonoBehaviour
    {
        public float freezeY;

        public void EnableFollowFreezeY(float y)
        {
            freezeY = y;
        }
    }

    /// <summary>Body shape, colours and hat handling; the values are kept on the TallenorRoleEntity.</summary>
    public class ShapingRoleData
    {
        public void SetRoleData(TallenorRoleEntity role, string roleId, bool applyShape)
        {
            role.roleId = roleId;
        }

        public void SetRoleData(TallenorRoleEntity role, GameRoleShapeData data)
        {
            role.shapeData = data;
        }

        public void HideFlag(TallenorRoleEntity role)
        {
        }

        /// <summary>Whether the role wears an item of category "hat".</summary>
        public bool IsHasHat(TallenorRoleEntity role)
        {
            return role.Dress.GetDressItemsByCategory("hat").Count > 0;
        }

        /// <summary>Hides the hair items.</summary>
        public void SetHatRemoveHair(TallenorRoleEntity role)
        {
            role.Dress.SetDressItemsActiveByCategory("hair", false);
        }

        public void SetAllMakeupData(TallenorRoleEntity role, GameMakeupData data)
        {
            role.makeupData = data;
        }

        public void SetHairColor(TallenorRoleEntity role, int index)
        {
            role.hairColorIndex = index;
        }

        public void SetSkinColor(TallenorRoleEntity role, int index)
        {
            role.skinColorIndex = index;
        }
    }

    public static class MakeupNewControl
    {
        /// <summary>Keeps the index for that makeup category on the role.</summary>
        public static void ChangeMakeupTexture(TallenorRoleEntity role, TallenorMakeupCategory category, int index)
        {
            role.makeup[category] = index;
        }
    }

    public enum TallenorMakeupCategory { Eyecolor }

    /// <summary>A role's body shape, as recorded.</summary>
    public class GameRoleShapeData
    {
    }

    /// <summary>A role's makeup, as recorded.</summary>
    public class GameMakeupData
    {
    }
}
