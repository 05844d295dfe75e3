/*
 * Closes the how-to-play popup when the button named GymDescCloseButton is pressed. Other names go
 * only to the base handler.
 */
using TallenorPlay;
using Game;
using strange.extensions.mediation.api;

public class GymHowToPlayPopupView : TallenorGenericPopupBase
{
    protected override void OnButtonClickWithButtonName(string buttonName)
    {
        base.OnButtonClickWithButtonName(buttonName);

        switch (buttonName)
        {
            case "GymDescCloseButton":
                CloseBtnClick();
                break;
        }
    }
}
