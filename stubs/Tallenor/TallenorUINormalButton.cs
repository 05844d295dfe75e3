// Replacement for the maker's scene/popup framework: the UI button and its click signal.
using strange.extensions.context.impl;
using strange.extensions.signal.impl;
using TabTale;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TabTale
{
    /// <summary>Dispatched with the button on every click of a TallenorUINormalButton.</summary>
    public class TallenorUIButtonClickSignal : Signal<TallenorUINormalButton>
    {
    }
}

/// <summary>A button: a click dispatches TallenorUIButtonClickSignal with the button.</summary>
public class TallenorUINormalButton : MonoBehaviour, IPointerClickHandler
{
    /// <summary>The object's name.</summary>
    public string ButtonKey
    {
        get { return gameObject.name; }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Context.firstContext.injectionBinder.GetInstance<TallenorUIButtonClickSignal>().Dispatch(this);
    }
}
