/*
 * Replays a recorded dance contest held in a GameVideoData, either as a short popup preview drawn
 * into a render texture or as a full-screen, turn-based show. A ShowVideo overload stores the
 * data, sets m_IsVideoing so a second call is ignored, and calls Init. Init starts
 * InitPlayerForWholeShow, which builds the player, the opponent and their optional two-member
 * crews frame by frame, takes over the camera, loads the stage and ends in PlayDance. PlayDance
 * picks the popup path (InitDancePopup) or the full path (InitDance, then ShowAllDance).
 * danceStatus records which music is live so the pause button can pause and resume it, and
 * CleanVideo tears everything down and restores camera, time scale and audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZenmeNia;
using LitJson;
using strange.extensions.injector.api;
using TabTale;
using UnityEngine;
namespace Game
{
    /// <summary>
    /// Listens for the back button while a full show runs; popup previews never subscribe.
    /// </summary>
    public class GameRecordManage : GameView, IBackButtonListener
    {
        /// <summary>
        /// m_CameraOffsetX and m_CameraOffsetZ are added to the local x and z of each camera
        /// animation created in ShowRecordAnim, ShowAllDance and ShowSelectAnim, and y is forced to
        /// 0. A camera animation spawned at local (10, 5, 20) ends up at (427, 0, -1842).
        /// </summary>
        public float m_CameraOffsetX = 417f;
        public float m_CameraOffsetZ = -1862f;
        /// <summary>
        /// Raised by StartTime once the popup preview's 15 seconds are over, after the animators
        /// are frozen and the camera is hidden. The full-screen show never raises it.
        /// </summary>
        public Action RecordVideoFinish;
        /// <summary>
        /// Raised at the start of StartTime, so it fires only on the popup path.
        /// </summary>
        public Action RecordVideoPlay;
        [SerializeField] GamePauseButtonView pauseBtn;

        [SerializeField] GameObject m_UIObj;
        [SerializeField] DancePosControl poseControl;
        [SerializeField] Transform CameraAnimRoot;
        [SerializeField] Transform RoleAnimRoot;
        [SerializeField] Camera recordCamera;
        [SerializeField] Transform videoRoot;
        [SerializeField] Transform roleRoot;
        [SerializeField] Transform StageRoot;
        [SerializeField] Transform effectRoot;
        [SerializeField] ParticleSystem effect1;
        [SerializeField] ParticleSystem effect2;
        [SerializeField] GameObject flag;
        [SerializeField] GameObject flagsPanel;
        [SerializeField] ContestPlayDanceUIControl playDanceUIControl;
        [SerializeField] GameDanceVSControl m_DanceVSControl;
        [SerializeField] GameObject m_TurnObj;
        [SerializeField] GameObject m_RoundObj;
        [SerializeField] GameFollowName m_PlayerName;
        [SerializeField] GameFollowName m_BattlerName;
        /// <summary>
        /// The player's lead role, built from m_CurCharacterData; destroyed and set to null by
        /// ClearPlayer.
        /// </summary>
        TallenorRoleEntity recordRole;
        /// <summary>
        /// The opponent's lead role, built from m_BattlerCharacterData.
        /// </summary>
        TallenorRoleEntity battleRole;
        /// <summary>
        /// Holds either two teammate roles or an empty array, depending on m_PlayerCrewIndex, the
        /// device class and m_IsMap. Index 2 of each position array belongs to the lead role, and
        /// indices 0 and 1 belong to these crew members.
        /// </summary>
        TallenorRoleEntity[] m_TeamRoleEntities;
        /// <summary>
        /// Opponent crew, filled under the same rules as m_TeamRoleEntities but keyed on
        /// m_BattlerCrewIndex.
        /// </summary>
        TallenorRoleEntity[] m_OpponentEntities;
        /// <summary>
        /// Toggled by the "RecordPause" button and reset to false by InitUI.
        /// </summary>
        bool m_IsPause;
        List<GameSkillsData> m_CurPlayerSkills;
        /// <summary>
        /// Chooses the popup preview over the full show. It also decides whether the back button is
        /// subscribed in PlayDance and unsubscribed in CleanVideo, so both places must read the
        /// same value.
        /// </summary>
        bool m_IsPopup;

        /// <summary>
        /// Re-entry guard: both ShowVideo overloads return while it is true, and only CleanVideo
        /// resets it.
        /// </summary>
        public bool m_IsVideoing = false;
        /// <summary>
        /// The video being replayed. Every Init and show step reads it, and CleanVideo sets it to
        /// null.
        /// </summary>
        private GameVideoData recordVideoData;
        public string ClipName { get => this.clipname; }
        private string clipname;

        /// <summary>
        /// The last stage prefab from InitScene that has an AudioSource in its children. It serves
        /// as the player's music when no picked song can be used.
        /// </summary>
        GameObject musicObject;
        /// <summary>
        /// The opponent's music prefab. It is played with a fade during the battler turns of
        /// ShowAllDance and is paused with PauseOnTarget when the game is paused.
        /// </summary>
        GameObject battlerMusicObject;


        /// <summary>
        /// Maps an effect key to its spawned object so OnShowEffect can skip or replace duplicates.
        /// It is created fresh in effectCoroutine and set to null by ClearEffect.
        /// </summary>
        Dictionary<string, GameObject> showEffectDic;

        GameObject shadowEffect;
        /// <summary>
        /// Only the GameVideoData overload of ShowVideo sets this; the string overload leaves the
        /// previous value. On low-end devices crews are built only when it is true.
        /// </summary>
        bool m_IsMap;
        /// <summary>
        /// Which audio is live: player music, battler music, or the cheer loop on this object
        /// (NoPlay). The "RecordPause" handler reads it to choose what to pause and resume.
        /// </summary>
        DanceStatus danceStatus;
        /// <summary>
        /// A new list each PlayDance, so effectCoroutine can remove fired entries from its front
        /// without changing the list held in recordVideoData.
        /// </summary>
        List<GameSceneEffectData> effectData;
        /// <summary>
        /// Remembers whether the music manager's song was playing at pause time. Resume then
        /// restarts the same source instead of the stage music.
        /// </summary>
        bool m_CurPlayMusicSong;
        /// <summary>
        /// Non-null while effectCoroutine runs; ShowEffect uses it to keep a single instance.
        /// </summary>
        Coroutine m_CurShowEffectCoroutine;
        /// <summary>
        /// The ShowAllDance coroutine started by InitDance. StartTime also stops it in popup mode.
        /// </summary>
        Coroutine m_ShowDanceCoroutine;
        Coroutine m_ShowDanceMoveCoroutine;
        /// <summary>
        /// The ShowRecordAnim coroutine of the popup path. StartTime stops it once the preview time
        /// runs out.
        /// </summary>
        Coroutine m_PopupTimeCoroutine;
        [SerializeField] RenderTexture m_RenderTexture;
        /// <summary>
        /// Length in seconds of every music fade-in and fade-out done with LeanTween.value.
        /// </summary>
        float changeMusicTime = 2f;

        [Inject] public GameGlobalData gameGlobalData { get; set; }
        [Inject] public TallenorRoleControl roleControl { get; set; }
        [Inject] public ContestData contestData { get; set; }
        [Inject] public ShapingRoleData shapingData { get; set; }
        [Inject] public MusicManager musicManager { get; set; }
        [Inject] public NetworkCheck m_Network { get; set; }

        /// <summary>
        /// The video root starts hidden and is shown only by ShowVideo.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            videoRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Takes the video as JSON and parses it with LitJson into GameVideoData. recordCamera is
        /// replaced with Camera.main before the guards, so even an ignored call changes it.
        /// </summary>
        public void ShowVideo(string videoData, string name, bool isPop = false)
        {
            this.recordCamera = Camera.main;

            if (string.IsNullOrEmpty(videoData))
            {
                return;
            }
            if (m_IsVideoing)
            {
                return;
            }
            this.clipname = name;
            videoRoot.gameObject.SetActive(true);
            m_IsVideoing = true;

            m_IsPopup = isPop;

            // The view is set back to unit scale before any roles or stage objects are created
            // under it.
            transform.localScale = Vector3.one;

            recordVideoData = JsonMapper.ToObject<GameVideoData>(videoData);
            Init();
        }

        /// <summary>
        /// Takes an already-parsed video. Unlike the string overload, it keeps the current
        /// recordCamera and sets m_IsMap, which defaults to true here.
        /// </summary>
        public void ShowVideo(GameVideoData videoData, string name, bool isPop = false, bool isMap = true)
        {
            if (videoData == null)
            {
                return;
            }
            if (m_IsVideoing)
            {
                return;
            }
            this.clipname = name;
            videoRoot.gameObject.SetActive(true);
            m_IsVideoing = true;

            m_IsPopup = isPop;
            m_IsMap = isMap;

            transform.localScale = Vector3.one;

            recordVideoData = videoData;
            Init();
        }

        /// <summary>
        /// Mutes the background music, hides the in-show UI and shows the loading screen before the
        /// roles are built. The loading screen is hidden later, in InitPlayerForWholeShow for the
        /// full show or in PlayDance for the popup.
        /// </summary>
        public void Init()
        {
            TallenorAudio.PauseBgMusic(true);
            m_UIObj.SetActive(false);
            TallenorLoadingControl.ShowLoadingUI();
            StartCoroutine(InitPlayerForWholeShow());
        }

        /// <summary>
        /// Holds the camera that GameCameraAniControl drove before the replay, so ClearCamera can
        /// hand it back.
        /// </summary>
        Camera recordLastCamera = null;
        /// <summary>
        /// Points GameCameraAniControl at recordCamera so that every camera animation created
        /// afterwards moves the replay camera. It must come before any CreateCameraAnim call and be
        /// paired with ClearCamera.
        /// </summary>
        void InitCamera()
        {
            recordLastCamera = GameCameraAniControl.mainCamera;
            GameCameraAniControl.mainCamera = recordCamera;
        }

        void ClearCamera()
        {
            GameCameraAniControl.mainCamera = recordLastCamera;
        }
        /// <summary>
        /// Starts each replay unpaused and syncs the pause button's look with that state.
        /// </summary>
        void InitUI()
        {
            m_IsPause = false;
            pauseBtn.changeStatus(m_IsPause);
        }

        void CleanUI()
        {

        }

        /// <summary>
        /// Runs after all roles and the stage exist. It copies the scene's effect schedule, then
        /// either starts the popup preview or, for the full show, subscribes the back button,
        /// spawns the battler music and starts the dance sequence.
        /// </summary>
        public void PlayDance()
        {
            recordCamera.gameObject.SetActive(true);
            var effect = recordVideoData.m_CurSceneData.m_CurPlayerEffectData;
            effectData = new List<GameSceneEffectData>();
            if (effect != null && effect.Count > 0)
            {
                effectData.AddRange(effect);
            }
            if (m_IsPopup)
            {
                TallenorLoadingControl.HideLoadingUI();
                InitDancePopup();
            }
            else
            {
                // Subscribing only here matches the !m_IsPopup check around
                // UnSubscribeFromBackButtonEvent in CleanVideo.
                SubscribeToBackButtonEvent();

                InitBattlerMusic();
                InitDance();
            }
        }

        /// <summary>
        /// Instantiates the opponent's music prefab under StageRoot. ShowAllDance later reads an
        /// AudioSource from it, so the prefab needs one on its root.
        /// </summary>
        void InitBattlerMusic()
        {
            battlerMusicObject = TallenorLoad.Instantiate(recordVideoData.m_CurSceneData.m_BattlerMusicName, StageRoot, TallenorLoad.TransStayOption.Non);
        }

        /// <summary>
        /// Builds the whole cast, with a WaitForEndOfFrame between the heavy steps so the work
        /// spreads over several frames. The order is player, player crew, opponent, opponent crew,
        /// then camera takeover, stage, UI and the optional vote popup, and finally PlayDance. Each
        /// role starts inactive and uses the "contest_animator" controller with automatic switching
        /// off, so the show code alone decides what plays.
        /// </summary>
        IEnumerator InitPlayerForWholeShow()
        {
            List<TallenorRoleEntity> temp = new List<TallenorRoleEntity>();

            string roleName = "Player";
            recordRole = roleControl.CreateTempRole(gameGlobalData.GetRoleConfigID(GameRoleID.Ava), roleName, roleRoot);
            recordRole.Animation.SetAnimatorController("contest_animator");
            recordRole.Animation.SetAutoSwithEnable(false);
            recordRole.gameObject.SetActive(false);
            // Captures the player's controller as the shared base for every
            // AnimatorOverrideController that ChangeAndPlayAnim builds, including those for crew
            // and opponent roles.
            this.runTimeAni = recordRole.Animation.animator.runtimeAnimatorController;
            var roleDress = recordVideoData.m_CurCharacterData.m_CurPlayerDressData;
            recordRole.Dress.AddDressItem(roleDress);

            // When the dress includes a hat, the hair is removed so it does not show through.
            var isHasHat = shapingData.IsHasHat(recordRole);
            if (isHasHat)
            {
                shapingData.SetHatRemoveHair(recordRole);
            }

            shapingData.SetRoleData(recordRole, recordVideoData.m_CurCharacterData.m_CurRoleData);
            recordRole.Shadow.EnableFollowFreezeY(0.002f);

            yield return new WaitForEndOfFrame();
            // Makeup is applied to the player only when the video names a battler.
            if (!string.IsNullOrEmpty(recordVideoData.m_BattlerName))
            {
                shapingData.SetAllMakeupData(recordRole, recordVideoData.m_CurCharacterData.m_CurPlayerMakeupData);
            }


            // A crew index of -1 means no crew. Otherwise two teammates are created on regular
            // devices, and on low-end devices only when m_IsMap is true. Every branch leaves
            // m_TeamRoleEntities as either two roles or an empty array, which later loops depend
            // on.
            if (recordVideoData.m_PlayerCrewIndex != -1)
            {
                if (!CCTool.IsLowDevice())
                {
                    m_TeamRoleEntities = new TallenorRoleEntity[2];
                    temp = CreateTempCrews(recordVideoData.m_PlayerCrewIndex, "teammate");
                    // Reads temp[0] and temp[1], relying on CreateTempCrews returning exactly two
                    // roles.
                    for (int i = 0; i < 2; i++)
                    {
                        m_TeamRoleEntities[i] = temp[i];
                        m_TeamRoleEntities[i].gameObject.SetActive(false);
                        m_TeamRoleEntities[i].Animation.SetAnimatorController("contest_animator");
                        m_TeamRoleEntities[i].Animation.SetAnimationData(new ContestPoseAnimData());
                        m_TeamRoleEntities[i].Animation.SetAutoSwithEnable(false);
                        yield return new WaitForEndOfFrame();
                    }
                }
                else
                {
                    if (m_IsMap)
                    {
                        m_TeamRoleEntities = new TallenorRoleEntity[2];
                        temp = CreateTempCrews(recordVideoData.m_PlayerCrewIndex, "teammate");
                        for (int i = 0; i < 2; i++)
                        {
                            m_TeamRoleEntities[i] = temp[i];
                            m_TeamRoleEntities[i].gameObject.SetActive(false);
                            m_TeamRoleEntities[i].Animation.SetAnimatorController("contest_animator");
                            m_TeamRoleEntities[i].Animation.SetAnimationData(new ContestPoseAnimData());
                            m_TeamRoleEntities[i].Animation.SetAutoSwithEnable(false);
                            yield return new WaitForEndOfFrame();
                        }
                    }
                    else
                    {
                        m_TeamRoleEntities = new TallenorRoleEntity[] { };
                    }
                }
            }
            else
            {
                m_TeamRoleEntities = new TallenorRoleEntity[] { };
            }

            // The opponent gets the same controller, dress, body data and shadow as the player,
            // but no hat handling or makeup.
            roleName = "opponent";
            battleRole = roleControl.CreateTempRole(gameGlobalData.GetRoleConfigID(GameRoleID.Ava), roleName, roleRoot);
            battleRole.Animation.SetAnimatorController("contest_animator");
            battleRole.Animation.SetAutoSwithEnable(false);
            roleDress = recordVideoData.m_BattlerCharacterData.m_CurPlayerDressData;
            battleRole.Dress.AddDressItem(roleDress);
            shapingData.SetRoleData(battleRole, recordVideoData.m_BattlerCharacterData.m_CurRoleData);
            battleRole.Shadow.EnableFollowFreezeY(0.002f);
            battleRole.gameObject.SetActive(false);


            yield return new WaitForEndOfFrame();
            // Same crew rules as the player side, keyed on m_BattlerCrewIndex.
            if (recordVideoData.m_BattlerCrewIndex != -1)
            {
                if (!CCTool.IsLowDevice())
                {
                    m_OpponentEntities = new TallenorRoleEntity[2];
                    temp = CreateTempCrews(recordVideoData.m_BattlerCrewIndex, "opponent");
                    for (int i = 0; i < 2; i++)
                    {
                        m_OpponentEntities[i] = temp[i];
                        m_OpponentEntities[i].gameObject.SetActive(false);
                        m_OpponentEntities[i].Animation.SetAnimatorController("contest_animator");
                        m_OpponentEntities[i].Animation.SetAnimationData(new ContestPoseAnimData());
                        m_OpponentEntities[i].Animation.SetAutoSwithEnable(false);
                        yield return new WaitForEndOfFrame();
                    }
                }
                else
                {
                    if (m_IsMap)
                    {
                        m_OpponentEntities = new TallenorRoleEntity[2];
                        temp = CreateTempCrews(recordVideoData.m_BattlerCrewIndex, "opponent");
                        for (int i = 0; i < 2; i++)
                        {
                            m_OpponentEntities[i] = temp[i];
                            m_OpponentEntities[i].gameObject.SetActive(false);
                            m_OpponentEntities[i].Animation.SetAnimatorController("contest_animator");
                            m_OpponentEntities[i].Animation.SetAnimationData(new ContestPoseAnimData());
                            m_OpponentEntities[i].Animation.SetAutoSwithEnable(false);
                            yield return new WaitForEndOfFrame();
                        }
                    }
                    else
                    {
                        m_OpponentEntities = new TallenorRoleEntity[] { };
                    }
                }


            }
            else
            {
                m_OpponentEntities = new TallenorRoleEntity[] { };
            }

            yield return new WaitForEndOfFrame();
            // The camera is taken over before the stage loads and before PlayDance starts any
            // camera animation.
            InitCamera();
            // In popup mode the loading screen stays up until PlayDance hides it, after the vote
            // popup is shown.
            if (!m_IsPopup)
            {
                TallenorLoadingControl.HideLoadingUI();
            }
            yield return new WaitForEndOfFrame();

            InitScene();

            yield return new WaitForEndOfFrame();
            InitUI();
            yield return new WaitForEndOfFrame();
            if (m_IsPopup)
            {
                // Opens the vote panel without a modal mask, just before the preview starts
                // playing.
                TallenorMainController.ShowPopup("Popup/Panel_VotePop", IModalMaskType.NonMasked, TallenorAudioID.None);
            }
            PlayDance();
        }

        /// <summary>
        /// Creates two crew roles named name + "1" and name + "2" for the given crew index, each
        /// posed in ContestStandBy. It reads roles[0] and roles[1] of the crew data, so that crew
        /// must list at least two members. For example, name "opponent" gives "opponent1" and
        /// "opponent2".
        /// </summary>
        List<TallenorRoleEntity> CreateTempCrews(int crewIndex, string name)
        {
            List<TallenorRoleEntity> tempCrewRoles = new List<TallenorRoleEntity>();
            GameCrewRoleTeamDataModel crewRole = contestData.GetCrewData(crewIndex);
            string roleName = name + "1";
            tempCrewRoles.Add(roleControl.CreateTempRole(gameGlobalData.GetRoleConfigID(GameRoleID.Ava), roleName, roleRoot));
            tempCrewRoles[0].Animation.SetAnimatorController("contest_animator");
            tempCrewRoles[0].Animation.SetAnimationData(new ContestPoseAnimData());
            tempCrewRoles[0].Animation.SetAutoSwithEnable(false);
            tempCrewRoles[0].Animation.Play(contestData.ContestStandBy);
            SetCrewData(tempCrewRoles[0], crewRole.roles[0]);

            roleName = name + "2";
            tempCrewRoles.Add(roleControl.CreateTempRole(gameGlobalData.GetRoleConfigID(GameRoleID.Ava), roleName, roleRoot));
            tempCrewRoles[1].Animation.SetAnimatorController("contest_animator");
            tempCrewRoles[1].Animation.SetAnimationData(new ContestPoseAnimData());
            tempCrewRoles[1].Animation.SetAutoSwithEnable(false);
            tempCrewRoles[1].Animation.Play(contestData.ContestStandBy);
            SetCrewData(tempCrewRoles[1], crewRole.roles[1]);

            return tempCrewRoles;
        }

        /// <summary>
        /// Dresses a crew member from its data. If any cloth name contains the substring "hat"
        /// (case-sensitive), the hair is removed. Skin colour and eye colour are then applied by
        /// index.
        /// </summary>
        public void SetCrewData(TallenorRoleEntity crew, GameCrewRoleDataModel roleData)
        {
            bool hatIsUsed = false;
            crew.Dress.AddDressItem(roleData.allCloths);
            for (int j = 0; j < roleData.allCloths.Count; j++)
            {
                if (roleData.allCloths[j].Contains("hat"))
                {
                    hatIsUsed = true;
                    break;
                }

            }

            if (hatIsUsed)
            {
                shapingData.SetHatRemoveHair(crew);
            }
            shapingData.SetSkinColor(crew, roleData.skinColorIndex);
            MakeupNewControl.ChangeMakeupTexture(crew, TallenorMakeupCategory.Eyecolor, roleData.eyeColorIndex);
        }


        /// <summary>
        /// The popup layout. Opponents stand at m_BattlerTeamWaitPos[0..1] with the lead at [2],
        /// turned 65 degrees, switching between random idle poses automatically. The player's side
        /// stands at m_PlayDancePos with the lead at [2], facing forward in ContestStandBy with
        /// automatic switching off. ShowAllDance repeats this layout at the start of each round.
        /// </summary>
        void InitPlayerForPopupPos()
        {
            for (int i = 0; i < m_OpponentEntities.Length; i++)
            {
                m_OpponentEntities[i].gameObject.SetActive(true);
                m_OpponentEntities[i].transform.localPosition = contestData.m_BattlerTeamWaitPos[i];
                m_OpponentEntities[i].transform.localEulerAngles = new Vector3(0, 65, 0);
                m_OpponentEntities[i].Animation.SetAutoSwithEnable(true);
                m_OpponentEntities[i].Animation.Play(GetRandomStandbyAnim());

            }
            battleRole.gameObject.SetActive(true);
            battleRole.transform.localPosition = contestData.m_BattlerTeamWaitPos[2];
            battleRole.transform.localEulerAngles = new Vector3(0, 65, 0);
            battleRole.Animation.SetAutoSwithEnable(true);
            battleRole.Animation.Play(GetRandomStandbyAnim());

            if (recordVideoData.m_PlayerCrewIndex != -1)
            {
                for (int i = 0; i < m_TeamRoleEntities.Length; i++)
                {
                    m_TeamRoleEntities[i].transform.localPosition = contestData.m_PlayDancePos[i];
                    m_TeamRoleEntities[i].transform.localEulerAngles = Vector3.zero;
                    m_TeamRoleEntities[i].gameObject.SetActive(true);
                    m_TeamRoleEntities[i].Animation.Play(contestData.ContestStandBy);
                    m_TeamRoleEntities[i].Animation.SetAutoSwithEnable(false);

                }
            }
            recordRole.transform.localPosition = contestData.m_PlayDancePos[2];
            recordRole.transform.localEulerAngles = Vector3.zero;
            recordRole.gameObject.SetActive(true);
            recordRole.Animation.Play(contestData.ContestStandBy);
            recordRole.Animation.SetAutoSwithEnable(false);
        }

        /// <summary>
        /// The opening layout of the full show. The player's side is shown at m_PlayerTeamStartPos
        /// turned -65 degrees. The opponents are only positioned at m_BattlerTeamStartPos and stay
        /// hidden until ShowAllDance brings them in.
        /// </summary>
        void InitPlayerForWholeShowPos()
        {
            if (recordVideoData.m_PlayerCrewIndex != -1)
            {
                for (int i = 0; i < m_TeamRoleEntities.Length; i++)
                {
                    m_TeamRoleEntities[i].gameObject.SetActive(true);
                    m_TeamRoleEntities[i].transform.localPosition = contestData.m_PlayerTeamStartPos[i];
                    m_TeamRoleEntities[i].transform.localEulerAngles = new Vector3(0, -65, 0);
                    m_TeamRoleEntities[i].Animation.Play(contestData.ContestStandBy);

                }
            }
            recordRole.gameObject.SetActive(true);
            recordRole.transform.localPosition = contestData.m_PlayerTeamStartPos[2];
            recordRole.transform.localEulerAngles = new Vector3(0, -65, 0);
            recordRole.Animation.Play(contestData.ContestStandBy);

            if (recordVideoData.m_BattlerCrewIndex != -1)
            {
                for (int i = 0; i < m_OpponentEntities.Length; i++)
                {
                    m_OpponentEntities[i].transform.localPosition = contestData.m_BattlerTeamStartPos[i];
                    m_OpponentEntities[i].transform.localEulerAngles = new Vector3(0, 65, 0);
                }
            }


            battleRole.transform.localPosition = contestData.m_BattlerTeamStartPos[2];
            battleRole.transform.localEulerAngles = new Vector3(0, 65, 0);
        }

        /// <summary>
        /// UnityEngine.Random.Range(int, int) excludes its upper bound, so r is 1 to 4 and each of
        /// the four provocation clips has a one-in-four chance.
        /// </summary>
        CCAnimationData GetRandomProvocationAnim()
        {
            int r = UnityEngine.Random.Range(1, 5);
            switch (r)
            {
                case 1:
                    return contestData.ContestProvocation01;
                case 2:
                    return contestData.ContestProvocation02;
                case 3:
                    return contestData.ContestProvocation03;
                case 4:
                    return contestData.ContestProvocation04;
                default:
                    return contestData.ContestProvocation01;
            }
        }

        /// <summary>
        /// r is 1 to 4 as in GetRandomProvocationAnim. Case 4 returns the non-looping standby clip,
        /// so three of the four picks loop.
        /// </summary>
        CCAnimationData GetRandomStandbyAnim()
        {
            int r = UnityEngine.Random.Range(1, 5);
            switch (r)
            {
                case 1:
                    return contestData.ContestStandBy01;
                case 2:
                    return contestData.ContestStandBy02;
                case 3:
                    return contestData.ContestStandBy03;
                case 4:
                    return contestData.ContestStandBy_NoLoop;
                default:
                    return contestData.ContestStandBy_NoLoop;
            }
        }

        /// <summary>
        /// Destroys every role created for the replay and clears the references. A crew array is
        /// set to null only when it held roles; an empty array is left as it is.
        /// </summary>
        void ClearPlayer()
        {
            if (shadowEffect != null)
            {
                GameObject.Destroy(shadowEffect);
                shadowEffect = null;
            }
            if (recordRole != null)
            {
                GameObject.Destroy(recordRole.gameObject);
                recordRole = null;
            }
            if (battleRole != null)
            {
                GameObject.Destroy(battleRole.gameObject);
                battleRole = null;
            }

            if (m_TeamRoleEntities != null && m_TeamRoleEntities.Length != 0)
            {
                for (int i = 0; i < m_TeamRoleEntities.Length; i++)
                {
                    GameObject.Destroy(m_TeamRoleEntities[i].gameObject);
                }
                m_TeamRoleEntities = null;

            }

            if (m_OpponentEntities != null && m_OpponentEntities.Length != 0)
            {
                for (int i = 0; i < m_OpponentEntities.Length; i++)
                {
                    GameObject.Destroy(m_OpponentEntities[i].gameObject);
                }
                m_OpponentEntities = null;
            }
        }

        /// <summary>
        /// Instantiates each stage prefab listed in the scene data under StageRoot. Any prefab with
        /// an AudioSource in its children becomes musicObject, and if several have one, the last
        /// wins.
        /// </summary>
        void InitScene()
        {
            string[] Stage = recordVideoData.m_CurSceneData.m_CurDanceStageData;
            foreach (var item in Stage)
            {
                var gameObject = TallenorLoad.Instantiate(item, StageRoot, TallenorLoad.TransStayOption.Local);
                AudioSource audio = gameObject.GetComponentInChildren<AudioSource>();

                if (audio != null)
                {
                    musicObject = gameObject;
                }
            }
        }

        /// <summary>
        /// Removes everything under StageRoot and drops the stage music reference, which
        /// PlayBgMusic then treats as "no stage music".
        /// </summary>
        void ClearScene()
        {
            StageRoot.RemoveAllChildren();
            musicObject = null;
        }

        /// <summary>
        /// Ends a replay and restores what ShowVideo and Init changed: name labels and overlays
        /// hidden, the previous animation camera restored, roles, stage and effects destroyed,
        /// coroutines stopped, recordCamera detached from the render texture and hidden, time scale
        /// back to 1, and background music unpaused. It uses recordCamera, so the camera must still
        /// exist. It is reached from "VideoReturn", the back button and the end of ShowAllDance.
        /// </summary>
        public void CleanVideo()
        {
            if (!m_IsPopup)
            {
                UnSubscribeFromBackButtonEvent();
            }
            m_DanceVSControl.gameObject.SetActive(false);
            m_DanceVSControl.ResetVs();
            m_RoundObj.SetActive(false);
            m_TurnObj.SetActive(false);
            ShowPlayerName(false);
            ShowBattlerName(false);
            ClearCamera();

            ClearPlayer();
            ClearScene();
            ClearEffect();
            // Stops ShowAllDance, StartTime, ShowRecordAnim and any skill coroutine started by
            // this component.
            StopAllCoroutines();

            recordCamera.depth = -1;
            recordCamera.targetTexture = null;
            recordCamera.gameObject.SetActive(false);
            m_IsVideoing = false;
            // A show paused through "RecordPause" leaves Time.timeScale at 0, so it is reset here.
            Time.timeScale = 1.0f;
            GameCameraAniControl.ClearCameraAnim();
            // Frees the animation clips that ChangeAndPlayAnim loaded for this replay once nothing
            // references them.
            Resources.UnloadUnusedAssets();
            videoRoot.gameObject.SetActive(false);
            recordVideoData = null;
            clipname = string.Empty;
            TallenorAudio.PauseBgMusic(false);
            TallenorAudio.StopSound();
            TallenorAudio.PauseSound(false);
            if (musicManager.MusicIsPlaying())
            {
                musicManager.MusicPause();
            }
            if (battlerMusicObject != null)
            {
                GameObject.Destroy(battlerMusicObject);
            }
            // Any AudioSource component left on this object is destroyed, so the next replay
            // starts without one.
            AudioSource audio = gameObject.GetComponent<AudioSource>();
            if (audio != null)
            {
                GameObject.Destroy(audio);
            }
        }

        [Inject] public TallenorUIButtonClickSignal uiButtonClickSignal { get; set; }

        /// <summary>
        /// Hooks the shared UI button signal so this view reacts to "VideoReturn" and
        /// "RecordPause".
        /// </summary>
        protected override void AddListeners()
        {
            base.AddListeners();
            uiButtonClickSignal.AddListener(OnUIButtonClick);
        }

        /// <summary>
        /// Removes the listener before the base class tears down, the reverse of AddListeners.
        /// </summary>
        protected override void RemoveListeners()
        {
            uiButtonClickSignal.RemoveListener(OnUIButtonClick);
            base.RemoveListeners();
        }

        /// <summary>
        /// Handles the replay buttons by key. "RecordPause" flips m_IsPause. Pausing sets
        /// Time.timeScale to 0, which freezes the WaitForSeconds steps, and pauses whichever audio
        /// danceStatus marks as live plus one-shot sounds. Resuming reverses each step with the
        /// same danceStatus.
        /// </summary>
        void OnUIButtonClick(TallenorUINormalButton button)
        {
            switch (button.ButtonKey)
            {
                case "VideoReturn":
                    CleanVideo();
                    break;
                case "RecordPause":
                    m_IsPause = !m_IsPause;
                    pauseBtn.changeStatus(m_IsPause);
                    if (m_IsPause)
                    {
                        Time.timeScale = 0f;

                        switch (danceStatus)
                        {
                            case DanceStatus.PlayerPlay:
                                // During the player's turn the music is either the music manager's
                                // picked song or the stage's musicObject; which one was playing is
                                // remembered here so resume restarts the same one.
                                m_CurPlayMusicSong = musicManager.MusicIsPlaying();
                                if (m_CurPlayMusicSong)
                                {
                                    musicManager.MusicPause();
                                }
                                else
                                {
                                    TallenorAudio.PauseOnTarget(musicObject, true);

                                }
                                TallenorAudio.PauseOnTarget(videoRoot.gameObject, true);
                                break;
                            case DanceStatus.BattlerPlay:
                                TallenorAudio.PauseOnTarget(battlerMusicObject, true);
                                break;
                            case DanceStatus.NoPlay:
                                TallenorAudio.PauseOnTarget(gameObject, true);
                                break;
                        }
                        TallenorAudio.PauseSound(true);
                    }
                    else
                    {
                        Time.timeScale = 1f;
                        switch (danceStatus)
                        {
                            case DanceStatus.PlayerPlay:
                                if (m_CurPlayMusicSong)
                                {
                                    musicManager.MusicPlay();

                                }
                                else
                                {
                                    TallenorAudio.PauseOnTarget(musicObject, false);

                                }
                                TallenorAudio.PauseOnTarget(videoRoot.gameObject, false);
                                break;
                            case DanceStatus.BattlerPlay:
                                TallenorAudio.PauseOnTarget(battlerMusicObject, false);
                                break;
                            case DanceStatus.NoPlay:
                                TallenorAudio.PauseOnTarget(gameObject, false);
                                break;
                        }

                        TallenorAudio.PauseSound(false);
                    }
                    break;
            }
        }



        #region Dance Popup
        /// <summary>
        /// Runs the preview into m_RenderTexture, with camera depth -1 so it does not draw over the
        /// screen. The stage music starts at full volume, ShowRecordAnim plays the skills,
        /// StartTime limits the preview, and effects start.
        /// </summary>
        void InitDancePopup()
        {
            PlayBgMusic(false);
            recordCamera.depth = -1;
            recordCamera.targetTexture = m_RenderTexture;
            var temp = recordVideoData.m_CurSceneData.m_CurPlayerSkillData;
            if (m_PopupTimeCoroutine != null)
            {
                StopCoroutine(m_PopupTimeCoroutine);
            }
            m_PopupTimeCoroutine = StartCoroutine(ShowRecordAnim(temp));

            StartCoroutine(StartTime());
            ShowEffect();
        }

        /// <summary>
        /// Time.time follows the scaled clock, so the 15-second limit stalls while timeScale is 0.
        /// When time is up, the skill coroutines are stopped, each animator is put into playback
        /// mode so it no longer advances on its own, the camera is hidden and RecordVideoFinish
        /// fires. Effects, the stage music and sounds are then stopped or paused.
        /// </summary>
        IEnumerator StartTime()
        {
            float startTime = Time.time;
            if (RecordVideoPlay != null)
            {
                RecordVideoPlay();
            }
            while (startTime + 15 > Time.time)
            {
                yield return new WaitForSeconds(0.01f);
            }

            if (m_PopupTimeCoroutine != null)
            {
                StopCoroutine(m_PopupTimeCoroutine);
                m_PopupTimeCoroutine = null;
            }
            if (m_ShowDanceCoroutine != null)
            {
                StopCoroutine(m_ShowDanceCoroutine);
                m_ShowDanceCoroutine = null;
            }

            recordRole.Animation.animator.StartPlayback();
            // Teammates are frozen only when both exist; an empty crew array skips the loop.
            if (m_TeamRoleEntities.Length == 2)
            {
                for (int i = 0; i < 2; i++)
                {
                    m_TeamRoleEntities[i].Animation.animator.StartPlayback();
                }
            }

            battleRole.Animation.animator.StartPlayback();
            if (m_OpponentEntities.Length == 2)
            {
                for (int i = 0; i < 2; i++)
                {
                    m_OpponentEntities[i].Animation.animator.StartPlayback();
                }
            }


            recordCamera.gameObject.SetActive(false);

            GameCameraAniControl.ClearCameraAnim();
            if (RecordVideoFinish != null)
            {
                RecordVideoFinish();
            }
            ClearEffect();
            if (musicObject != null)
            {
                TallenorAudio.PauseOnTarget(musicObject, true);
            }
            TallenorAudio.StopSound();
            if (musicManager.MusicIsPlaying())
            {
                musicManager.MusicPause();
            }
        }

        /// <summary>
        /// Leaves the playback mode that StartTime set on every animator, so a repeated preview
        /// animates again. It lays out the popup positions, then plays each skill on the player and
        /// teammates only, waiting for each skill's camera animation to end. StartTime can cut it
        /// off before all skills are shown.
        /// </summary>
        IEnumerator ShowRecordAnim(List<GameSkillsData> data)
        {
            recordRole.Animation.animator.StopPlayback();
            for (int i = 0; i < m_TeamRoleEntities.Length; i++)
            {
                m_TeamRoleEntities[i].Animation.animator.StopPlayback();
            }

            battleRole.Animation.animator.StopPlayback();
            for (int i = 0; i < m_OpponentEntities.Length; i++)
            {
                m_OpponentEntities[i].Animation.animator.StopPlayback();
            }

            InitPlayerForPopupPos();
            for (int i = 0; i < data.Count; i++)
            {
                int targetIndex = 0;
                Debug.LogError("enter");
                ChangeAndPlayAnim(recordRole.Animation.animator, data[i].m_AnimName);
                for (int j = 0; j < m_TeamRoleEntities.Length; j++)
                {
                    ChangeAndPlayAnim(m_TeamRoleEntities[j].Animation.animator, data[i].m_AnimName);
                }

                bool needLookAt = data[i].needLookAt;
                GameCameraAniControl anim = GameCameraAniControl.CreateCameraAnim(data[i].m_AniCameraPath, CameraAnimRoot, needLookAt);
                anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
                while (anim.IsPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }


        /// <summary>
        /// Moves the player and the camera root to pos on the ground plane and turns both by -90
        /// degrees times index. For example, index 2 gives a yaw of -180 degrees.
        /// </summary>
        void UpdateCameraPos(Vector3 pos, int index)
        {
            pos.y = 0;
            recordRole.transform.localPosition = pos;
            recordRole.transform.localEulerAngles = new Vector3(0, -90, 0) * index;
            CameraAnimRoot.transform.localPosition = pos;
            CameraAnimRoot.transform.localEulerAngles = new Vector3(0, -90, 0) * index;
        }

        #endregion

        #region Dance 
        /// <summary>
        /// The full show draws straight to the screen at depth 99, over other cameras, and its UI
        /// is shown. Any earlier ShowAllDance is stopped before a new one starts.
        /// </summary>
        void InitDance()
        {
            m_UIObj.SetActive(true);
            recordCamera.depth = 99;
            recordCamera.targetTexture = null;
            if (m_ShowDanceCoroutine != null)
            {
                StopCoroutine(m_ShowDanceCoroutine);
                m_ShowDanceCoroutine = null;
            }
            m_ShowDanceCoroutine = StartCoroutine(ShowAllDance());
        }

        /// <summary>
        /// The full show. It downloads both avatars (battler first), plays the player's entrance
        /// and the VS card, then the opponent's intro and the provocation shots. After that it runs
        /// rounds in which the player dances four recorded skills, then the battler dances the
        /// matching four, each turn framed by a camera cut, a turn banner and a music crossfade. It
        /// ends by calling CleanVideo.
        /// </summary>
        IEnumerator ShowAllDance()
        {

            yield return StartCoroutine(m_DanceVSControl.ProcessDownloadImage(recordVideoData.m_BattlerAvatarPath, false, new Vector2(86, 96)));
            yield return StartCoroutine(m_DanceVSControl.ProcessDownloadImage(recordVideoData.m_PlayerAvatarPath, true, new Vector2(86, 96)));

            InitPlayerForWholeShowPos();
            // Read once and used for every battler fade below, so the battler music prefab needs
            // an AudioSource on its root.
            AudioSource battlerAudio = battlerMusicObject.GetComponent<AudioSource>();
            // Until the player's first turn only the cheer loop on this object plays, so pausing
            // targets it.
            danceStatus = DanceStatus.NoPlay;
            TallenorAudio.PlayOnTarget(gameObject, TallenorAudioID.Dance_CheerLoop, true);
            GameRoleMoveAnimControl roleEnterAnim = TallenorLoad.Instantiate<GameRoleMoveAnimControl>("EnterSceneAnim", RoleAnimRoot, TallenorLoad.TransStayOption.Local);
            roleEnterAnim.Init(recordRole, contestData.m_PlayerTeamStartPos[2], new Vector3(0, -65, 0));

            // The player's walk-in runs at 1.5 times speed and is set back to 1 once the enter
            // animation ends.
            recordRole.Animation.animator.speed = 1.5f;
            ChangeAndPlayAnim(recordRole.Animation.animator, "dance_02");
            InitPlayerName(recordRole, "You");
            InitBattlerName(battleRole, recordVideoData.m_BattlerName);
            ShowPlayerName(true);
            GameCameraAniControl anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@contest_enter", CameraAnimRoot);
            anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
            while (roleEnterAnim.IsPlaying)
            {
                yield return new WaitForEndOfFrame();
            }
            recordRole.Animation.animator.speed = 1f;
            recordRole.Animation.Play(contestData.ContestStandBy);



            m_DanceVSControl.gameObject.SetActive(true);

            yield return StartCoroutine(m_DanceVSControl.ShowVSFirstStep("You", recordVideoData.m_PlayerRankIndex));
            // A random pause of 3 to 5 seconds separates the two VS steps.
            yield return new WaitForSeconds(UnityEngine.Random.Range(3.0f, 5.0f));
            m_DanceVSControl.ShowVSSecondStep(recordVideoData.m_BattlerName, recordVideoData.m_BattlerRankIndex);

            // Opponent crew members appear 0.2 seconds apart, each with a card sound.
            for (int i = 0; i < m_OpponentEntities.Length; i++)
            {
                if (recordVideoData.m_BattlerCrewIndex != -1)
                {
                    m_OpponentEntities[i].gameObject.SetActive(true);
                    m_OpponentEntities[i].Animation.Play(contestData.ContestStandBy);
                    TallenorAudio.PlaySound(TallenorAudioID.Dance_CardsIn, false);
                    yield return new WaitForSeconds(0.2f);
                }
            }
            battleRole.gameObject.SetActive(true);
            TallenorAudio.PlaySound(TallenorAudioID.Dance_CardsIn, false);
            ShowBattlerName(true);
            battleRole.Animation.Play(contestData.ContestStandBy);
            yield return new WaitForSeconds(0.2f);

            yield return new WaitForSeconds(1.5f);
            m_DanceVSControl.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            ShowBattlerName(false);
            for (int i = 0; i < m_OpponentEntities.Length; i++)
            {
                m_OpponentEntities[i].gameObject.SetActive(false);
            }
            battleRole.gameObject.SetActive(false);
            // With the opponents hidden again, the player's side taunts during the first intro
            // camera shot.
            recordRole.Animation.Play(GetRandomProvocationAnim());
            for (int i = 0; i < m_TeamRoleEntities.Length; i++)
            {
                if (recordVideoData.m_PlayerCrewIndex != -1)
                {
                    m_TeamRoleEntities[i].Animation.Play(GetRandomProvocationAnim());
                }
            }
            anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@contest_enter01", CameraAnimRoot);
            anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
            TallenorAudio.PlaySound(TallenorAudioID.Dance_Cheering, false);
            while (anim.IsPlaying)
            {
                yield return new WaitForEndOfFrame();
            }

            // The shot then switches to the opponent side: its name shows, its crew taunts, and
            // the player's side is hidden.
            ShowBattlerName(true);
            ShowPlayerName(false);
            if (recordVideoData.m_BattlerCrewIndex != -1)
            {
                for (int i = 0; i < m_OpponentEntities.Length; i++)
                {
                    m_OpponentEntities[i].gameObject.SetActive(true);
                    m_OpponentEntities[i].Animation.Play(GetRandomProvocationAnim());
                }
            }

            battleRole.gameObject.SetActive(true);
            battleRole.Animation.Play(GetRandomProvocationAnim());
            for (int i = 0; i < m_TeamRoleEntities.Length; i++)
            {
                m_TeamRoleEntities[i].gameObject.SetActive(false);
            }
            recordRole.gameObject.SetActive(false);
            anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@contest_enter02", CameraAnimRoot);
            anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
            TallenorAudio.PlaySound(TallenorAudioID.Dance_Cheering, false);
            while (anim.IsPlaying)
            {
                yield return new WaitForEndOfFrame();
            }

            ShowBattlerName(false);
            anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@dance_scene01", CameraAnimRoot);
            anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
            TallenorAudio.PlaySound(TallenorAudioID.Dance_Alright, false);

            while (anim.IsPlaying)
            {
                yield return new WaitForEndOfFrame();
            }

            if (recordVideoData.m_BattlerCrewIndex != -1)
            {
                for (int i = 0; i < m_OpponentEntities.Length; i++)
                {
                    m_OpponentEntities[i].Animation.Play(contestData.ContestStandBy);
                }
            }
            battleRole.Animation.Play(contestData.ContestStandBy);

            // Each round uses four skills per side.
            int frequencySkillCount = 4;
            // Integer division sets the number of rounds. With 9 player skills, frequency is 9 / 4
            // = 2, so skills 0 to 7 are played and skill 8 is not. The battler list is indexed
            // with the same j, so it needs at least 4 * frequency entries.
            int frequency = recordVideoData.m_CurSceneData.m_CurPlayerSkillData.Count / frequencySkillCount;
            // At the start of each round the opponents go back to their waiting spots with idle
            // poses, and the player's side moves to the dance positions.
            for (int i = 0; i < frequency; i++)
            {
                if (recordVideoData.m_BattlerCrewIndex != -1)
                {
                    for (int j = 0; j < m_OpponentEntities.Length; j++)
                    {
                        m_OpponentEntities[j].transform.localPosition = contestData.m_BattlerTeamWaitPos[j];
                        m_OpponentEntities[j].transform.localEulerAngles = new Vector3(0, 65, 0);

                        m_OpponentEntities[j].Animation.SetAutoSwithEnable(true);
                        m_OpponentEntities[j].Animation.Play(GetRandomStandbyAnim());
                    }
                }

                battleRole.transform.localPosition = contestData.m_BattlerTeamWaitPos[2];
                battleRole.transform.localEulerAngles = new Vector3(0, 65, 0);

                battleRole.Animation.SetAutoSwithEnable(true);
                battleRole.Animation.Play(GetRandomStandbyAnim());

                if (recordVideoData.m_PlayerCrewIndex != -1)
                {
                    for (int j = 0; j < m_TeamRoleEntities.Length; j++)
                    {
                        m_TeamRoleEntities[j].transform.localPosition = contestData.m_PlayDancePos[j];
                        m_TeamRoleEntities[j].transform.localEulerAngles = Vector3.zero;
                        m_TeamRoleEntities[j].gameObject.SetActive(true);
                    }
                }
                recordRole.transform.localPosition = contestData.m_PlayDancePos[2];
                recordRole.transform.localEulerAngles = Vector3.zero;
                recordRole.gameObject.SetActive(true);
                recordRole.Animation.Play(contestData.ContestStandBy);
                recordRole.Animation.SetAutoSwithEnable(false);
                if (recordVideoData.m_PlayerCrewIndex != -1)
                {
                    for (int j = 0; j < m_TeamRoleEntities.Length; j++)
                    {
                        m_TeamRoleEntities[j].Animation.Play(contestData.ContestStandBy);
                        m_TeamRoleEntities[j].Animation.SetAutoSwithEnable(false);
                    }
                }

                anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@dance_entrance_ready", CameraAnimRoot);
                anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);

                // The round banner is shown only before the second round. It scales in over 0.3
                // seconds with easeOutBack, holds for 2 seconds, then scales out over 0.2 seconds.
                if (i == 1)
                {
                    m_RoundObj.transform.localScale = Vector3.zero;
                    m_RoundObj.SetActive(true);
                    LeanTween.scale(m_RoundObj, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack);
                    yield return new WaitForSeconds(2f);
                    LeanTween.scale(m_RoundObj, Vector3.zero, 0.2f).setEase(LeanTweenType.easeInBack);
                    yield return new WaitForSeconds(0.2f);
                    m_RoundObj.SetActive(false);
                }
                // The turn banner slides in from x = -1000 to 0 over 0.5 seconds; the battler's
                // banner below enters from +1000.
                playDanceUIControl.m_TurnText.text = "Your Turn!";
                playDanceUIControl.m_TurnText.transform.localPosition = new Vector3(-1000, 0, 0);
                m_TurnObj.SetActive(true);
                TallenorAudio.PlaySound(TallenorAudioID.Dance_CardsIn, false);

                LeanTween.moveLocalX(playDanceUIControl.m_TurnText.gameObject, 0f, 0.5f).setEase(LeanTweenType.easeOutBack);
                yield return new WaitForSeconds(1f);
                m_TurnObj.SetActive(false);
                while (anim.IsPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }
                // The player's music fades in, the cheer loop stops, and danceStatus switches so a
                // pause now targets the player's music. ShowEffect restarts effectCoroutine if
                // ClearEffect stopped it at the end of the previous round.
                PlayBgMusic(true);
                TallenorAudio.StopOnTarget(gameObject);
                danceStatus = DanceStatus.PlayerPlay;
                ShowEffect();
                // Plays skills 4i to 4i + 3 one after another; each wait lasts until that skill's
                // camera animation ends.
                for (int j = i * frequencySkillCount; j < (i + 1) * frequencySkillCount; j++)
                {
                    if (m_ShowDanceMoveCoroutine != null)
                    {
                        StopCoroutine(m_ShowDanceMoveCoroutine);
                    }
                    m_ShowDanceMoveCoroutine = StartCoroutine(ShowSelectAnim(recordVideoData.m_CurSceneData.m_CurPlayerSkillData[j], RoleType.Player, j));
                    yield return m_ShowDanceMoveCoroutine;


                }
                // Effects are cleared between turns. effectData keeps only the entries not yet
                // fired, and the frame counter starts again from 0 on the next ShowEffect.
                ClearEffect();

                // Fades out the player's music, or pauses the music manager's song at once, before
                // the cheer loop resumes.
                PausePlayerBgMusic(true);
                TallenorAudio.PlayOnTarget(gameObject, TallenorAudioID.Dance_CheerLoop, true);
                yield return new WaitForEndOfFrame();

                if (recordVideoData.m_BattlerCrewIndex != -1)
                {
                    for (int j = 0; j < m_OpponentEntities.Length; j++)
                    {
                        m_OpponentEntities[j].Animation.Play(GetRandomProvocationAnim());
                        m_OpponentEntities[j].Animation.SetAutoSwithEnable(false);
                    }
                }
                battleRole.Animation.Play(GetRandomProvocationAnim());
                battleRole.Animation.SetAutoSwithEnable(false);

                anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@dance_entrance_right", CameraAnimRoot);
                anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
                while (anim.IsPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }

                anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@dance_scene02", CameraAnimRoot);
                anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
                TallenorAudio.PlaySound(TallenorAudioID.Dance_Alright, false);
                while (anim.IsPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }


                if (recordVideoData.m_BattlerCrewIndex != -1)
                {
                    for (int j = 0; j < m_OpponentEntities.Length; j++)
                    {
                        m_OpponentEntities[j].transform.localPosition = contestData.m_PlayDancePos[j];
                        m_OpponentEntities[j].transform.localEulerAngles = Vector3.zero;


                        m_OpponentEntities[j].Animation.Play(contestData.ContestStandBy);
                    }
                }
                battleRole.transform.localPosition = contestData.m_PlayDancePos[2];
                battleRole.transform.localEulerAngles = Vector3.zero;
                battleRole.Animation.Play(contestData.ContestStandBy);

                recordRole.transform.localPosition = contestData.m_PlayerTeamWaitPos[2];
                recordRole.transform.localEulerAngles = new Vector3(0, -65, 0);
                recordRole.Animation.SetAutoSwithEnable(true);
                recordRole.Animation.Play(GetRandomStandbyAnim());
                if (recordVideoData.m_PlayerCrewIndex != -1)
                {
                    for (int j = 0; j < m_TeamRoleEntities.Length; j++)
                    {
                        m_TeamRoleEntities[j].transform.localPosition = contestData.m_PlayerTeamWaitPos[j];
                        m_TeamRoleEntities[j].transform.localEulerAngles = new Vector3(0, -65, 0);

                        m_TeamRoleEntities[j].Animation.SetAutoSwithEnable(true);
                        m_TeamRoleEntities[j].Animation.Play(GetRandomStandbyAnim());
                    }
                }

                anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@dance_entrance_ready", CameraAnimRoot);
                anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);


                playDanceUIControl.m_TurnText.text = recordVideoData.m_BattlerName + "'s Turn!";
                playDanceUIControl.m_TurnText.transform.localPosition = new Vector3(1000, 0, 0);
                m_TurnObj.SetActive(true);
                TallenorAudio.PlaySound(TallenorAudioID.Dance_CardsIn, false);
                LeanTween.moveLocalX(playDanceUIControl.m_TurnText.gameObject, 0f, 0.5f).setEase(LeanTweenType.easeOutBack);
                yield return new WaitForSeconds(1f);
                m_TurnObj.SetActive(false);


                while (anim.IsPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }
                // The battler music starts at volume 0 and fades to 1 over changeMusicTime
                // seconds.
                TallenorAudio.StopOnTarget(gameObject);
                TallenorAudio.PlayTargetSound(battlerMusicObject, true);
                battlerAudio.volume = 0;
                LeanTween.value(battlerMusicObject, (float percent) =>
                {
                    battlerAudio.volume = percent;
                }, 0, 1, changeMusicTime).setOnComplete(() =>
                {
                    battlerAudio.volume = 1;
                });
                // Set here so that a pause during the battler's turn targets battlerMusicObject.
                danceStatus = DanceStatus.BattlerPlay;
                // Plays the battler's skills at the same indices as the player's turn of this
                // round.
                for (int j = i * frequencySkillCount; j < (i + 1) * frequencySkillCount; j++)
                {
                    if (m_ShowDanceMoveCoroutine != null)
                    {
                        StopCoroutine(m_ShowDanceMoveCoroutine);
                    }
                    m_ShowDanceMoveCoroutine = StartCoroutine(ShowSelectAnim(recordVideoData.m_CurSceneData.m_CurBattlerSkillData[j], RoleType.Oppenont, j));
                    yield return m_ShowDanceMoveCoroutine;
                }
                // The battler music fades out. Only when the fade completes is it paused and
                // danceStatus set back to NoPlay.
                LeanTween.value(battlerMusicObject, (float percent) =>
                {
                    battlerAudio.volume = percent;
                }, 1, 0, changeMusicTime).setOnComplete(() =>
                {
                    battlerAudio.volume = 0;
                    TallenorAudio.PauseOnTarget(battlerMusicObject, true);
                    danceStatus = DanceStatus.NoPlay;
                });


                TallenorAudio.PlayOnTarget(gameObject, TallenorAudioID.Dance_CheerLoop, true);
                // The extra taunt and wide shot between turns play only after the first round of a
                // two-round show.
                if (i == 0 && frequency == 2)
                {
                    recordRole.Animation.Play(GetRandomProvocationAnim());
                    if (recordVideoData.m_PlayerCrewIndex != -1)
                    {
                        for (int j = 0; j < m_TeamRoleEntities.Length; j++)
                        {
                            m_TeamRoleEntities[j].Animation.Play(GetRandomProvocationAnim());
                        }
                    }

                    anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@dance_entrance_left", CameraAnimRoot);
                    anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
                    while (anim.IsPlaying)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    anim = GameCameraAniControl.CreateCameraAnim("CameraAnim/camera@dance_scene01", CameraAnimRoot);
                    TallenorAudio.PlaySound(TallenorAudioID.Dance_Alright, false);
                    anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
                    while (anim.IsPlaying)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    recordRole.Animation.Play(contestData.ContestStandBy);
                    if (recordVideoData.m_PlayerCrewIndex != -1)
                    {
                        for (int j = 0; j < m_TeamRoleEntities.Length; j++)
                        {
                            m_TeamRoleEntities[j].Animation.Play(contestData.ContestStandBy);
                        }        
                    }


                }
            }

            // After the last round the scene waits 2 seconds, stops the stage music and cheer
            // loop, and tears the replay down.
            danceStatus = DanceStatus.NoPlay;
            yield return new WaitForSeconds(2);
            TallenorAudio.StopOnTarget(musicObject);
            TallenorAudio.StopOnTarget(gameObject);

            CleanVideo();
        }



        /// <summary>
        /// Uses the picked song when the scene has one and either the device is online or the song
        /// does not come from Apple Music. In that case the song plays, looping, only when audio is
        /// on, and the method returns even when audio is off. Otherwise it falls back to the
        /// stage's musicObject, fading it in from 0 to 1 when needGradient is true.
        /// </summary>
        void PlayBgMusic(bool needGradient)
        {
            if (recordVideoData.m_CurSceneData.m_havePickedSong && (m_Network.HasInternetConnection() || !recordVideoData.m_CurSceneData.m_PickedSongInfo.IsSongFromAppleMusic))
            {
                if (TallenorAudio.IsOn)
                {
                    musicManager.MusicPlayBySongInfo(recordVideoData.m_CurSceneData.m_PickedSongInfo);
                    musicManager.MusicSetLoop(true);
                }
                return;
            }
            if (musicObject != null)
            {
                if (!needGradient)
                {
                    TallenorAudio.PlayTargetSound(musicObject, true);
                }
                else
                {
                    TallenorAudio.PlayTargetSound(musicObject, true);
                    AudioSource playerAudio = musicObject.GetComponent<AudioSource>();
                    playerAudio.volume = 0;
                    LeanTween.value(playerAudio.gameObject, (float percent) =>
                {
                    playerAudio.volume = percent;
                }, 0, 1, changeMusicTime).setOnComplete(() =>
                {
                    playerAudio.volume = 1;
                });
                }
            }
        }

        /// <summary>
        /// If the music manager's song is playing, it is paused at once. Otherwise musicObject is
        /// paused directly or faded from 1 to 0 first, so this path expects musicObject to be set.
        /// </summary>
        void PausePlayerBgMusic(bool needGradient)
        {
            if (musicManager.MusicIsPlaying())
            {
                musicManager.MusicPause();
                return;
            }

            if (!needGradient)
            {
                TallenorAudio.PauseOnTarget(musicObject, true);
            }
            else
            {
                AudioSource playerAudio = musicObject.GetComponent<AudioSource>();
                LeanTween.value(playerAudio.gameObject, (float percent) =>
           {
               playerAudio.volume = percent;
           }, 1, 0, changeMusicTime).setOnComplete(() =>
           {
               playerAudio.volume = 0;
               TallenorAudio.PauseOnTarget(musicObject, true);
               danceStatus = DanceStatus.NoPlay;
           });
            }
        }

        /// <summary>
        /// Base controller captured from the player in InitPlayerForWholeShow; each override built
        /// below wraps it.
        /// </summary>
        RuntimeAnimatorController runTimeAni;
        /// <summary>
        /// Plays one recorded clip on any role by wrapping runTimeAni in a new
        /// AnimatorOverrideController and replacing the clip of the "Play" state with the resource
        /// "player@" + ClipName. For example, "dance_02" loads "player@dance_02". The controller is
        /// cleared before the new override is assigned, "Play" starts from normalized time 0 on
        /// layer 0, and unused assets are unloaded afterwards. ClipName here is the parameter, not
        /// the class property.
        /// </summary>
        void ChangeAndPlayAnim(Animator animator, string ClipName)
        {
            AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController();
            animatorOverrideController.runtimeAnimatorController = runTimeAni;
            string path = string.Format("player@{0}", ClipName);
            AnimationClip clip = Resources.Load<AnimationClip>(path);
            animatorOverrideController["Play"] = clip;
            animator.runtimeAnimatorController = null;
            animator.runtimeAnimatorController = animatorOverrideController;

            animator.Play("Play", 0, 0);
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Plays one recorded skill. A null entry ends at once, so that slot takes no time. The
        /// player branch moves teammates only when both exist; the battler branch moves every
        /// opponent crew member and the lead. The step lasts as long as the skill's camera
        /// animation, whatever the body clip's length.
        /// </summary>
        IEnumerator ShowSelectAnim(GameSkillsData data, RoleType roleType, int danceIndex)
        {
            if (data == null)
            {
                yield break;
            }

            if (roleType == RoleType.Player)
            {
                ChangeAndPlayAnim(recordRole.Animation.animator, data.m_AnimName);
                if (recordVideoData.m_PlayerCrewIndex != -1 && m_TeamRoleEntities.Length == 2)
                {
                    ChangeAndPlayAnim(m_TeamRoleEntities[0].Animation.animator, data.m_AnimName);
                    ChangeAndPlayAnim(m_TeamRoleEntities[1].Animation.animator, data.m_AnimName);
                }
            }
            else
            {
                if (recordVideoData.m_BattlerCrewIndex != -1)
                {
                    for (int i = 0; i < m_OpponentEntities.Length; i++)
                    {
                        ChangeAndPlayAnim(m_OpponentEntities[i].Animation.animator, data.m_AnimName);
                    }
                }
                ChangeAndPlayAnim(battleRole.Animation.animator, data.m_AnimName);
            }


            bool needLookAt = data.needLookAt;
            GameCameraAniControl anim = GameCameraAniControl.CreateCameraAnim(data.m_AniCameraPath, CameraAnimRoot, needLookAt);
            anim.transform.localPosition = new Vector3(anim.transform.localPosition.x + this.m_CameraOffsetX, 0, anim.transform.localPosition.z + this.m_CameraOffsetZ);
            while (anim.IsPlaying)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Picks a show routine from 1 to 3, plays ContestShowAnim[r - 1] as a list with camera
        /// animation "dance_show0" + r, and waits for the summed clip lengths. For example, r = 2
        /// uses ContestShowAnim[1] and camera@dance_show02.
        /// </summary>
        IEnumerator PlayContestShowRandom(TallenorRoleEntity role)
        {
            int randomshowIndex = UnityEngine.Random.Range(1, 4);
            var animData = contestData.ContestShowAnim[randomshowIndex - 1];
            float animTime = 0;
            foreach (var anim in animData)
            {
                animTime += role.Animation.GetAnimatinClipLength(anim);
            }
            role.Animation.PlayList(animData);
            GameCameraAniControl.CreateCameraAnim(string.Format("CameraAnim/camera@dance_show0{0}", randomshowIndex), CameraAnimRoot);
            yield return new WaitForSeconds(animTime);
        }

        /// <summary>
        /// Starts effectCoroutine only if it is not already running.
        /// </summary>
        void ShowEffect()
        {
            if (m_CurShowEffectCoroutine != null)
            {
                return;
            }

            m_CurShowEffectCoroutine = StartCoroutine(effectCoroutine());
        }
        /// <summary>
        /// Fires effectData entries in order, timed in frames rather than seconds. Each frame it
        /// checks only the first entry and fires it once the frame count reaches its m_Time, so at
        /// most one effect fires per frame and the list must be sorted by m_Time. Two entries with
        /// m_Time 0 fire on frames 0 and 1. WaitForEndOfFrame ignores timeScale, so the count keeps
        /// rising while paused.
        /// </summary>
        IEnumerator effectCoroutine()
        {
            var time = 0;
            showEffectDic = new Dictionary<string, GameObject>();
            while (effectData.Count > 0)
            {
                var effect = effectData[0];
                if (effect.m_Time <= time)
                {
                    OnShowEffect(effect.m_EffectCategory, effect.m_Index);
                    effectData.RemoveAt(0);
                }
                yield return new WaitForEndOfFrame();
                time++;
            }
        }

        /// <summary>
        /// Spawns one scene effect under effectRoot. Non-body effects are keyed by category and
        /// index, and a live duplicate is skipped. Body effects share the key "handEffect", so a
        /// new one destroys the previous one. Particle systems start, the effect's own AudioSource
        /// plays when audio is on, and a ContestEffect with flowCharacter is given the player's
        /// transform.
        /// </summary>
        void OnShowEffect(ContestCategory category, int index)
        {
            string key = string.Empty;
            if (category != ContestCategory.BodyEffect)
            {
                key = string.Format("effect_{0}_{1}", (int)category, index);
                if (showEffectDic.ContainsKey(key) && showEffectDic[key] != null)
                {
                    return;
                }
            }
            else
            {
                key = "handEffect";
                if (showEffectDic.ContainsKey(key) && showEffectDic[key] != null)
                {
                    GameObject.Destroy(showEffectDic[key]);
                }
            }

            string effectName = PartyCategoryExtensions.GetItemScenePrefabsName(category, index);
            GameObject effect = TallenorLoad.InstantiateOrCreate(effectName, effectRoot, TallenorLoad.TransStayOption.Local);
            if (effect == null)
            {
                return;
            }
            // The dictionary may already hold the key after a destroyed effect, so the entry is
            // overwritten rather than added twice.
            if (!showEffectDic.ContainsKey(key))
            {
                showEffectDic.Add(key, effect);
            }
            else
            {
                showEffectDic[key] = effect;
            }

            ParticleSystem[] particleSystems = effect.GetComponentsInChildren<ParticleSystem>();
            if (particleSystems != null)
            {
                foreach (var item in particleSystems)
                {
                    item.Play();
                }
            }

            AudioSource audio = effect.GetComponent<AudioSource>();
            if (audio != null && TallenorAudio.IsOn)
            {
                TallenorAudio.PlayTargetSound(effect, false);
            }

            ContestEffect contestEffect = effect.GetComponent<ContestEffect>();
            if (contestEffect != null)
            {
                if (contestEffect.flowCharacter)
                {
                    contestEffect.Flower = recordRole.transform;
                }
            }
        }





        /// <summary>
        /// Attaches the player's name label to the given role so it follows that role.
        /// </summary>
        void InitPlayerName(TallenorRoleEntity roleData, string name)
        {
            m_PlayerName.InitFollowParent(roleData.transform, name);
        }
        void ShowPlayerName(bool isShow)
        {
            if (isShow)
            {
                m_PlayerName.gameObject.SetActive(true);
            }
            else
            {
                m_PlayerName.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Attaches the battler's name label to the opponent's lead role.
        /// </summary>
        void InitBattlerName(TallenorRoleEntity roleData, string name)
        {
            m_BattlerName.InitFollowParent(roleData.transform, name);
        }
        void ShowBattlerName(bool isShow)
        {
            if (isShow)
            {
                m_BattlerName.gameObject.SetActive(true);
            }
            else
            {
                m_BattlerName.gameObject.SetActive(false);
            }
        }


        #endregion


        /// <summary>
        /// Stops effect scheduling, destroys every spawned effect and drops the lookup; the next
        /// ShowEffect rebuilds it.
        /// </summary>
        void ClearEffect()
        {
            if (m_CurShowEffectCoroutine != null)
            {
                StopCoroutine(m_CurShowEffectCoroutine);
                m_CurShowEffectCoroutine = null;
            }
            effectRoot.RemoveAllChildren();
            showEffectDic = null;
        }

        [Inject]
        public BackButtonService backButtonService { get; set; }
        /// <summary>
        /// Registers this view with the back button service; PlayDance calls it for the full show
        /// only.
        /// </summary>
        public void SubscribeToBackButtonEvent()
        {

            backButtonService.AddListener(this);
        }

        public void UnSubscribeFromBackButtonEvent()
        {

            backButtonService.RemoveListener(this);
        }

        /// <summary>
        /// Entry point for the back button service, forwarding to the overridable handler.
        /// </summary>
        public bool HandleBackButtonPress()
        {
            return OnBackButtonPress();
        }

        /// <summary>
        /// Returns true on every path. While touch input is disabled the press does nothing;
        /// otherwise it ends a full show, and a popup preview ignores it.
        /// </summary>
        protected virtual bool OnBackButtonPress()
        {
            if (!TallenorMainController.Instance.TouchEnable)
            {
                return true;
            }
            if (!m_IsPopup)
            {
                CleanVideo();
            }
            return true;
        }
    }
}
