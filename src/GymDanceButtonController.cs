/*
 * Runs the gym tapping minigame. When the start signal arrives, it spawns one or two tap targets
 * on a timer and keeps combo, score and perfect counts on the HUD. It also moves the character
 * through its stages as gold rises. StartGame launches the jump stage and the OnLoop spawner.
 * OnButtonClick adds gold: crossing 33 starts the balance stage, 66 starts the rotate stage, and
 * 100 starts the ending. All counters live in the injected GymData, and Start resets them for each
 * session.
 */
using TallenorPlay;
using Game;
using System;
using System.Collections;
using TabTale;
using UnityEngine;
using UnityEngine.UI;

public class GymDanceButtonController : GameView
{
    [SerializeField]
    private GameObject CombooButPanel;

    [SerializeField]
    private GameObject CombooPanel;

    [SerializeField]
    private GameObject ScorePanel;

    [SerializeField]
    private GameObject PerfectPanel;

    [SerializeField]
    private GameObject m_PausePanle;

    /// <summary>
    /// Taken from the panel objects by InitCombooAndScore rather than serialized.
    /// </summary>
    private Text CombooNumText;

    private Text ScoreNumText;

    private Text PerfectNumText;   

	private GymRotateGame rotateGame;

	private GymRotateGameMiddle rotateGameMiddle;

	private GymDumbbellGame dumbbellGame;

	private GymJumpGame jumpGame;

	private GymTurnAfterGame turnAfterGame;

	private GymBalanceGame balanceGame;

	private GymBalanceGameMiddle balanceGameMiddle;

	private GYMType curType;

    [Inject]
    public GymData gymData { get; set; }

    [Inject]
    public GoldFlyToScoreBarFinishSignal goldFlyToScoreBarFinishSignal { get; set; }

	/// <summary>
	/// Counts the targets spawned so far, with a double button counted as two. It is the
	/// denominator of the perfect counter, shown as PerfectNum/maxCount, for example 4/7.
	/// </summary>
	private int maxCount = 0;

    protected override void Start()
    {
        base.Start();

        // Resets the shared counters so the HUD and the gold thresholds begin from zero.
        gymData.gameState = GYMGameState.None;
        gymData.goldScore = 0;
        gymData.CombooNum = 0;
        gymData.ScoreNum = 0;
        gymData.PerfectNum = 0;

        // OnLoop spawns nothing until this flag becomes true.
        gymData.isCanCreateGymBtn = false;

        // Every stage component must sit on this same GameObject, because each is found with
        // GetComponent here.
        rotateGame = GetComponent<GymRotateGame>();
		rotateGameMiddle = GetComponent<GymRotateGameMiddle>();
		dumbbellGame = GetComponent<GymDumbbellGame>();
		jumpGame = GetComponent<GymJumpGame>();
		turnAfterGame = GetComponent<GymTurnAfterGame>();
		balanceGame = GetComponent<GymBalanceGame>();
		balanceGameMiddle = GetComponent<GymBalanceGameMiddle>();

        InitCombooAndScore();
	}

    protected override void AddListeners()
    {
        base.AddListeners();
        gymData.gymMissSignal.AddListener(OnButtonMiss);
        gymData.gymClickButtonSignal.AddListener(OnButtonClick);
        gymData.gymClickPerfectSignal.AddListener(OnClickPerfect);
        gymData.gymStartGameSignal.AddListener(StartGame);
        goldFlyToScoreBarFinishSignal.AddListener(OnbuttonEffectOver);
    }

    protected override void RemoveListeners()
    {
        gymData.gymMissSignal.RemoveListener(OnButtonMiss);
        gymData.gymClickButtonSignal.RemoveListener(OnButtonClick);
        gymData.gymClickPerfectSignal.RemoveListener(OnClickPerfect);
        gymData.gymStartGameSignal.RemoveListener(StartGame);
        goldFlyToScoreBarFinishSignal.RemoveListener(OnbuttonEffectOver);

        // The win loop never ends by itself, so it is stopped when listeners are removed.
        if (winAnimationCoroutine != null)
        {
            StopCoroutine(winAnimationCoroutine);
        }

        base.RemoveListeners();
    }

    /// <summary>
    /// A repeated start signal is ignored while the state is already Start, so a second OnLoop
    /// spawner is not started.
    /// </summary>
    private void StartGame() {

        if (gymData.gameState == GYMGameState.Start)
        {
            return;
        }

        gymData.gameState = GYMGameState.Start;

        curType = GYMType.Jump;
        jumpGame.LaunchGame();

        StartCoroutine(OnLoop());
    }

