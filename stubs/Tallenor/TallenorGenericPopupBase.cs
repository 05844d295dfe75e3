// Replacement for the maker's scene/popup framework: the base of popups (show, button clicks, back key, close).
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using strange.extensions.signal.impl;
using TabTale;
using UnityEngine;

/// <summary>Dispatched with the popup's key when a popup closes.</summary>
public class TallenorPopupCloseSignal : Signal<string>
{
}

/// <summary>
/// A popup. Start scales it in and then calls OnShowFinished. Clicks of the buttons inside it come
/// as OnButtonClickWithButtonName; the back key reaches the newest popup first and closes it.
/// </summary>
public class TallenorGenericPopupBase : GameView, IBackButtonListener
{
    /// <summary>Sent by the popup-closed signal, e.g. "howtoplay".</summary>
    [SerializeField]
    protected string m_PopupKey;

    protected TallenorMainController m_MainController;

    private TallenorUIButtonClickSignal buttonClickSignal;
    private TallenorPopupCloseSignal popupCloseSignal;
    private BackButtonService backButtonService;

    protected override void Start()
    {
        base.Start();
        m_MainController = TallenorMainController.Instance;
        ShowPopup();
    }

    protected override void OnRegister()
    {
        base.OnRegister();
        IInjectionBinder binder = Context.firstContext.injectionBinder;
        buttonClickSignal = binder.GetInstance<TallenorUIButtonClickSignal>();
        popupCloseSignal = binder.GetInstance<TallenorPopupCloseSignal>();
        backButtonService = binder.GetInstance<BackButtonService>();
        buttonClickSignal.AddListener(OnButtonClick);
        backButtonService.AddListener(this);
    }

    protected override void OnUnRegister()
    {
        buttonClickSignal.RemoveListener(OnButtonClick);
        backButtonService.RemoveListener(this);
        base.OnUnRegister();
    }

    /// <summary>Scales the popup from 0 to 1 over 0.3 s, then calls OnShowFinished.</summary>
    protected virtual void ShowPopup()
    {
        transform.localScale = Vector3.zero;
        LeanTween.scale(gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(OnShowFinished);
    }

    protected virtual void OnShowFinished()
    {
    }

    /// <summary>A click of a button inside this popup, by its ButtonKey. The base closes on "CloseButton".</summary>
    protected virtual void OnButtonClickWithButtonName(string buttonName)
    {
        if (buttonName == "CloseButton")
            CloseBtnClick();
    }

    /// <summary>Destroys the popup and dispatches the popup-closed signal with m_PopupKey.</summary>
    protected virtual void CloseBtnClick()
    {
        Destroy(gameObject);
        popupCloseSignal.Dispatch(m_PopupKey);
    }

    /// <summary>The back key: closes the popup.</summary>
    protected virtual bool OnBackButtonPress()
    {
        CloseBtnClick();
        return true;
    }

    public bool HandleBackButtonPress()
    {
        return OnBackButtonPress();
    }

    private void OnButtonClick(TallenorUINormalButton button)
    {
        if (button.transform.IsChildOf(transform))
            OnButtonClickWithButtonName(button.ButtonKey);
    }
}
