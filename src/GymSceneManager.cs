/*
 * Drives the gym scene around the minigame. Start fills the button tables and opens the grade
 * popup. The grade choice sets the spawn settings and opens the how-to-play popup, and closing
 * that popup dispatches the start signal. Pause, home and back input switch the game state between
 * Start and Stop and freeze time. Some clothing is hidden on the character during play and
 * restored in PlayEnd. When the minigame signals its end, the scene completes and a coach dialog
 * picks the next scene.
 */
using TallenorPlay;
using UnityEngine;
using System.Collections;
using Game;
using System.Collections.Generic;
using TabTale;
using UnityEngine.UI;
using strange.extensions.mediation.api;
using System.Linq;
using strange.extensions.injector.api;

public class GymSceneManager : GameGenericSceneBase
{

    [SerializeField]
    private GameObject m_PausePanle;

    public GameObject btnHome;
    public GameObject btnPause;    
	public GameObject countDownObj;

    [Inject]
    public GymData gymData { get; set; }

    [SerializeField]
    private GymCharacterController characterController;

    /// <summary>
    /// The jacket renderer hidden in initCharacter, shown again in PlayEnd.
    /// </summary>
    private SkinnedMeshRenderer hiddenJacket;

    /// <summary>
    /// Lets the grade handler act only once, so a second grade dispatch cannot open another
    /// how-to-play popup.
    /// </summary>
    private bool isShowHowToPlay = false;

    protected override void Start()
    {
        base.Start();
        m_PausePanle.transform.localScale = Vector3.zero;
        btnHome.SetActive(true);
        btnPause.SetActive(false);

        // Fills the position tables before any button can be spawned.
        gymData.InitGymData();

        TallenorMainController.ShowPopup("GymSelectGradePopup", IModalMaskType.NonMasked, TallenorAudioID.None);

        gymData.gameState = GYMGameState.None;
        // Multi-touch is turned on for this scene and off again in PlayEnd.
        Input.multiTouchEnabled = true;
    }

    protected override void PlayEnd()
    {
        Input.multiTouchEnabled = false;

        characterController = null;
        gymData.gameState = GYMGameState.Over;

        // setIsPause paused all audio, so it is resumed if the scene ends while paused.
        if (mCurrentPause) {
            TallenorAudio.PauseAll(false);
        }

        if (hiddenJacket != null) {
            hiddenJacket.gameObject.SetActive(true);
        }

        // Reverses the dress-layer hiding done in initCharacter.
        m_CurRole.Dress.SetDressItemsActiveByCoverLayer(TallenorDressCoverLayer.Head_Glasses,true);
        m_CurRole.Dress.SetDressItemsActiveByCoverLayer(TallenorDressCoverLayer.Top_Necklace,true);
        m_CurRole.Dress.SetDressItemsActiveByCoverLayer(TallenorDressCoverLayer.Top_Elbow,true);

        base.PlayEnd();
    }
    
    protected override void AddListeners()
    {
        base.AddListeners();
        gymData.gymSelectGrade.AddListener(SelectGradeHandler);
        gymData.gymStopGameSignal.AddListener(StopGame);
    }
    
    protected override void RemoveListeners()
    {
        gymData.gymSelectGrade.RemoveListener(SelectGradeHandler);
        gymData.gymStopGameSignal.RemoveListener(StopGame);
        
        base.RemoveListeners();
    }

    protected override void OnButtonClickWithButtonName(TallenorUINormalButton button, string pButtonName)
    {
        base.OnButtonClickWithButtonName(button, pButtonName);
        switch (pButtonName)
        {
            case "GymDescCloseButton": break;
            case "GymBtnPause":
                setIsPause(true);
                break;
            case "GymBtnPlay":
                setIsPause(false);
                break;
            // Home restores normal time before leaving, since a pause may have set timeScale to 0.
            case "GymBtnHome":
                countDownObj.SetActive(false);
                setIsPause(false);
                gymData.gameState = GYMGameState.Over;
                Time.timeScale = 1f;
                OnBackButtonClick();
                break;

            case "DialogButton":
                TallenorMainController.EnterScene(this.dialogButtonId);
                break;
        }
    }

