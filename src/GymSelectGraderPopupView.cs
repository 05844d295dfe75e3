/*
 * Lets the player pick a difficulty. Each button stores its grade in GymData, dispatches
 * gymSelectGrade and closes the popup. Closing any other way counts as Easy.
 */
using TallenorPlay;
using Game;
using strange.extensions.mediation.api;

public class GymSelectGraderPopupView : TallenorGenericPopupBase
{
	[Inject]
	public GymData gymData{ get; set;}
	
    protected override void OnButtonClickWithButtonName(string buttonName)
    {
        base.OnButtonClickWithButtonName(buttonName);

        switch (buttonName)
        {
            case "EasyButton":
                gymData.gymCrtGrade = GYMGrade.Easy;
				gymData.gymSelectGrade.Dispatch();
                // The base close is called directly, so the override below does not replace the
                // chosen grade with Easy.
                base.CloseBtnClick();
                break;
            case "MediumButton":
                gymData.gymCrtGrade = GYMGrade.Normal;
				gymData.gymSelectGrade.Dispatch();
                base.CloseBtnClick();
                break;
            case "HardButton":
                gymData.gymCrtGrade = GYMGrade.Hard;
				gymData.gymSelectGrade.Dispatch();
                base.CloseBtnClick();
                break;
        }
    }

    protected override void CloseBtnClick()
    {
        gymData.gymCrtGrade =GYMGrade.Easy;
		gymData.gymSelectGrade.Dispatch();
        base.CloseBtnClick();
    }
}
