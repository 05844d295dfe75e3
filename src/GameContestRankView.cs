/*
 * Runs the contest result screen, player against battler. ResultPanelAnim calls SetContestScore,
 * takes the player's three category scores and fans, and derives the battler's. For the first
 * shows it uses scripted battler scores, and otherwise a random one averaged with the player's. It
 * then slides in the panel, fills the bars, flies the icons and raises both fan meters category by
 * category, and sets playerWin. FansStarAnim then flies heart objects to the fan counter and
 * counts selfOriFans up to selfTargetFans.
 */
using UnityEngine;
using System.Collections;
using TabTale;
using ZenmeNia;
using Game;
using UnityEngine.UI;
public class GameContestRankView : GameView
{
	[SerializeField]
	GameObject m_ResultUIMask;
	[SerializeField]
	GameObject m_ResultUIParent;
	
	[SerializeField]
	ParticleSystem m_PlayerParticle;
	[SerializeField]
	ParticleSystem m_BattlerParticle;
	
	[SerializeField]
	Transform m_PlayerIconTarget;
	[SerializeField]
	Transform m_BattlerIconTarget;
	
	[SerializeField]
	Text m_PlayerScore;
	[SerializeField]
	Transform m_PlayerScoreProcessParent;
	[SerializeField]
	Text m_PlayerName;
	[SerializeField]
	Text m_BattlerScore;
	[SerializeField]
	Transform m_BattlerScoreProcessParent;
	[SerializeField]
	Text m_BattlerName;
	[SerializeField]
	GameObject[] m_PlayerFlyIcons;
	[SerializeField]
	ParticleSystem[] m_PlayerTralling;
	[SerializeField]
	ParticleSystem[] m_PlayerBoom;
	[SerializeField]
	Image[] m_PlayerProcess;
	[SerializeField]
	Text[] m_PlayerTexts;
	[SerializeField]
	GameObject[] m_BattlerFlyIcons;
	[SerializeField]
	ParticleSystem[] m_BattlerTralling;
	[SerializeField]
	ParticleSystem[] m_BattlerBoom;
	[SerializeField]
	Image[] m_BattlerProcess;
	[SerializeField]
	Text[] m_BattlerTexts;
	[SerializeField]
	Text m_SelfFansText;
	[SerializeField]
	Transform m_FansStarTarget;
	[SerializeField]
	Transform m_SelfFansParent;
	
	[Inject]
	public GameGlobalData gameGlobalData { get; set; }
	[Inject]
	public GameRecordStateModel recordStateModel { get; set; }
	
	[Inject]
	public ContestData contestData { get; set; }
	
	/// <summary>
	/// Taken in Start, before this result is added; it is the start point of the final count-up.
	/// </summary>
	private int selfOriFans;
	private int selfTargetFans;
	