    protected override void OnPopupClose (string key)
    {

        // Closing the popup keyed howtoplay swaps the home button for pause and dispatches the
        // start signal that GymDanceButtonController.StartGame listens to.
        if(key.Equals("howtoplay")){
            btnHome.SetActive(false);
            btnPause.SetActive(true);
			gymData.gymStartGameSignal.Dispatch();
        }else{
            base.OnPopupClose (key);
        }
    }
    /// <summary>
    /// Answers the minigame's stop signal by restoring the home button and completing the scene,
    /// which starts CheckStory.
    /// </summary>
    private void StopGame() {
        btnHome.SetActive(true);
        btnPause.SetActive(false);
        SceneComplete();
    }

    /// <summary>
    /// Gives the character controller to GymData for the end and win animations. Every child
    /// renderer whose name contains jacket is hidden, with the last match kept for restoring, and
    /// three dress layers are hidden as well.
    /// </summary>
    protected override void initCharacter()
    {
        base.initCharacter();
        characterController.Init();
        gymData.m_CharacterControl = characterController;
        SkinnedMeshRenderer[] renders = m_CurRole.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int i = 0; i < renders.Length; i++)
        {
            if (renders[i].name.Contains("jacket"))
            {
                this.hiddenJacket = renders[i];
                renders[i].gameObject.SetActive(false);
            }
        }

