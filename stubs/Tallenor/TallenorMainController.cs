// Replacement for the maker's scene/popup framework: the main controller (popups, scenes, touch, back key).
using System;
using System.Collections.Generic;
using strange.extensions.context.impl;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TabTale
{
    /// <summary>Popup mask kinds; there is nothing to draw, so the mask is not used.</summary>
    public enum IModalMaskType
    {
        NonMasked
    }

    /// <summary>Sound effects by id; TallenorAudio plays "sound_effect/" + the id lower-cased.</summary>
    public enum TallenorAudioID
    {
        None,
        Button_Click_05,
        Button_Click_06,
        Button_Click_07,
        Button_Click_16,
        Dance_Alright,
        Dance_CardsIn,
        Dance_Cheering,
        Dance_CheerLoop
    }

    /// <summary>
    /// The one main controller, kept across scenes. It opens popups, changes scenes, switches touch
    /// on and off, and hands the back key to the BackButtonService.
    /// </summary>
    public class TallenorMainController : MonoBehaviour
    {
        public static TallenorMainController Instance { get; private set; }

        /// <summary>Where popups and the story dialog go; the controller's own transform if unset.</summary>
        public Transform popupRoot;

        private static readonly List<GameObject> popups = new List<GameObject>();
        private static string lastScene;

        /// <summary>Whether taps, drags and the back key reach the game.</summary>
        public bool TouchEnable
        {
            get { return Engine.inputEnabled; }
            set { Engine.inputEnabled = value; }
        }

        /// <summary>True while any popup opened by ShowPopup is still alive.</summary>
        public static bool isPopupShowing
        {
            get
            {
                popups.RemoveAll(p => p == null);
                return popups.Count > 0;
            }
        }

        internal Transform PopupParent
        {
            get { return popupRoot != null ? popupRoot : transform; }
        }

        private void Awake()
        {
            Instance = this;
            if (Context.firstContext == null)
                new Context();
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                Context.firstContext.injectionBinder.GetInstance<BackButtonService>().HandleBackButtonPress();
        }

        /// <summary>Puts a copy of the popup prefab at path under the popup root; it shows itself at Start.</summary>
        public static GameObject ShowPopup(string path, IModalMaskType mask, TallenorAudioID audio)
        {
            if (audio != TallenorAudioID.None)
                TallenorAudio.PlaySound(audio);
            GameObject popup = TallenorLoad.Instantiate(path, Instance.PopupParent, TallenorLoad.TransStayOption.Local);
            popups.Add(popup);
            return popup;
        }

        /// <summary>Loads the scene named after sceneId and remembers the scene it leaves.</summary>
        public static void EnterScene(Enum sceneId)
        {
            EnterScene(sceneId.ToString());
        }

        /// <summary>Loads the scene by name and remembers the scene it leaves.</summary>
        public static void EnterScene(string sceneName)
        {
            lastScene = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene(sceneName);
        }

        /// <summary>Goes back to the scene the last EnterScene left.</summary>
        public static void EnterLastScene()
        {
            SceneManager.LoadScene(lastScene);
        }
    }
}
