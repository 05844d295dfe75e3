/*
 * Shows the end-of-run results popup. CalculateScore runs in Start and turns
 * globalData.TotalScore() into three judge scores; higher totals favour higher bands and add
 * chances of forced 10s. After the show animation ends, PopupAnim fills each category bar in turn,
 * reveals the medals, counts up the fan number and then pops in the close button. Tapping
 * "scorePanel" or pressing back stops that coroutine and calls ShowFinalScore, which sets the same
 * end state at once. haveShowFinalScore and haveShowPerfectEffect stop the end state and the
 * fireworks from running twice across the two paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Game;
using TabTale;
using ZenmeNia;

public class FinalScorePopup : TallenorGenericPopupBase {
	[SerializeField]
	private ScoreProgress[] allProgress;
	[SerializeField]
	private Text totalScoreText;
	[SerializeField]
	private ShowNpcMedal[] medalImages;
	[SerializeField]
	private GameObject closeButton;
	[SerializeField]
	private ParticleSystem fireWork;
	[Inject]
	public GameGlobalData globalData { get; set; }
	[Inject]
	public GameRecordStateModel stateModel { get; set; }
	/// <summary>
	/// Holds exactly three judge scores, since at most three forced 10s are added and the fill loop
	/// tops the list up to three; medals read it by index.
	/// </summary>
	private List<float> randomNpcScore;
	private int totalScore = 0;
	private int GetFansNum = 0;
	private float average = 0;
	
	/// <summary>
	/// Set by whichever path reaches the end state first; OnBackButtonPress uses it to choose
	/// between skipping the animation and closing.
	/// </summary>
	private bool haveShowFinalScore = false;
	private bool haveShowPerfectEffect = false;
	private Coroutine popupAnim;
	/// <summary>
	/// Set in CalculateScore when a forced 10 exists, because ShowFinalScore does not run the
	/// per-medal floor check that PopupAnim uses.
	/// </summary>
	private bool havePerfectScore = false;
	protected override void Start ()
	{
		base.Start ();
		totalScoreText.text = string.Empty;
		// Kept at zero scale until PopupAnim finishes or ShowFinalScore forces it to full size.
		closeButton.transform.localScale = Vector3.zero;
		GetFansNum = globalData.CurTimeGetFansNum;
		average = (float)globalData.TotalScore () / 30;
		CalculateScore ();
		// A run with no fans gained still shows 500 to 999, because the integer Random.Range
		// excludes its maximum.
		if (GetFansNum == 0) {
			GetFansNum = UnityEngine.Random.Range (500, 1000);
		}
	}
	
	
	
	protected override void ShowPopup ()
	{
		// Touch stays off during the show animation and is turned back on in OnShowFinished, which
		// is what lets OnBackButtonPress swallow early presses.
		m_MainController.TouchEnable = false;
		base.ShowPopup ();
	}
	
	protected override void OnShowFinished ()
	{
		base.OnShowFinished ();
		// The handle is kept so that both skip paths can stop this coroutine.
		popupAnim = StartCoroutine (PopupAnim ());
		m_MainController.TouchEnable = true;
	}
	
	private IEnumerator PopupAnim ()
	{
		TallenorAudio.PlayOnTarget (gameObject, "sound_effect/button_click_10", true);
		foreach (ScoreProgress progress in allProgress) {
			int typeScore = 0;
			// A value in ContestScores takes precedence over GetScore for the same type;
			// ShowFinalScore uses the same lookup.
			if (globalData.ContestScores.ContainsKey (progress.Type)) {
				typeScore = globalData.ContestScores [progress.Type];
			} else {
				typeScore = globalData.GetScore (progress.Type);
			}
			
			// Each bar waits for the previous one, so the bars fill one after another.
			yield return StartCoroutine (progress.SetProgress (typeScore));
		}
		int i = 0;
		foreach (ShowNpcMedal medal in medalImages) {
			medal.ShowMedal (randomNpcScore [i]);
			yield return new WaitForSeconds (0.3f);
			// Only the forced 10s reach 10 here. judgeScore tops out at 9.9, which floors to 9.
			if (!haveShowPerfectEffect && Mathf.FloorToInt (randomNpcScore [i]) >= 10) {
				haveShowPerfectEffect = true;
				fireWork.Play ();
				TallenorAudio.PlaySound ("sound_effect/contest_08_applauded", false);
			}
			yield return new WaitForSeconds (0.1f);
			
			i++;
		}
		// The looping ping-pong pulse is cancelled below once the count-up has had its 2 seconds.
		LeanTween.scale (totalScoreText.gameObject, Vector3.one * 1.2f, 0.07f).setLoopPingPong ();
		
		LeanTween.value (totalScoreText.gameObject, (float value) => {
			totalScoreText.text = string.Format ("+{0}", Mathf.RoundToInt (value));
		}, 0, GetFansNum, 2);
		yield return new WaitForSeconds (2f);
		
		
		TallenorAudio.StopOnTarget (gameObject);
		
		// Cancelling can leave the text partway through a pulse, so its scale is reset afterwards.
		LeanTween.cancel (totalScoreText.gameObject);
		totalScoreText.transform.localScale = Vector3.one;
		LeanTween.scale (closeButton, Vector3.one, 0.5f).setEase (LeanTweenType.easeOutElastic);
		// From here on the back button falls through to the base close behaviour.
		haveShowFinalScore = true;
		
		
	}
	
	protected override void OnButtonClickWithButtonName (string buttonName)
	{
		if (buttonName.Equals ("scorePanel")) {
			StopCoroutine (popupAnim);
			ShowFinalScore ();
		} else {
			base.OnButtonClickWithButtonName (buttonName);
		}
		
	}
	
	protected override bool OnBackButtonPress ()
	{
		// While touch is disabled, back presses are consumed and do nothing.
		if (m_MainController != null && !m_MainController.TouchEnable) {
			return true;
		}
		
		
		// The first back press skips to the final state and the next one closes.
		if (!haveShowFinalScore) {
			StopCoroutine (popupAnim);
			ShowFinalScore ();
			return true;
		}
		return base.OnBackButtonPress ();
	}
	
	private void ShowFinalScore ()
	{
		if (haveShowFinalScore) {
			return;
		}
		
		haveShowFinalScore = true;
		
		TallenorAudio.StopOnTarget (gameObject);
		LeanTween.cancel (totalScoreText.gameObject);
		totalScoreText.transform.localScale = Vector3.one;
		// The close button's elastic pop may still be running when the user skips, so it is
		// cancelled and set to full size.
		LeanTween.cancel (closeButton);
		closeButton.transform.localScale = Vector3.one;
		int i = 0;
		
		foreach (ScoreProgress progress in allProgress) {
			int typeScore = 0;
			
			if (globalData.ContestScores.ContainsKey (progress.Type)) {
				typeScore = globalData.ContestScores [progress.Type];
			} else {
				typeScore = globalData.GetScore (progress.Type);
			}
			
			progress.SetProgressNoAnim (typeScore);
			medalImages [i].ShowMedalNoAnim (randomNpcScore [i]);
			i++;
		}
		
		totalScoreText.text = string.Format ("+{0}", GetFansNum);
		
		
		// This fires the effect only if PopupAnim was stopped before it reached a 10.
		if (!haveShowPerfectEffect && havePerfectScore) {
			haveShowPerfectEffect = true;
			fireWork.Play ();
			TallenorAudio.PlaySound ("sound_effect/contest_08_applauded", false);
		}
	}
	
	private void CalculateScore ()
	{

		randomNpcScore = new List<float> ();
		int sum = globalData.TotalScore ();
		int[] bandThresholds;
		// Lower totals weight the lower bands. With {0,0,2,6,10}, rand 1–2 gives band 2, 3–6 band
		// 3 and 7–10 band 4.
		if (sum < 150) {
			bandThresholds = new int[]{ 0, 0, 2, 6, 10 };
		} else if (sum < 175) {
			bandThresholds = new int[]{ 0, 1, 4, 8, 10 };
		} else if (sum < 200) {
			bandThresholds = new int[]{ 0, 3, 8, 10, 0 };
		} else if (sum < 225) {
			// A rand of 8–10 out of 1–10 adds one forced 10, a 30% chance.
			if (UnityEngine.Random.Range (1, 11) > 7) {
				randomNpcScore.Add (10);
			} 
			bandThresholds = new int[]{ 2, 6, 10, 0, 0 };
		} else if (sum < 250) {
			// 20% none, 70% one forced 10, 10% two.
			int rand = UnityEngine.Random.Range (1, 11); 
			if (rand <= 2) {
				//do nothing
			} else if (rand <= 9) {
				randomNpcScore.Add (10);
			} else {
				randomNpcScore.Add (10);
				randomNpcScore.Add (10);	
			}
			bandThresholds = new int[]{ 4, 9, 10, 0, 0 };
		} else if (sum < 275) {
			// 10% none, 50% one, 30% two, 10% three.
			int rand = UnityEngine.Random.Range (1, 11); 
			if (rand <= 1) {
				//do nothing
			} else if (rand <= 6) {
				randomNpcScore.Add (10);
			}  else if (rand <= 9) {
				randomNpcScore.Add (10);
				randomNpcScore.Add (10);	
			} else {
				randomNpcScore.Add (10);
				randomNpcScore.Add (10);
				randomNpcScore.Add (10);	
			}
			bandThresholds = new int[]{ 7, 10, 0, 0, 0 };
			
		} else {
			int rand = UnityEngine.Random.Range (1, 11); 
			// rand is at least 1, so this tier always has a forced 10: 30% one, 40% two, 30%
			// three.
			if (rand <= 0) {
				//do nothing
			} else if (rand <= 3) {
				randomNpcScore.Add (10);
			}  else if (rand <= 7) {
				randomNpcScore.Add (10);
				randomNpcScore.Add (10);	
			} else {
				randomNpcScore.Add (10);
				randomNpcScore.Add (10);
				randomNpcScore.Add (10);	
			}
			bandThresholds = new int[]{ 10, 0, 0, 0, 0 };
		}
		
		if (randomNpcScore.Count > 0) {
			// judgeScore never returns 10, so only the forced 10s set this.
			havePerfectScore = true;					
		}
		
		// The integer Random.Range(0, Count) never returns Count, so a new score always goes in
		// front of an existing entry; when a forced 10 exists, it therefore stays in the last
		// slot.
		for (int i = randomNpcScore.Count; i < 3; i++) {
			randomNpcScore.Insert (UnityEngine.Random.Range (0, randomNpcScore.Count), judgeScore (bandThresholds));				
		} 
		
	}
	
	/// <summary>
	/// Each entry is a cumulative threshold out of 10, and the first entry that is at least
	/// rand picks the band. For {0,1,4,8,10}: rand 1 gives band 1, 2–4 band 2, 5–8 band 3, 9–10
	/// band 4. A leading 0 means band 0 is never picked.
	/// </summary>
	private float judgeScore (int[] bandThresholds)
	{
		int rand = UnityEngine.Random.Range (1, 11); 
			
		int score = 0; 
		for (int i=0; i<bandThresholds.Length; i++) {
			if (rand <= bandThresholds [i]) {
				score = i; 
				break; 
			}
		}
		// A band picks a float range, from 9.5–9.9 for band 0 down to 5.0–6.9 for band 4.
		switch (score) {
		case 0:
			return UnityEngine.Random.Range (9.5f, 9.9f); 
		case 1:
			return UnityEngine.Random.Range (9.0f, 9.4f); 
		case 2:
			return UnityEngine.Random.Range (8.0f, 8.9f); 
		case 3:
			return UnityEngine.Random.Range (7.0f, 7.9f); 
		case 4:
			return UnityEngine.Random.Range (5.0f, 6.9f); 
		default:
			return 0; 
		}
	}
	
}