        m_CurRole.Dress.SetDressItemsActiveByCoverLayer(TallenorDressCoverLayer.Head_Glasses, false);
        m_CurRole.Dress.SetDressItemsActiveByCoverLayer(TallenorDressCoverLayer.Top_Necklace, false);
        m_CurRole.Dress.SetDressItemsActiveByCoverLayer(TallenorDressCoverLayer.Top_Elbow, false);
    }
    private void SelectGradeHandler() {
        if (isShowHowToPlay)
        {
            return;
        }

        isShowHowToPlay = true;
		// For Easy, Normal and Hard, the double-button cut-off is 10, 30 or 50 and the spawn gap
		// is 1.2, 1.0667 or 1.0333 s. Any other grade gets the Hard values.
		gymData.DoubleButtonRatio = gymData.gymCrtGrade == GYMGrade.Easy ? 10 : (gymData.gymCrtGrade == GYMGrade.Normal ? 30 : 50);
		gymData.delayTime = gymData.gymCrtGrade == GYMGrade.Easy ? 1.2f : (gymData.gymCrtGrade == GYMGrade.Normal ? 1.0667f : 1.0333f);

        TallenorMainController.ShowPopup("GymHowToPlayPopup", IModalMaskType.NonMasked, TallenorAudioID.None);
    }

    /// <summary>
    /// The last requested pause state, stored even when setIsPause ignores the request.
    /// </summary>
    bool mCurrentPause;
    /// <summary>
    /// Pausing takes effect only in the Start state, and resuming only in the Stop state, so
    /// requests during setup or after the end leave time and audio alone. Pausing shows the panel
    /// by scaling it to one, freezes time and pauses audio; resuming does the reverse.
    /// </summary>
    private void setIsPause(bool pause)
    {
        mCurrentPause = pause;

        if (pause)
        {
            if (gymData.gameState == GYMGameState.Start)
            {
                TallenorAudio.PlaySound(TallenorAudioID.Button_Click_16, false);
                m_PausePanle.transform.localScale = Vector3.one;
                gymData.gameState = GYMGameState.Stop;
                Time.timeScale = 0f;
                TallenorAudio.PauseAll(true);
            }
        }
        else {

            if (gymData.gameState == GYMGameState.Stop)
            {
                m_PausePanle.transform.localScale = Vector3.zero;
                gymData.gameState = GYMGameState.Start;
                Time.timeScale = 1f;
                TallenorAudio.PauseAll(false);
            }        
        }
    }



    protected override void SceneComplete()
    {
        base.SceneComplete();

        StartCoroutine(CheckStory());
    }

    public Image headImg;
    public Text textDialog;

    /// <summary>
    /// On the first visit, it records the flag and sends the player to the clinic with the role's
    /// portrait. Later visits use the judge portrait and go to the contest when that is the next
    /// scene. Otherwise a random scene is chosen from clinic, spa or hair salon; integer
    /// Random.Range(1, 4) yields 1, 2 or 3.
    /// </summary>
    private IEnumerator CheckStory()
    {
        if (!recordStateModel.HasKey("isNotFirstGym"))
        {
            recordStateModel.SetData("isNotFirstGym", true);
            headImg.sprite = Resources.Load<Sprite>(gameGlobalData.GetRoleName());
            this.textDialog.text = GameLocalization.Get("txt_mentor_story_02_02");
            this.dialogButtonId = TallenorSceneID.Clinic;

        }
        else
        {
            headImg.sprite = Resources.Load<Sprite>("judge_02");
            if(this.nextSceneId == TallenorSceneID.Contest){
                this.textDialog.text = GameLocalization.Get("txt_traning_to_dance");
                this.dialogButtonId = TallenorSceneID.Contest;
            }else{
                switch (Random.Range(1, 4))
                {
                    case 1:
                        this.textDialog.text = GameLocalization.Get("txt_traning_to_clinic");
                        this.dialogButtonId = TallenorSceneID.Clinic;
                        break;
                    case 2:
                        this.textDialog.text = GameLocalization.Get("txt_traning_to_spa");
                        this.dialogButtonId = TallenorSceneID.Spa;
                        break;
                    case 3:
                        this.textDialog.text = GameLocalization.Get("txt_traning_to_hairsalon");
                        this.dialogButtonId = TallenorSceneID.Hairsalon;
                        break;
                }            
            }
        }
        
        LeanTween.moveLocalX(this.perfectTextObj, 230, 0.3F);
        GameCenterData.Instance.AddCompleteTimes();

        tDialog = TallenorStoryDialogDB.GeneralLeft(GameRoleID.Coach, new string[] { this.textDialog.text });
        tDialog.buttonEnable = true;
        tDialog.tipEnable = true;
        tDialog.hasMask = false;
        tDialog.backEvent = true;
        tDialog.autoClose = false;
        tDialog.canClickDialogClose = false;
        // Waits for the dialog, whose callback enters the chosen scene.
        yield return StartCoroutine(TallenorStoryDialogManager.Instance.ShowDialog(tDialog
            , () =>
            {
                TallenorMainController.EnterScene(this.dialogButtonId);

            }));
    }

    /// <summary>
    /// On an outside pause, pauses the game unless a popup is showing or the game is already
    /// paused. Resuming is left to the player.
    /// </summary>
    protected override void Pause(bool isPause)
    {

        base.Pause(isPause);

        if (isPause)
        {
            if (TallenorMainController.isPopupShowing)
            {
                return;
            }

            if (!mCurrentPause)
            {
                setIsPause(true);
            }
        }
    }

    /// <summary>
    /// While the pause button is visible, meaning during play, back toggles pause and is consumed.
    /// Otherwise the base class handles it.
    /// </summary>
    protected override bool OnBackButtonPress()
    {
        if (this.btnPause.activeSelf)
        {
            if (!mCurrentPause)
            {
                Pause(true);
            }
            else
            {
                setIsPause(false);
            }

            return true;
        }

        return base.OnBackButtonPress();
    }

    public GameObject btmTalk;
    public GameObject perfectTextObj;

    [SerializeField]
    private Transform m_MoveTrans;

    [SerializeField]
    private Transform m_LookTrans;

    /// <summary>
    /// Each frame, the main camera moves to m_MoveTrans and turns toward m_LookTrans.
    /// </summary>
    private void Update()
    {
        Camera.main.transform.position = m_MoveTrans.position;
        Camera.main.transform.LookAt(m_LookTrans.position);
    }

    /// <summary>
    /// The scene to enter from the coach dialog or the DialogButton, chosen in CheckStory.
    /// </summary>
    private Game.TallenorSceneID dialogButtonId;
    private TallenorStoryDialogDataModel tDialog;
}
