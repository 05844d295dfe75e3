// Replacement for the maker's scene/popup framework: the base of views, injected from the context at Start.
using strange.extensions.context.impl;
using strange.extensions.mediation.api;
using UnityEngine;

/// <summary>
/// A view: Start fills its [Inject] properties from the current context and registers it (adds its
/// listeners); OnDestroy unregisters it if it was registered.
/// </summary>
public class GameView : MonoBehaviour, IView
{
    private bool registered;

    protected virtual void Start()
    {
        Context.firstContext.injectionBinder.Inject(this);
        registered = true;
        OnRegister();
    }

    protected virtual void OnRegister()
    {
        AddListeners();
    }

    protected virtual void OnUnRegister()
    {
        RemoveListeners();
    }

    protected virtual void AddListeners()
    {
    }

    protected virtual void RemoveListeners()
    {
    }

    protected virtual void OnDestroy()
    {
        if (registered)
        {
            registered = false;
            OnUnRegister();
        }
    }
}