    /// <summary>
    /// While gold is below 100, spawns one button every delayTime seconds if the state is Start and
    /// spawning is allowed. Otherwise it checks again each frame, which is how a pause (state Stop)
    /// halts spawning.
    /// </summary>
    IEnumerator OnLoop()
    {
        while (gymData.goldScore < 100)
        {
            if (gymData.gameState == GYMGameState.Start && gymData.isCanCreateGymBtn) {
                RandomButton(gymData.gymCrtGrade);

                yield return new WaitForSeconds(gymData.delayTime);
            }
            else {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Picks the animation speed from the grade, then chooses one or two targets. Random.Range(0,
    /// 100) yields 0 to 99, and values above DoubleButtonRatio give a single button. With a ratio
    /// of 30, rolls 0 to 30 give a double, 31 chances in 100. A grade outside the three cases
    /// leaves speed at 0.
    /// </summary>
    private ButtonType RandomButton(GYMGrade grade) {

        float speed = 0f;
        ButtonType bt = ButtonType.None;
        switch (grade)
        {
            case GYMGrade.Easy:
                speed =  0.833f; break;
            case GYMGrade.Normal:
                speed = 0.94f; break;
            case GYMGrade.Hard:
                speed = 0.970f; break;
        }

        bt = UnityEngine.Random.Range(0, 100) > gymData.DoubleButtonRatio ? ButtonType.One : ButtonType.Double;

        GenerButton(bt, speed);

        return bt;
    }

    /// <summary>
    /// Instantiates the matching prefab under CombooButPanel and places it using a position from
    /// GymData, starting from the score text's position. It then sets the speed and refreshes the
    /// perfect counter, since maxCount has just grown.
    /// </summary>
    private void GenerButton(ButtonType type, float speed) {

        switch (type)
        {
            case ButtonType.One:

				maxCount++;

                GameObject one = TallenorLoad.Instantiate(Resources.Load("Catwalk_Button_One") as GameObject, CombooButPanel.transform, TallenorLoad.TransStayOption.Non);
                DanceSceneButton danceSceneButton = one.GetComponent<DanceSceneButton>();
                Vector3 startPos = ScoreNumText.transform.position;
                danceSceneButton.SetButtonPosition(gymData.getDanceOneButtonData(), true, startPos);
                danceSceneButton.SetAnimSpeed(speed);
                break;

            case ButtonType.Double:

				maxCount += 2;

				GameObject two = TallenorLoad.Instantiate(Resources.Load("Catwalk_Button_Double") as GameObject, CombooButPanel.transform, TallenorLoad.TransStayOption.Non);
                DanceSceneDoubleButton danceSceneDoubleButton = two.GetComponent<DanceSceneDoubleButton>();
                Vector3 startPos2 = ScoreNumText.transform.position;
                danceSceneDoubleButton.setButtonPosition(gymData.getDanceTwoButtonData(), true, startPos2);
				danceSceneDoubleButton.SetAnimSpeed(speed);
                break;
        }

        PerfectNumText.text = gymData.PerfectNum + "/" + maxCount;
    }

    /// <summary>
    /// A miss plays the miss sound, breaks the combo and refreshes the HUD at once.
    /// </summary>
    private void OnButtonMiss() {

        TallenorAudio.PlaySound("sound_effect/contest_miss", false);

        gymData.CombooNum = 0;
        UpdateCombooAndScore();
    }

    /// <summary>
    /// Handles a hit: raises the combo and its best value, adds the score, queues a combo text
    /// refresh, then grants gold and starts any stage whose threshold this gain crosses.
    /// </summary>
    private void OnButtonClick(int score, Vector3 pos) {

        gymData.CombooNum++;

        if (gymData.MaxCombooNum < gymData.CombooNum) {
            gymData.MaxCombooNum = gymData.CombooNum;
        }

        gymData.ScoreNum += score;

        // Restarting the coroutine means several hits in one frame produce a single text update
        // with the latest count.
        if (combooAnim != null) {
            StopCoroutine(combooAnim);
        }
        combooAnim = StartCoroutine(OnClickAction());


        // Integer Random.Range excludes its maximum, so Easy always gains 3, Normal gains 2 or 3,
        // and Hard gains 1 or 2.
        int goldGain = gymData.gymCrtGrade == GYMGrade.Easy ? UnityEngine.Random.Range(3, 4) :
                                            (gymData.gymCrtGrade == GYMGrade.Normal ? UnityEngine.Random.Range(2, 4) : UnityEngine.Random.Range(1, 3));

        // Thresholds are tested against the score before the gain is added, so each fires once.
        // For example, with goldScore 31 and a gain of 3, the new total of 34 crosses 33 and
        // starts the balance stage. A gain of at most 3 cannot cross two thresholds in one hit.
        if (gymData.goldScore < 33 && ( gymData.goldScore + goldGain >= 33 ))
        {			
			StartCoroutine(StartBalance());
        }

        if (gymData.goldScore < 66 && (gymData.goldScore + goldGain >= 66))
        {
			StartCoroutine(StartRotate());
        }

        if (gymData.goldScore < 100 && (gymData.goldScore + goldGain >= 100))
        {
			StartCoroutine(StopGame());
        }
        // The gold total changes only after the checks. The star signal makes GymGoldFlyView fly a
        // coin from the tap position, and when it lands the value comes back through
        // OnbuttonEffectOver.
        gymData.goldScore += goldGain;
        gymData.gymGenerateStarSignal.Dispatch(goldGain, pos);
    }

	Coroutine combooAnim;

	Coroutine PerfectAnim;

	Coroutine winAnimationCoroutine;

    private void OnClickPerfect() {

        gymData.PerfectNum++;

		if (PerfectAnim != null)
		{
			StopCoroutine(PerfectAnim);
		}
		PerfectAnim = StartCoroutine(playPerfectAnim());
    }

	/// <summary>
	/// Waiting to the end of the frame gives one text update for several perfect hits in that
	/// frame.
	/// </summary>
	IEnumerator playPerfectAnim()
	{
        yield return new WaitForEndOfFrame();
        PerfectNumText.text = gymData.PerfectNum + "/" + maxCount;
		PerfectAnim = null;
	}


    IEnumerator OnClickAction() {

        yield return new WaitForEndOfFrame();

        CombooNumText.text = gymData.CombooNum.ToString();


        combooAnim = null;
    }

    /// <summary>
    /// Runs when a coin reaches the score bar. A value of zero does not animate the score.
    /// </summary>
    private void OnbuttonEffectOver(int score) {

        if (score > 0) {
            StartCoroutine(ScoreAnim());
        }
    }

    /// <summary>
    /// Tweens the score text from the number it shows now to GymData.ScoreNum over 0.3 s, so the
    /// on-screen score catches up only when the coin lands. The text must therefore always hold a
    /// plain integer, as UpdateCombooAndScore writes it.
    /// </summary>
    IEnumerator ScoreAnim() {

        yield return new WaitForEndOfFrame();

        int scoreFromNum = int.Parse(ScoreNumText.text);

        LeanTween.value(ScoreNumText.gameObject, (float num) =>
        {
            ScoreNumText.text = ((int)num).ToString();
        }, scoreFromNum, gymData.ScoreNum, 0.3f);
    }
    
    /// <summary>
    /// Each text is taken only when its panel is assigned, and then the HUD shows the reset
    /// counters.
    /// </summary>
    private void InitCombooAndScore() {

        if (CombooPanel != null) {        
            CombooNumText = CombooPanel.GetComponent<Text>();
        }

        if (ScorePanel != null) {
            ScoreNumText = ScorePanel.GetComponent<Text>();
        }
        if (PerfectPanel != null)
        {
            PerfectNumText = PerfectPanel.GetComponent<Text>();
        }

        UpdateCombooAndScore();
    }
    
    private void UpdateCombooAndScore() {

        CombooNumText.text = gymData.CombooNum.ToString();
        ScoreNumText.text = gymData.ScoreNum.ToString();
        PerfectNumText.text = gymData.PerfectNum + "/" + maxCount;
    }

	/// <summary>
	/// Ends the session 5 s after gold reaches 100. It marks the state Over and dispatches the stop
	/// signal, which GymSceneManager answers with SceneComplete. It then ends the rotate stage,
	/// plays its end voice, destroys the stage component after the animation time and starts the
	/// win loop.
	/// </summary>
	IEnumerator StopGame() {

		yield return new WaitForSeconds(5f);

		gymData.gameState = GYMGameState.Over;
		StopCoroutine(OnLoop());
        gymData.gymStopGameSignal.Dispatch();

		// Easy uses the plain stage components, while Normal and Hard use the Middle ones. The
		// same split applies in StartRotate and StartBalance.
		if (gymData.gymCrtGrade == GYMGrade.Easy)
		{
			rotateGame.TerminateGame();

			StartCoroutine(PlayEndAnimator("gym_rotate_end", "voice/player@gym_rotate_end"));

			yield return new WaitForSeconds(2.5f);

			Destroy(rotateGame);
			rotateGame = null;
		}
		else {

			rotateGameMiddle.TerminateGame();

			StartCoroutine(PlayEndAnimator("gym_rotate_01_end", "voice/player@gym_rotate_01_end"));

			yield return new WaitForSeconds(3.5f);

			Destroy(rotateGameMiddle);

			rotateGameMiddle = null;

		}

        winAnimationCoroutine =  StartCoroutine(PlayWinAnimation());
	}
	
	/// <summary>
	/// Runs at 66 gold. It ends the balance stage, waits for its exit, destroys that component and
	/// launches the rotate stage for the current grade. On Easy no end voice is played; there is
	/// only the 2.1 s wait.
	/// </summary>
	IEnumerator StartRotate()
	{
		if (gymData.gymCrtGrade == GYMGrade.Easy)
		{
			balanceGame.TerminateGame();

			yield return new WaitForSeconds(2.1f);

			Destroy(balanceGame);
			balanceGame = null;
		}
		else {

			balanceGameMiddle.TerminateGame();

			StartCoroutine(PlayEndAnimator("gym_ballance_01_end", "voice/player@gym_ballance_01_end"));

			yield return new WaitForSeconds(4.5f);

			Destroy(balanceGameMiddle);

			balanceGameMiddle = null;
		}



		curType = GYMType.Rotate;

		if (gymData.gymCrtGrade == GYMGrade.Easy )
		{
			rotateGame.LaunchGame();
		}
		else {
			rotateGameMiddle.LaunchGame();
		}
	}

	/// <summary>
	/// Ends the after-turn stage, waits 3.5 s, destroys it and launches the jump stage again.
	/// </summary>
	IEnumerator StartJump() {

		turnAfterGame.TerminateGame();

		   
		yield return new WaitForSeconds(3.5f);

		Destroy(turnAfterGame);
		turnAfterGame = null;

		curType = GYMType.Jump;
		jumpGame.LaunchGame();
	}

	/// <summary>
	/// Runs at 33 gold. It ends the jump stage, waits 1.5 s, destroys it and launches the balance
	/// stage that matches the grade.
	/// </summary>
	IEnumerator StartBalance()
	{

		jumpGame.TerminateGame();

		yield return new WaitForSeconds(1.5f);

		Destroy(jumpGame);

		jumpGame = null;

		
		curType = GYMType.Balance;

		if (gymData.gymCrtGrade == GYMGrade.Easy)
		{
			balanceGame.LaunchGame();
		} else {
			balanceGameMiddle.LaunchGame();
		}
	}

    /// <summary>
    /// Polls layer 0 of the character animator once per frame until it is in the named state, then
    /// plays the voice once, so the sound lines up with the end animation. If that state is never
    /// entered, it keeps waiting.
    /// </summary>
    private IEnumerator PlayEndAnimator(string pAniName, string pAudioName)
    {
        AnimatorStateInfo asi = gymData.m_CharacterControl.gymAnimtion.animator.GetCurrentAnimatorStateInfo(0);
        while (asi.IsName(pAniName) == false)
        {
            yield return new WaitForEndOfFrame();
            asi = gymData.m_CharacterControl.gymAnimtion.animator.GetCurrentAnimatorStateInfo(0);
        }

        TallenorAudio.PlaySound(pAudioName, false);
    }

    /// <summary>
    /// Replays the win animation and voice forever at random gaps. Integer Random.Range(6, 9) gives
    /// 6, 7 or 8 seconds.
    /// </summary>
    IEnumerator PlayWinAnimation() {

        while (true)
        {
            gymData.m_CharacterControl.gymAnimtion.animator.Play("gym_win");
            TallenorAudio.PlaySound("voice/player@gym_win", false);
            int random = UnityEngine.Random.Range(6, 9);
            yield return new WaitForSeconds(random);
        }
    }
}
