// Plain stand-in for the Unity engine: media components and assets keep state only (cameras, renderers, materials, textures, particles, audio, animation).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2 }

    public class Camera : Behaviour
    {
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first active and enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects)
                    if (go.tag == "MainCamera")
                        foreach (Component c in go.components)
                            if (c is Camera cam && cam.isActiveAndEnabled) return cam;
                return null;
            }
        }

        /// <summary>Stand-in: identity.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        /// <summary>Stand-in: identity.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Canvas : Behaviour { }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool ownMaterial;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetFirst(value); ownMaterial = false; }
        }

        /// <summary>This renderer's own copy of its first material, made on first get.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    Material shared = sharedMaterial;
                    SetFirst(shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material("Default-Material (Instance)"));
                    ownMaterial = true;
                }
                return m_Materials[0];
            }
        }

        public Material[] materials
        {
            // This returns a copy of the array holding the shared materials as they are. Unity's
            // getter gives this renderer its own instance of every material.
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        void SetFirst(Material m)
        {
            if (m_Materials.Length == 0) m_Materials = new Material[1];
            m_Materials[0] = m;
        }

        internal override void OnCloned()
        {
            m_Materials = (Material[])m_Materials.Clone();
            ownMaterial = false;
        }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class MeshRenderer : Renderer { }

    /// <summary>Colours and textures by property name.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        /// <summary>An unset colour reads white.</summary>
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.white; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }

        internal override Object CloneAsset() { return new Material(this); }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored, unlike Unity's Texture2D, which keeps its size.
        /// </summary>
        public Texture2D(int width, int height) { }

        /// <summary>Stand-in: true for non-empty bytes.</summary>
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Width, height and depth are ignored here, unlike Unity.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Rect and pivot are ignored, and only the texture's name is kept.
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public class ParticleSystem : Component
    {
        bool playing;

        /// <summary>
        /// Stays true until Stop is called. A non-looping system in Unity stops playing by itself
        /// once its duration has run and its particles are gone.
        /// </summary>
        public bool isPlaying { get { return playing; } }

        /// <summary>Plays this system and the ones below it.</summary>
        public void Play() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = true; }

        public void Stop() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = false; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    /// <summary>Keeps play state; a non-looping clip stops after its length of game time.</summary>
    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float played;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            paused = false;
            played = 0;
        }

        public void Pause()
        {
            if (!playing) return;
            playing = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            playing = true;
        }

        public void Stop()
        {
            playing = paused = false;
            played = 0;
        }

        void Update()
        {
            if (!playing || loop || clip == null) return;
            played += Time.deltaTime;
            if (played >= clip.length - 1e-5f) Stop();
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// Unity's AnimationClip has a parameterless constructor and works out its length from its
        /// curves. Here the length is fixed at construction.
        /// </summary>
        public AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; private set; }
        public AnimationClip clip { get; private set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
    }

    /// <summary>Named clips; Play runs one for its length of scaled game time. Enumerates its AnimationStates.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();
        AnimationClip m_Clip;
        AnimationState current;
        float remaining;

        /// <summary>The default clip (the first added if unset).</summary>
        public AnimationClip clip { get { return m_Clip; } }

        public bool isPlaying { get { return current != null; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(newName, clip));
            if (m_Clip == null) m_Clip = clip;
        }

        public bool Play()
        {
            foreach (AnimationState s in states) if (s.clip == m_Clip) return Begin(s);
            return false;
        }

        public bool Play(string animation)
        {
            foreach (AnimationState s in states) if (s.name == animation) return Begin(s);
            Debug.LogError("The animation state " + animation + " could not be played because it couldn't be found!");
            return false;
        }

        bool Begin(AnimationState s)
        {
            current = s;
            remaining = s.length;
            return true;
        }

        public int GetClipCount() { return states.Count; }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

        void Update()
        {
            if (current == null) return;
            remaining -= Time.deltaTime;
            if (remaining <= 1e-5f) current = null;
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            states = new List<AnimationState>(states);
        }
    }

    public enum AnimatorRecorderMode { Offline, Playback }

    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state) { this.state = state; }

        /// <summary>
        /// Only an exact match with the string given to Play counts, whereas Unity also accepts the
        /// state's full path, such as a layer-prefixed name.
        /// </summary>
        public bool IsName(string name) { return state == name; }
    }

    /// <summary>Keeps the state last played (currentState, for the host), speed and playback mode.</summary>
    public class Animator : Behaviour
    {
        /// <summary>The state last given to Play.</summary>
        public string currentState;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorRecorderMode recorderMode { get; private set; }

        public void Play(string stateName) { currentState = stateName; }

        /// <summary>
        /// Layer and normalizedTime are ignored, so playback always restarts nowhere in particular
        /// and stays on one layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }

        /// <summary>
        /// layerIndex is ignored, and a state given to Play shows here at once. In Unity, the
        /// switch only appears after the Animator's next update.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(currentState); }

        public void StartPlayback() { recorderMode = AnimatorRecorderMode.Playback; }

        public void StopPlayback() { recorderMode = AnimatorRecorderMode.Offline; }
    }

    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController(string name) { this.name = name; }
    }

    /// <summary>A base controller with clips replaced per state name.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() : base("") { }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get { return clips.TryGetValue(name, out AnimationClip c) ? c : null; }
            set { clips[name] = value; }
        }
    }
}
