// Replacement for the maker's scene/popup framework: a scene's module, binding its signals and data.
using strange.extensions.context.impl;
using UnityEngine;

/// <summary>
/// One per scene. Awake binds the scene's signals and data into the context, so the scene's views
/// find them at Start; OnDestroy unbinds them.
/// </summary>
public class TallenorSceneModuleBase : MonoBehaviour
{
    protected virtual void Awake()
    {
        if (Context.firstContext == null)
            new Context();
        InitSignals();
        InitDatas();
    }

    protected virtual void OnDestroy()
    {
        CleanDatas();
        CleanSignals();
    }

    protected virtual void InitSignals()
    {
    }

    protected virtual void InitDatas()
    {
    }

    protected virtual void CleanSignals()
    {
    }

    protected virtual void CleanDatas()
    {
    }

    protected void Bind<T>()
    {
        Context.firstContext.injectionBinder.Bind<T>();
    }

    protected void Unbind<T>()
    {
        Context.firstContext.injectionBinder.Unbind<T>();
    }
}
