/*
 * Builds a gym scene and plays a grade choice and a timed tap round the way a player would.
 * Register defines the popup and tap-button prefabs and registers Build, which creates the stage,
 * camera anchors, UI and managers and fills their fields by name. Run parses the grade and the
 * steps. Enter seeds the visit record, listens for coins and adds watchers, ChooseGrade closes
 * both popups, Play repeats the steps until the round ends, and FollowDialog taps the coach's
 * button. The static Buttons list is filled by TrackButtons as tap buttons appear, and Step uses
 * it to pick the next button to tap.
 */
using System;
using System.Collections.Generic;
using Game;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The gym: the player picks a grade, reads how to play, then taps the buttons that pop up in time
    /// while her character jumps, balances and rotates; the coach's story dialog sends her on.
    /// </summary>
    public static class GymScene
    {
        /// <summary>
        /// Scene name used both when the scene is registered and when it is entered.
        /// </summary>
        public const string Name = "Gym";

        /// <summary>
        /// The words Run accepts after the grade. Step has a case or a branch for each of them.
        /// </summary>
        static readonly string[] Steps = { "perfect", "good", "miss", "pause", "play", "home", "back", "apppause" };

        /// <summary>A spawned tap button (a double one has two halves) and what the player did with each half.</summary>
        public class Spawned
        {
            /// <summary>
            /// Spawn order starting at 1. It appears in every printed line about the button, with
            /// "a" or "b" added for the halves of a double button.
            /// </summary>
            public int Number;
            public Transform Root;
            public bool Double;
            /// <summary>
            /// One or two entries. An entry compares equal to null once the game destroys that
            /// half, and Gone, TrackButtons and TapHalf rely on this.
            /// </summary>
            public DanceSceneButton[] Halves;
            /// <summary>
            /// Runs parallel to Halves. An entry stays null until TapHalf records a tap or
            /// TrackButtons records a miss, so each half is reported once.
            /// </summary>
            public string[] Outcome;
            /// <summary>
            /// Set by Step when it picks this button, so NextButton does not hand it out again.
            /// </summary>
            public bool Handled;

            public bool Gone
            {
                // True when every half is destroyed. For a single button the length check skips
                // Halves[1].
                get { return Halves[0] == null && (Halves.Length < 2 || Halves[1] == null); }
            }
        }

        /// <summary>
        /// Static, so it outlives a scene. Enter clears it, which makes numbering restart at 1.
        /// </summary>
        public static readonly List<Spawned> Buttons = new List<Spawned>();

        public static void Register(Host host)
        {
            // Each popup gets the key its view reads and the button names that ChooseGrade looks
            // up with GameObject.Find.
            Host.Prefab("GymSelectGradePopup", go =>
            {
                go.AddComponent<GymSelectGraderPopupView>();
                Host.Set(go.GetComponent<GymSelectGraderPopupView>(), "m_PopupKey", "selectgrade");
                foreach (string b in new[] { "EasyButton", "MediumButton", "HardButton" })
                    Host.Button(b, go.transform);
            });
            Host.Prefab("GymHowToPlayPopup", go =>
            {
                go.AddComponent<GymHowToPlayPopupView>();
                Host.Set(go.GetComponent<GymHowToPlayPopupView>(), "m_PopupKey", "howtoplay");
                Host.Button("GymDescCloseButton", go.transform);
            });
            Host.Prefab("Catwalk_Button_One", go => go.AddComponent<DanceSceneButton>());
            // The double button's halves are DanceSceneButton children. TrackButtons collects them
            // with GetComponentsInChildren in child order, so Button1 becomes half "a".
            Host.Prefab("Catwalk_Button_Double", go =>
            {
                go.AddComponent<DanceSceneDoubleButton>();
                Host.Obj("Button1", go.transform, typeof(DanceSceneButton));
                Host.Obj("Button2", go.transform, typeof(DanceSceneButton));
            });
            Host.Prefab("GymGold", go => go.AddComponent<Image>());
            Host.Scene(Name, Build);
        }

        static void Build(Transform root)
        {
            // The scene module and the main camera come first, then the stage, the UI and the
            // managers that reference them.
            Host.Obj("GymSceneModule", root, typeof(GymSceneModule));
            Host.Obj("Main Camera", root, typeof(Camera)).tag = "MainCamera";

            Transform stage = Host.Obj("Stage", root).transform;
            // The character goes to the manager's characterController field, and Stage reads its
            // animator from there.
            GymCharacterController character = Host.Obj("Character", stage, typeof(GymCharacterController)).GetComponent<GymCharacterController>();
            GameObject move = Host.Obj("CameraMove", stage);
            // The camera anchors sit 1.5 up and 6 back, looking at a point 1 unit up. The manager
            // gets them as its move and look transforms.
            move.transform.localPosition = new Vector3(0f, 1.5f, -6f);
            GameObject look = Host.Obj("CameraLook", stage);
            look.transform.localPosition = new Vector3(0f, 1f, 0f);

            Transform canvas = Host.Obj("UICanvas", root, typeof(Canvas)).transform;
            // There are two GymBtnHome objects: this top one and one on the pause panel.
            // OnScreenButton picks between them through the manager's field and the panel's child,
            // not by name alone.
            GameObject home = Host.Button("GymBtnHome", canvas);
            GameObject pause = Host.Button("GymBtnPause", canvas);
            GameObject countDown = Host.Obj("CountDown", canvas);
            GameObject pausePanel = Host.Obj("PausePanel", canvas);
            Host.Button("GymBtnPlay", pausePanel.transform);
            Host.Button("GymBtnHome", pausePanel.transform);
            // TrackButtons treats every child of this panel as a spawned tap button.
            GameObject buttonPanel = Host.Obj("CombooButPanel", canvas);
            GameObject scoreBar = Host.Obj("ScoreBar", canvas);
            scoreBar.transform.localPosition = new Vector3(-400f, 300f, 0f);
            // The labels start at "0" and "0/0". Text reads them by object name, so these names
            // must stay unique.
            GameObject combo = Host.Label("CombooPanel", scoreBar.transform, "0").gameObject;
            GameObject score = Host.Label("ScorePanel", scoreBar.transform, "0").gameObject;
            GameObject perfect = Host.Label("PerfectPanel", canvas, "0/0").gameObject;
            GameObject coins = Host.Obj("Coins", canvas);
            GameObject talk = Host.Obj("BtmTalk", canvas);
            Image head = Host.Picture("HeadImg", talk.transform);
            Text dialogText = Host.Label("TextDialog", talk.transform);

            // One object carries the dance controller and all the mini-game components, and the
            // controller's fields are then set by name.
            GymDanceButtonController dance = Host.Obj("GymDanceButtonController", canvas,
                typeof(GymDanceButtonController), typeof(GymJumpGame), typeof(GymBalanceGame), typeof(GymBalanceGameMiddle),
                typeof(GymRotateGame), typeof(GymRotateGameMiddle), typeof(GymTurnAfterGame), typeof(GymDumbbellGame)).GetComponent<GymDanceButtonController>();
            Host.Set(dance, "CombooButPanel", buttonPanel);
            Host.Set(dance, "CombooPanel", combo);
            Host.Set(dance, "ScorePanel", score);
            Host.Set(dance, "PerfectPanel", perfect);
            Host.Set(dance, "m_PausePanle", pausePanel);

            // The gold view puts coins under the Coins object and flies them to the score label.
            GymGoldFlyView gold = Host.Obj("GymGoldFlyView", canvas, typeof(GymGoldFlyView)).GetComponent<GymGoldFlyView>();
            gold.ParentGameObject = coins;
            gold.flyToTarget = score;

            // The manager's public fields are set directly and its other fields through Host.Set
            // by name.
            GymSceneManager m = Host.Obj("GymSceneManager", root, typeof(GymSceneManager)).GetComponent<GymSceneManager>();
            Host.Set(m, "m_PausePanle", pausePanel);
            m.btnHome = home;
            m.btnPause = pause;
            m.countDownObj = countDown;
            Host.Set(m, "characterController", character);
            m.headImg = head;
            m.textDialog = dialogText;
            m.btmTalk = talk;
            m.perfectTextObj = perfect;
            Host.Set(m, "m_MoveTrans", move.transform);
            Host.Set(m, "m_LookTrans", look.transform);
            Host.Set(m, "m_RoleRoot", character.transform);
        }

        // ---------- looking at the scene ----------

        public static GymSceneManager Manager
        {
            get
            {
                GameObject go = GameObject.Find("GymSceneManager");
                return go == null ? null : go.GetComponent<GymSceneManager>();
            }
        }

        /// <summary>The animator state of the player's character.</summary>
        public static string Stage(GymSceneManager m)
        {
            // Returns null when the character controller or its animation is missing.
            GymCharacterController c = Host.Get<GymCharacterController>(m, "characterController");
            return c == null || c.gymAnimtion == null ? null : c.gymAnimtion.animator.currentState;
        }

        public static string Text(string panel)
        {
            // Finds the label by object name. There is no null check, so the panel must exist.
            return GameObject.Find(panel).GetComponent<Text>().text;
        }

        public static bool Paused(GymSceneManager m)
        {
            // The pause panel counts as shown whenever its scale is not zero, whatever its active
            // state.
            return Host.Get<GameObject>(m, "m_PausePanle").transform.localScale != Vector3.zero;
        }

        /// <summary>The text of the coach's story dialog, null when it is not up.</summary>
        public static string DialogText()
        {
            // The dialog is searched under the main controller's popupRoot. A missing path means
            // the dialog is not up.
            Transform t = TallenorMainController.Instance.popupRoot.Find("StoryDialog/DialogText");
            return t == null ? null : t.GetComponent<Text>().text;
        }

        public static GameObject DialogButton()
        {
            Transform b = TallenorMainController.Instance.popupRoot.Find("StoryDialog/DialogButton");
            return b == null ? null : b.gameObject;
        }

        static string Pos(DanceSceneButton half)
        {
            // Reads the half's private toPos and prints only x and y.
            Vector3 p = Host.Get<Vector3>(half, "toPos");
            return "(" + p.x + ", " + p.y + ")";
        }

        /// <summary>Notes new buttons and halves that went; the line to print, or null when nothing happened.</summary>
        static string TrackButtons()
        {
            // Without a manager there is nothing to track, and null means nothing to print.
            GymSceneManager m = Manager;
            if (m == null)
                return null;
            List<string> events = new List<string>();
            // The first loop registers children of CombooButPanel that are not yet in Buttons. The
            // second loop marks halves that vanished without a tap as missed.
            foreach (Transform t in GameObject.Find("CombooButPanel").transform)
            {
                // Matching is by reference, so a new button with an equal name is still tracked as
                // new.
                if (Buttons.Exists(b => ReferenceEquals(b.Root, t)))
                    continue;
                Spawned s = new Spawned { Number = Buttons.Count + 1, Root = t };
                s.Double = t.GetComponent<DanceSceneDoubleButton>() != null;
                s.Halves = s.Double ? t.GetComponentsInChildren<DanceSceneButton>() : new[] { t.GetComponent<DanceSceneButton>() };
                s.Outcome = new string[s.Halves.Length];
                Buttons.Add(s);
                // For a double button, exactly two halves are printed, so a double button must
                // have at least two.
                events.Add(s.Number + " spawned: " + (s.Double ? "double at " + Pos(s.Halves[0]) + " + " + Pos(s.Halves[1]) : "single at " + Pos(s.Halves[0])));
            }
            foreach (Spawned s in Buttons)
                for (int i = 0; i < s.Halves.Length; i++)
                    if (s.Outcome[i] == null && s.Halves[i] == null)
                    {
                        s.Outcome[i] = "missed";
                        events.Add(s.Number + (s.Double ? (i == 0 ? "a" : "b") : "") + " missed");
                    }
            // Several events from one poll are joined with "; ", for example "3 spawned: single at
            // (120, -40); 2b missed".
            return events.Count == 0 ? null : string.Join("; ", events);
        }

        // ---------- playing ----------

        /// <summary>
        /// Sets the record as the earlier gym visits left it, listens to the coins, enters the gym as the
        /// game does (EnterScene) and prints what the player sees; returns the scene manager.
        /// </summary>
        public static GymSceneManager Enter(Host host, int visits)
        {
            // With visits above 0 the record says the gym was visited before. With 0 the record is
            // left as it is.
            IInjectionBinder binder = Context.firstContext.injectionBinder;
            if (visits > 0)
                binder.GetInstance<GameRecordStateModel>().SetData("isNotFirstGym", true);
            binder.GetInstance<GoldFlyToScoreBarFinishSignal>().AddListener(v => host.Say("coin arrived at the score bar: +" + v));
            // Cleared before entering, so numbering starts at 1 and no destroyed entries from an
            // earlier visit remain.
            Buttons.Clear();

            host.Enter(Name);
            GymSceneManager m = Manager;
            // The manager is captured once. here() turns false when it is gone or replaced, and
            // the watchers then yield null.
            Func<bool> here = () => Manager == m && m != null;
            host.Watch("grade", () =>
            {
                // Nothing is shown while no grade is chosen (GYMGrade.None).
                if (!here() || m.gymData.gymCrtGrade == GYMGrade.None)
                    return null;
                GymData d = m.gymData;
                return d.gymCrtGrade + " (pace " + d.delayTime + " s, double-button ratio " + d.DoubleButtonRatio + ")";
            });
            // The two names are concatenated: with both buttons shown this prints
            // "GymBtnHomeGymBtnPause", and with neither it prints an empty string.
            host.Watch("top button", () => here() ? (m.btnHome.activeSelf ? "GymBtnHome" : "") + (m.btnPause.activeSelf ? "GymBtnPause" : "") : null);
            host.Watch("round", () => here() ? m.gymData.gameState.ToString() : null);
            host.Watch("pause panel", () => here() ? (Paused(m) ? "shown" : "hidden") + ", time scale " + Time.timeScale : null);
            // TrackButtons is itself the watcher, so Buttons is filled whenever the host evaluates
            // its watchers.
            host.Watch("button", TrackButtons);
            host.Watch("combo", () => here() ? Text("CombooPanel") : null);
            // The label is reported only while it equals the data's ScoreNum. While they differ
            // the watcher yields null.
            host.Watch("score text", () => here() && Text("ScorePanel") == m.gymData.ScoreNum.ToString() ? Text("ScorePanel") : null);
            host.Watch("perfect", () => here() ? Text("PerfectPanel") : null);
            host.Watch("gold score", () => here() ? m.gymData.goldScore.ToString() : null);
            host.Watch("stage clip", () => here() ? Stage(m) : null);
            host.Watch("dialog", DialogText);
            host.Frame();
            return Manager;
        }

        /// <summary>easy/medium/hard tap that button in the grade popup; back leaves it by the back key. Then the how-to-play popup is closed.</summary>
        public static void ChooseGrade(Host host, string grade)
        {
            // Waits up to two seconds for the grade popup, then half a second more before acting.
            host.RunUntil(() => GameObject.Find("EasyButton") != null, 2f);
            host.Run(0.5f);
            if (grade == "back")
            {
                host.Say("step: back key on the grade popup");
                host.Back();
            }
            else
            {
                // Capitalises the first letter: "medium" becomes "MediumButton". Run passes only
                // easy, medium, hard or back here.
                string button = char.ToUpper(grade[0]) + grade.Substring(1) + "Button";
                host.Say("step: tap " + button);
                host.Tap(GameObject.Find(button));
            }
            // If the how-to-play popup does not appear within two seconds, for example after
            // leaving by the back key, nothing more is done.
            if (!host.RunUntil(() => GameObject.Find("GymDescCloseButton") != null, 2f))
                return;
            host.Run(0.5f);
            host.Say("step: tap GymDescCloseButton");
            host.Tap(GameObject.Find("GymDescCloseButton"));
        }

        static Spawned NextButton()
        {
            // Returns the earliest spawned button that is neither handled nor fully gone, or null.
            return Buttons.Find(b => !b.Handled && !b.Gone);
        }

        static float Progress(DanceSceneButton half)
        {
            return Host.Get<float>(half, "progress");
        }

        /// <summary>
        /// A destroyed half is skipped and its Outcome is left null.
        /// </summary>
        static void TapHalf(Host host, Spawned s, int i, IInjectionBinder binder)
        {
            DanceSceneButton half = s.Halves[i];
            if (half == null)
                return;
            int score = 0;
            // The listener captures the score the game signals during the tap. It is removed right
            // after, so listeners do not pile up over many taps.
            Action<int, Vector3> onClick = (n, p) => score = n;
            GymData d = binder.GetInstance<GymData>();
            d.gymClickButtonSignal.AddListener(onClick);
            bool delivered = Engine.Tap(half.gameObject, new Vector2(half.transform.position.x, half.transform.position.y));
            d.gymClickButtonSignal.RemoveListener(onClick);
            // An undelivered tap reads "tap did nothing". A score equal to PerfectScore reads
            // "perfect". Any other delivered score, 0 included, reads "good".
            s.Outcome[i] = !delivered ? "tap did nothing" : score == DanceSceneButton.PerfectScore ? "perfect, +" + score : "good, +" + score;
            host.Say(s.Number + (s.Double ? (i == 0 ? "a" : "b") : "") + " tapped at progress " + Progress(half).ToString("0.00") + ": " + s.Outcome[i]);
            host.Frame();
        }

        /// <summary>
        /// One step of the player. perfect/good/miss act on the next button (waiting for it to come):
        /// a tap on the beat, a tap when it is half grown, no tap. Returns whether a button was dealt with.
        /// </summary>
        public static bool Step(Host host, string step)
        {
            // Manager and binder are read once at the start of the step.
            GymSceneManager m = Manager;
            IInjectionBinder binder = Context.firstContext.injectionBinder;
            switch (step)
            {
                case "pause":
                case "play":
                case "home":
                    // Pause, play and home never count as dealing with a button, so they return
                    // false even when the tap lands.
                    GameObject button = OnScreenButton(m, step);
                    if (button == null)
                    {
                        host.Say("step: " + step + ", but its button is not on screen");
                        return false;
                    }
                    host.Say("step: tap " + button.name + (button.transform.parent.name == "PausePanel" ? " on the pause panel" : ""));
                    host.Tap(button);
                    // After a pause, three seconds run and the growth of Buttons shows whether
                    // spawning went on.
                    if (step == "pause" && Manager != null)
                    {
                        int before = Buttons.Count;
                        host.Run(3f);
                        host.Say("buttons spawned in the next 3 s: " + (Buttons.Count - before));
                    }
                    return false;
                case "back":
                    host.Say("step: back key");
                    host.Back();
                    host.Run(0.5f);
                    return false;
                case "apppause":
                    host.Say("step: the app pauses and comes back");
                    host.AppPause(true);
                    host.Run(0.5f);
                    host.AppPause(false);
                    return false;
            }

            // A tap step is refused while the pause panel is shown. No time passes, and false is
            // returned.
            if (m != null && Paused(m))
            {
                host.Say("step: " + step + ", but the pause panel covers the buttons");
                return false;
            }
            // Waits up to ten seconds for the next button or the end of the round. If the round
            // ended, false is returned without a message.
            if (!host.RunUntil(() => RoundOver() || NextButton() != null, 10f) || RoundOver())
            {
                if (RoundOver())
                    return false;
                host.Say("step: " + step + ", but no button came");
                return false;
            }
            Spawned s = NextButton();
            s.Handled = true;
            host.Say("step: " + step + " on button " + s.Number);
            if (step == "miss")
            {
                // A miss waits up to five seconds for the button to disappear, and TrackButtons
                // then records it as missed.
                host.RunUntil(() => Manager == null || s.Gone, 5f);
            }
            else
            {
                // good: half grown, well before the beat; perfect: on the beat.
                float tapAt = step == "good" ? 0.5f : 0.97f;
                // Only the first half's progress sets the moment. For example, "good" waits until
                // progress reaches 0.5, then taps every half at once.
                host.RunUntil(() => s.Halves[0] == null || Progress(s.Halves[0]) >= tapAt, 5f);
                for (int i = 0; i < s.Halves.Length; i++)
                    TapHalf(host, s, i, binder);
            }
            // Returns true once a button was picked, even if the taps did nothing.
            return true;
        }

        /// <summary>The button a player can see for pause/play/home: the top ones, or those on the pause panel while it is shown.</summary>
        static GameObject OnScreenButton(GymSceneManager m, string step)
        {
            // Pause is offered only at the top. Home prefers the top button and falls back to the
            // pause panel. Play exists only on the pause panel.
            if (m == null)
                return null;
            if (step == "pause")
                return m.btnPause.activeSelf ? m.btnPause : null;
            if (step == "home" && m.btnHome.activeSelf)
                return m.btnHome;
            return Paused(m) ? Host.Get<GameObject>(m, "m_PausePanle").transform.Find(step == "play" ? "GymBtnPlay" : "GymBtnHome").gameObject : null;
        }

        /// <summary>Whether the round is over (or the gym was left).</summary>
        public static bool RoundOver()
        {
            GymSceneManager m = Manager;
            // Leaving the gym counts as the round being over, so loops that wait on this also stop
            // after an exit.
            return m == null || m.gymData.gameState == GYMGameState.Over;
        }

        /// <summary>
        /// Repeats the steps until the round ends, the gym is left, a whole pass deals with no button, or
        /// 200 passes (misses alone never end a round).
        /// </summary>
        public static void Play(Host host, IList<string> steps)
        {
            // A pass runs all steps once. The 200-pass cap bounds a round that never ends.
            for (int pass = 0; !RoundOver(); pass++)
            {
                if (pass == 200)
                {
                    host.Say("the round has not ended after 200 passes of the steps: stopping here");
                    return;
                }
                bool progress = false;
                foreach (string step in steps)
                {
                    if (RoundOver())
                        break;
                    // Step returns true for perfect, good and miss whenever a button was picked.
                    // Only passes made entirely of the other steps, or where no button came, end
                    // the loop below.
                    progress |= Step(host, step);
                }
                if (!progress && !RoundOver())
                {
                    host.Say("the steps deal with no button: stopping here");
                    return;
                }
            }
        }

        /// <summary>Waits for the coach's dialog, lets the win clip play, taps DialogButton; returns the scene entered.</summary>
        public static string FollowDialog(Host host)
        {
            // Waits up to fifteen seconds for the dialog, gives the win clip five seconds, then
            // taps the button. The returned name is whatever scene is active afterwards.
            if (!host.RunUntil(() => DialogButton() != null, 15f))
            {
                host.Say("no story dialog");
                return null;
            }
            host.Run(5f);
            host.Say("step: tap DialogButton");
            host.Tap(DialogButton());
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        public static int Run(Host host, string[] args)
        {
            int visits = 0;
            List<string> steps = new List<string>();
            // args[0] is the grade, so parsing of the steps starts at index 1.
            for (int i = 1; i < args.Length; i++)
            {
                // A valid "--visit N" consumes N. A missing, non-numeric or negative N falls
                // through, and since "--visit" is not in Steps the run returns 2.
                if (args[i] == "--visit" && i + 1 < args.Length && int.TryParse(args[i + 1], out visits) && visits >= 0)
                    i++;
                else if (Array.IndexOf(Steps, args[i]) >= 0)
                    steps.Add(args[i]);
                else
                {
                    Console.Error.WriteLine("gym: unknown step '" + args[i] + "'");
                    return 2;
                }
            }
            // With no arguments the loop is skipped and this check returns 2. It also returns 2
            // for an unknown grade or when no steps are given.
            if (args.Length == 0 || Array.IndexOf(new[] { "easy", "medium", "hard", "back" }, args[0]) < 0 || steps.Count == 0)
                return 2;

            host.Say("gym visits before: " + visits);
            Enter(host, visits);
            ChooseGrade(host, args[0]);
            Play(host, steps);
            // The dialog is followed only when the round ended while still in the gym.
            if (Manager != null && RoundOver())
                FollowDialog(host);
            host.Run(0.5f);
            return 0;
        }
    }
}
