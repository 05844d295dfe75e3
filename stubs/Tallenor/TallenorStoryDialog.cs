// Replacement for the maker's scene/popup framework: the story dialog (lines of text and one button).
using System;
using System.Collections;
using strange.extensions.context.impl;
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace TallenorPlay
{
    /// <summary>What a story dialog shows and how it behaves.</summary>
    public class TallenorStoryDialogDataModel
    {
        public string speaker;
        public string[] lines;
        public bool buttonEnable;
        public bool tipEnable;
        public bool hasMask;
        public bool backEvent;
        public bool autoClose;
        public bool canClickDialogClose;
    }

    public static class TallenorStoryDialogDB
    {
        /// <summary>A dialog with the speaker on the left.</summary>
        public static TallenorStoryDialogDataModel GeneralLeft(string speaker, string[] lines)
        {
            return new TallenorStoryDialogDataModel { speaker = speaker, lines = lines };
        }
    }

    public class TallenorStoryDialogManager : IBackButtonListener
    {
        public static TallenorStoryDialogManager Instance { get; } = new TallenorStoryDialogManager();

        /// <summary>
        /// Builds "StoryDialog" under the popup root (a Text "DialogText" with the lines, a button
        /// "DialogButton"). A click of that button removes the dialog; the coroutine then runs onDone.
        /// </summary>
        public IEnumerator ShowDialog(TallenorStoryDialogDataModel model, Action onDone)
        {
            GameObject dialog = new GameObject("StoryDialog");
            dialog.transform.SetParent(TallenorMainController.Instance.PopupParent, false);
            GameObject text = new GameObject("DialogText");
            text.transform.SetParent(dialog.transform, false);
            text.AddComponent<Text>().text = string.Join("\n", model.lines);
            GameObject button = new GameObject("DialogButton");
            button.transform.SetParent(dialog.transform, false);
            TallenorUINormalButton dialogButton = button.AddComponent<TallenorUINormalButton>();

            // The dialog goes at the click itself, so it never outlives a scene the click leaves.
            TallenorUIButtonClickSignal clickSignal = Context.firstContext.injectionBinder.GetInstance<TallenorUIButtonClickSignal>();
            BackButtonService backButtons = Context.firstContext.injectionBinder.GetInstance<BackButtonService>();
            bool clicked = false;
            Action<TallenorUINormalButton> onClick = null;
            onClick = clickedButton =>
            {
                if (clickedButton != dialogButton)
                    return;
                clicked = true;
                clickSignal.RemoveListener(onClick);
                backButtons.RemoveListener(this);
                UnityEngine.Object.Destroy(dialog);
            };
            clickSignal.AddListener(onClick);

            // With backEvent the dialog takes the back key while it is up.
            if (model.backEvent)
                backButtons.AddListener(this);
            while (!clicked)
                yield return null;
            if (onDone != null)
                onDone();
        }

        public bool HandleBackButtonPress()
        {
            return true;
        }
    }
}
