// Replacement for the maker's scene/popup framework: loads prefabs and assets, copies and parents them.
using UnityEngine;

/// <summary>Loads a prefab (by Resources path or given), puts a copy under a parent, and returns it.</summary>
public static class TallenorLoad
{
    /// <summary>Local keeps the prefab's local transform; Non resets it (zero position and rotation, scale one).</summary>
    public enum TransStayOption
    {
        Non,
        Local
    }

    public static GameObject Instantiate(string path, Transform parent, TransStayOption option)
    {
        return Instantiate(Resources.Load<GameObject>(path), parent, option);
    }

    public static GameObject Instantiate(GameObject prefab, Transform parent, TransStayOption option)
    {
        GameObject copy = Object.Instantiate(prefab);
        Place(copy, parent, option);
        return copy;
    }

    /// <summary>The copy's T.</summary>
    public static T Instantiate<T>(string path, Transform parent, TransStayOption option) where T : Component
    {
        return Instantiate(path, parent, option).GetComponent<T>();
    }

    public static T Instantiate<T>(GameObject prefab, Transform parent, TransStayOption option) where T : Component
    {
        return Instantiate(prefab, parent, option).GetComponent<T>();
    }

    /// <summary>Like Instantiate, but makes an empty object named after path where nothing is at path.</summary>
    public static GameObject InstantiateOrCreate(string path, Transform parent, TransStayOption option)
    {
        GameObject prefab = Resources.Load(path) as GameObject;
        if (prefab != null)
            return Instantiate(prefab, parent, option);
        GameObject created = new GameObject(path);
        Place(created, parent, option);
        return created;
    }

    /// <summary>A copy of the asset at path (so a Material can be changed without touching the asset).</summary>
    public static T InstantiateOrCreateAssets<T>(string path) where T : Object
    {
        return Object.Instantiate(Resources.Load<T>(path));
    }

    private static void Place(GameObject gameObject, Transform parent, TransStayOption option)
    {
        Transform transform = gameObject.transform;
        transform.SetParent(parent, false);
        if (option == TransStayOption.Non)
        {
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;
        }
    }
}