	/// <summary>
	/// Shows with ShowCompleteTimes below this use the scripted BattlerFTUEScore entries.
	/// </summary>
	int FTUECount = 5;
	int panelTargetY = 25;
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		selfOriFans = recordStateModel.CharacterFans;
		m_SelfFansText.text = selfOriFans.ToString ();
	}
	
	public void ControlMask (bool isShow)
	{
		m_ResultUIMask.SetActive (isShow);
	}
	
	public IEnumerator ResultPanelAnim ()
	{
		m_BattlerName.text = contestData.battlerName;
		m_PlayerName.text = "You";
		int curPlayerFans = 0;
		int curBattlerFans = 0;
		
		float[] playerScores = new float[m_PlayerFlyIcons.Length];
		float[] battlerScores = new float[m_BattlerFlyIcons.Length];
		float[] playerRealScores = new float[m_PlayerFlyIcons.Length];
		float[] battlerRealScores = new float[m_BattlerFlyIcons.Length];
		int playerScore = 0;
		int battlerScore = 0;
		int playerFans = 0;
		int battlerFans = 0;
		
		float meterTopFans = 0;
		
		
		// This must run before the ContestScores lookups below, which expect all three keys to be
		// present.
		gameGlobalData.SetContestScore (recordStateModel.ShowCompleteTimes);
		
		
		playerScores [0] = gameGlobalData.ContestScores [ScoreType.Style];
		playerScores [1] = gameGlobalData.ContestScores [ScoreType.Fiteness];
		playerScores [2] = gameGlobalData.ContestScores [ScoreType.Floor];
		playerScore = (int)(playerScores [0] + playerScores [1] + playerScores [2]);
		playerFans = gameGlobalData.CurTimeGetFansNum;
		
		
		
		
		//如果进行FTUE，那就算出所有数值
		if (recordStateModel.ShowCompleteTimes < FTUECount)
		{
			//提前算出
			battlerScore = gameGlobalData.BattlerFTUEScore [recordStateModel.ShowCompleteTimes - 1];
			// The battler's fans scale the player's fans by the score ratio: with player score
			// 240, 600 fans and battler score 200, this gives (int)(600/240*200) = 500.
			battlerFans = (int)((float)playerFans / playerScore * battlerScore);
			
			// Integer thirds with the remainder on the third one: 200 gives 66, 66 and 68.
			battlerScores [0] = battlerScore / 3;
			battlerScores [1] = battlerScore / 3;
			battlerScores [2] = battlerScore / 3 + battlerScore % 3;
			// Player fans split by each category's share of the score, with the last taking the
			// remainder so the three add up to playerFans: 80/240*600 = 200.
			playerRealScores [0] = (int)(playerScores [0] / playerScore * playerFans);
			playerRealScores [1] = (int)(playerScores [1] / playerScore * playerFans);
			playerRealScores [2] = playerFans - playerRealScores [0] - playerRealScores [1];
			
			battlerRealScores [0] = (int)(battlerScores [0] / battlerScore * battlerFans);
			battlerRealScores [1] = (int)(battlerScores [1] / battlerScore * battlerFans);
			battlerRealScores [2] = battlerFans - battlerRealScores [0] - battlerRealScores [1];
			// The meter's top is 1.5 times the player's fans.
			meterTopFans = (int)(playerFans * 1.5f);
			
			
		}
		else
		{
			
			// The integer Random.Range excludes MaxBattlerScore; the random draw is averaged with
			// playerScore using integer division.
			battlerScore = (playerScore + UnityEngine.Random.Range (gameGlobalData.MinBattlerScore, gameGlobalData.MaxBattlerScore)) / 2;
			battlerFans = (int)((float)playerFans / playerScore * battlerScore);
			
			battlerScores [0] = battlerScore / 3;
			battlerScores [1] = battlerScore / 3;
			battlerScores [2] = battlerScore / 3 + battlerScore % 3;
			// Only the first two categories are set here; the third is set below as the remainder.
			for (int i = 0; i < playerRealScores.Length - 1; i ++)
			{
				if (playerScores [i] != 0)
				{
					// With BaseFansGain 300, score 80, ShowFactor 5 and 10 completed shows, this
					// gives (int)(300*80/300) + 5*10 = 130.
					playerRealScores [i] = (int)(gameGlobalData.BaseFansGain * playerScores [i] / 300) + gameGlobalData.ShowFactor * recordStateModel.ShowCompleteTimes;
				}
				else
				{
					playerRealScores [i] = 0;
				}
				
				
				
				battlerRealScores [i] = battlerFans / 3;
			}
			
			// The meter's top is 1.1 times the base gain plus the show bonus.
			meterTopFans = (gameGlobalData.BaseFansGain + gameGlobalData.ShowFactor * recordStateModel.ShowCompleteTimes) * 1.1f;
			
			playerRealScores [2] = playerFans - playerRealScores [0] - playerRealScores [1];
			// The battler's fans are split into integer thirds, with the remainder on the third
			// category.
			battlerRealScores [2] = battlerFans / 3 + battlerFans % 3;
		}
		
		
		m_ResultUIParent.gameObject.SetActive (true);
		TallenorAudio.PlaySound ("sound_effect/score_sequence", false);
		yield return new WaitForSeconds (0.4f);
		LeanTween.moveLocalY (m_ResultUIParent, panelTargetY, 1).setEase (LeanTweenType.easeOutBack);
		
		yield return new WaitForSeconds (1);
		
		for (int i = 0; i < m_PlayerFlyIcons.Length; i ++)
		{
			// The bar shows the score out of 100, so fillAmount reaches 1 at 100.
			LeanTween.value (gameObject, 0, playerScores [i], 0.5f).setOnUpdate ((float percent) => {
				int value = (int)percent;
				m_PlayerTexts [i].text = value.ToString () + "/100";
				m_PlayerProcess [i].fillAmount = percent / 100;		
			});
			
			LeanTween.value (gameObject, 0, battlerScores [i], 0.5f).setOnUpdate ((float percent) => {
				int value = (int)percent;
				m_BattlerTexts [i].text = value.ToString () + "/100";
				m_BattlerProcess [i].fillAmount = percent / 100;
			});
			
			
			yield return new WaitForSeconds (0.5f);
			
			LeanTween.move (m_PlayerFlyIcons [i].gameObject, m_PlayerIconTarget.position, 0.5f);
			LeanTween.scale (m_PlayerFlyIcons [i].gameObject, Vector3.zero, 0.5f);
			
			LeanTween.move (m_BattlerFlyIcons [i].gameObject, m_BattlerIconTarget.position, 0.5f);
			LeanTween.scale (m_BattlerFlyIcons [i].gameObject, Vector3.zero, 0.5f);
			
			m_PlayerTralling [i].Play ();
			m_BattlerTralling [i].Play ();
			
			yield return new WaitForSeconds (0.5f);
			
			m_PlayerTralling [i].Stop ();
			m_BattlerTralling [i].Stop ();
			
			m_PlayerBoom [i].Play ();
			m_BattlerBoom [i].Play ();

			// Both meter tweens write this before reading it.
			float height = 0;
			m_PlayerParticle.Play ();
			m_BattlerParticle.Play ();
			
			// Each category raises the meter from the running total by that category's gain,
			// mapped linearly onto local Y -348..0 against meterTopFans.
			LeanTween.value (gameObject, curPlayerFans, curPlayerFans + playerRealScores [i], 0.5f).setOnUpdate ((float percent) => {

				// Maps fans onto -348..0, with 0 at -348. With meterTopFans 450, 225 fans gives
				// -174.
				height = -348 + percent / meterTopFans * 348;
				m_PlayerScoreProcessParent.SetLocal_Y (height);
				int value = (int)percent;
				m_PlayerScore.text = value.ToString ();
				
				
			});
			
			LeanTween.value (gameObject, curBattlerFans, curBattlerFans + battlerRealScores [i], 0.5f).setOnUpdate ((float percent) => {
				height = -348 + percent / meterTopFans * 348;
				
				m_BattlerScoreProcessParent.SetLocal_Y (height);
				int value = (int)percent;
				m_BattlerScore.text = value.ToString ();
			});
			
			yield return new WaitForSeconds (0.5f);
			// The running totals advance by the truncated gains after the 0.5-second wait that
			// matches the tweens.
			curPlayerFans += (int)playerRealScores [i];
			curBattlerFans += (int)battlerRealScores [i];
			m_PlayerParticle.Stop ();
			m_BattlerParticle.Stop ();
		}
		selfTargetFans = selfOriFans + playerFans;
		// A tie counts as a win for the player.
		if (playerFans >= battlerFans)
		{
			gameGlobalData.playerWin = true;
		}
		else
		{
			gameGlobalData.playerWin = false;
		}
		// Started as a separate coroutine, so the hearts keep moving after this coroutine ends 1.8
		// seconds later.
		StartCoroutine (FansStarAnim ());
		
		yield return new WaitForSeconds (1.8f);
	}
	
	public IEnumerator FansStarAnim ()
	{
		// Four hearts are spawned at the player icon, 0.05 seconds apart.
		for (int i = 0; i < 4; i ++)
		{
			FansStarView star = TallenorLoad.Instantiate<FansStarView> (
				                    "FansHeart", m_SelfFansParent, TallenorLoad.TransStayOption.Local);
			star.MoveAnim = FansStarMoveAnim;
			star.transform.position = m_PlayerIconTarget.position;
			star.MoveAnim (star);
			yield return new WaitForSeconds (0.05f);
		}
		// The count-up starts 2.1 seconds after the last spawn, while each heart's MoveAnim takes
		// 2.3 seconds in total.
		yield return new WaitForSeconds (2.1f);
		LeanTween.scale (m_FansStarTarget.gameObject, Vector3.one * 1.2f, 0.15f).setOnComplete (() => {
			LeanTween.scale (m_FansStarTarget.gameObject, Vector3.one, 0.15f);
		});
		
		LeanTween.value (m_SelfFansText.gameObject, (float percent) => {
			int value = (int)percent;
			m_SelfFansText.text = value.ToString ();
		}, selfOriFans, selfTargetFans, 0.8f);
		yield return new WaitForSeconds (0.8f);
		// Sets the exact target, since the tween's last update is truncated to an int.
		m_SelfFansText.text = selfTargetFans.ToString ();
	}
	
	private void FansStarMoveAnim (FansStarView star)
	{
		StartCoroutine (MoveAnim (star));
	}
	
	private IEnumerator MoveAnim (FansStarView star)
	{
		// Drops the heart to a random x between -115 and 0.5 at y -308, then bounces it up to -250
		// and back down.
		Vector3 targetPos = new Vector3 (UnityEngine.Random.Range (-115, 0.5f), -308, 0);
		LeanTween.moveLocal (star.gameObject, targetPos, 0.6f).setOnComplete (() =>
		{
			TallenorAudio.PlaySound (TallenorAudioID.Button_Click_05, false);
			LeanTween.moveLocalY (star.gameObject, -250, 0.3f).setOnComplete (() =>
			{
				LeanTween.moveLocalY (star.gameObject, -308, 0.3f);
			});
		});
		// 1.2 seconds covers the 0.6-second drop and the two 0.3-second bounces.
		yield return new WaitForSeconds (1.2f);
		TallenorAudio.PlaySound (TallenorAudioID.Button_Click_05, false);
		yield return new WaitForSeconds (0.5f);
		LeanTween.move (star.gameObject, m_FansStarTarget.position, 0.6f);
		LeanTween.scale (star.gameObject, Vector3.one * 0.2f, 0.6f).setOnComplete (() => {
			TallenorAudio.PlaySound (TallenorAudioID.Button_Click_07, false);
			// The heart is hidden, not destroyed, when it reaches the counter.
			star.gameObject.SetActive (false);
		});
	}
}
