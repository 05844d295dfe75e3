/*
 * Shows each gold gain as a coin that flies from the tap position to flyToTarget over 0.4 s. When
 * the coin lands, the view plays a sound and reports the value through
 * goldFlyToScoreBarFinishSignal so the score bar animates. It then destroys the coin.
 */
using TallenorPlay;
using Game;
using System.Collections;
using TabTale;
using UnityEngine;

public class GymGoldFlyView : GameView
{
	public GameObject ParentGameObject;

	public GameObject flyToTarget;

    private string starPrefabName = "GymGold";

	[Inject]
    public GymData gymData { get; set; }

	[Inject]
	public SoundManager soundManager{get;set;}
	[Inject]
	public GoldFlyToScoreBarFinishSignal goldFlyToScoreBarFinishSignal{get;set;}

	protected override void OnRegister ()
	{
		base.OnRegister ();
        gymData.gymGenerateStarSignal.AddListener(GenerateStar);	
	}

	protected override void OnUnRegister ()
	{
        gymData.gymGenerateStarSignal.RemoveListener(GenerateStar);	
		base.OnUnRegister ();
	}

    private void GenerateStar(int value, Vector3 pos) {

		float time = 0f;

        // The coin is parented under ParentGameObject, placed at the tap position and drawn last
        // among its siblings so it stays on top.
        GameObject moneyGo = Instantiate(Resources.Load(starPrefabName, typeof(GameObject))) as GameObject;
        moneyGo.transform.SetParent(ParentGameObject.transform);
        moneyGo.transform.position = pos;
        moneyGo.transform.localScale = Vector3.one;
        moneyGo.transform.SetAsLastSibling();

		LeanTween.move(moneyGo, flyToTarget.transform.position, 0.4f);

		TallenorAudio.PlaySound(TallenorAudioID.Button_Click_06, false);

		StartCoroutine(DestroyStar(moneyGo, value));

    }

    /// <summary>
    /// Once the coin arrives (0.4 s) the value is sent to the score bar and the coin is removed.
    /// </summary>
    IEnumerator DestroyStar(GameObject star, int value) {

		yield return new WaitForSeconds(0.4f);

		TallenorAudio.PlaySound(TallenorAudioID.Button_Click_07, false);

		goldFlyToScoreBarFinishSignal.Dispatch(value);

		Destroy(star.gameObject);
	}

}
