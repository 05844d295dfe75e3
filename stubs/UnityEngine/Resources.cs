// Plain stand-in for the Unity engine: Resources (assets the host adds, blank placeholders otherwise) and SceneManager (scenes the host registers).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Assets by path. A path nobody added gives a cached blank placeholder of the asked type, named after the path.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> placeholders = new Dictionary<(string, Type), Object>();

        /// <summary>Host: puts an asset under a path. A GameObject becomes an asset: out of the scene, no messages, not found by Find.</summary>
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject go) Engine.MakeAsset(go);
        }

        /// <summary>What was added under the path, else null.</summary>
        public static Object Load(string path)
        {
            return assets.TryGetValue(path, out Object o) ? o : null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (assets.TryGetValue(path, out Object o) && systemTypeInstance.IsInstanceOfType(o)) return o;
            if (placeholders.TryGetValue((path, systemTypeInstance), out o)) return o;
            o = Placeholder(path, systemTypeInstance);
            if (o != null) placeholders[(path, systemTypeInstance)] = o;
            return o;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>No-op.</summary>
        public static void UnloadUnusedAssets() { }

        static Object Placeholder(string path, Type type)
        {
            if (type == typeof(GameObject)) return new GameObject(path, false);
            if (type == typeof(AudioClip)) return new AudioClip(path, 1f);
            if (type == typeof(AnimationClip)) return new AnimationClip(path, 1f);
            if (type == typeof(Sprite))
            {
                Sprite s = Sprite.Create(new Texture2D(2, 2) { name = path }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
                s.name = path;
                return s;
            }
            if (type == typeof(Material)) return new Material(path);
            if (type == typeof(RuntimeAnimatorController)) return new RuntimeAnimatorController(path);
            return null;
        }

        /// <summary>Engine.Reset: every asset is destroyed and forgotten.</summary>
        internal static void Clear()
        {
            foreach (Object o in assets.Values) Drop(o);
            foreach (Object o in placeholders.Values) Drop(o);
            assets.Clear();
            placeholders.Clear();
        }

        static void Drop(Object o)
        {
            if (o is GameObject go) Engine.MarkDestroyed(go);
            else if (!ReferenceEquals(o, null)) o.destroyed = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Scenes are built by code the host registers under a name.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string activeScene = "";

        /// <summary>Host: registers the code that builds a scene.</summary>
        public static void AddScene(string name, Action build) { scenes[name] = build; }

        public static Scene GetActiveScene() { return new Scene { name = activeScene }; }

        /// <summary>Destroys the scene's root objects (not DontDestroyOnLoad ones) and builds the named scene.
        /// Inside a frame this happens at its end (the last name wins); from the host, at once.</summary>
        public static void LoadScene(string sceneName) { Engine.RequestLoad(sceneName); }

        internal static void LoadNow(string name)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && ReferenceEquals(go.transform.parentTransform, null) && !go.keep) Engine.DestroyNow(go);
            Engine.CompleteDestroys();
            activeScene = name;
            if (scenes.TryGetValue(name, out Action build)) build();
            else Debug.LogError("Scene '" + name + "' couldn't be loaded: no such scene was built");
        }

        internal static void Clear()
        {
            scenes.Clear();
            activeScene = "";
        }
    }
}
