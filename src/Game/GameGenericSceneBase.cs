using UnityEngine;
using TabTale;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// Base of the scene controllers. It creates the player's role, and hands its subclass every
    /// button click, popup close, back key and application pause. Leaving the scene runs PlayEnd
    /// before the listeners are removed.
    /// </summary>
    public class GameGenericSceneBase : GameView, IBackButtonListener
    {
        [Inject]
        public GameGlobalData gameGlobalData { get; set; }

        [Inject]
        public GameRecordStateModel recordStateModel { get; set; }

        [Inject]
        public TallenorRoleControl roleControl { get; set; }

        [Inject]
        public ShapingRoleData shapingRoleData { get; set; }

        [Inject]
        public TallenorUIButtonClickSignal buttonClickSignal { get; set; }

        [Inject]
        public TallenorPopupCloseSignal popupCloseSignal { get; set; }

        [Inject]
        public BackButtonService backButtonService { get; set; }

        protected TallenorMainController m_MainController;

        /// <summary>
        /// The scene that follows this one.
        /// </summary>
        public TallenorSceneID nextSceneId;

        /// <summary>
        /// Where the player's role is made.
        /// </summary>
        [SerializeField]
        protected Transform m_RoleRoot;

        protected TallenorRoleEntity m_CurRole;

        private bool m_Started;

        protected override void Start()
        {
            base.Start();
            m_Started = true;
            m_MainController = TallenorMainController.Instance;
            initCharacter();
        }

        protected virtual void initCharacter()
        {
            m_CurRole = roleControl.CreateMainRole(m_RoleRoot);
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            buttonClickSignal.AddListener(OnButtonClick);
            popupCloseSignal.AddListener(OnPopupClose);
            backButtonService.AddListener(this);
        }

        protected override void RemoveListeners()
        {
            buttonClickSignal.RemoveListener(OnButtonClick);
            popupCloseSignal.RemoveListener(OnPopupClose);
            backButtonService.RemoveListener(this);
            base.RemoveListeners();
        }

        private void OnButtonClick(TallenorUINormalButton button)
        {
            OnButtonClickWithButtonName(button, button.ButtonKey);
        }

        /// <summary>
        /// Every button click, with the button's key.
        /// </summary>
        protected virtual void OnButtonClickWithButtonName(TallenorUINormalButton button, string pButtonName)
        {
        }

        /// <summary>
        /// A popup closed, with its key.
        /// </summary>
        protected virtual void OnPopupClose(string key)
        {
        }

        public bool HandleBackButtonPress()
        {
            return OnBackButtonPress();
        }

        /// <summary>
        /// The back key. By default it returns to the scene before.
        /// </summary>
        protected virtual bool OnBackButtonPress()
        {
            OnBackButtonClick();
            return true;
        }

        protected virtual void OnBackButtonClick()
        {
            TallenorMainController.EnterLastScene();
        }

        private void OnApplicationPause(bool pause)
        {
            Pause(pause);
        }

        protected virtual void Pause(bool isPause)
        {
        }

        /// <summary>
        /// Runs when the scene is left, before the listeners are removed.
        /// </summary>
        protected virtual void PlayEnd()
        {
        }

        /// <summary>
        /// The scene's task is done.
        /// </summary>
        protected virtual void SceneComplete()
        {
        }

        protected override void OnDestroy()
        {
            if (m_Started)
            {
                PlayEnd();
            }
            base.OnDestroy();
        }
    }
}
