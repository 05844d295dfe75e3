using System;
using System.Collections;
using System.Globalization;
using Game;
using strange.extensions.context.impl;
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The contest results panel (scene "ContestResults") and the final score popup (over scene "FinalScore"),
    /// started as the contest flow leaves them: the player's category scores and record set, then
    /// ResultPanelAnim run on the results view, or the popup shown through ShowPopup.
    /// </summary>
    public static class ResultsScene
    {
        public const string ContestSceneName = "ContestResults";
        public const string FinalSceneName = "FinalScore";
        public const string PopupKey = "finalscore";
        /// <summary>
        /// Categories and Types are parallel: index i pairs a display name with its ScoreType, so
        /// their order must stay the same.
        /// </summary>
        static readonly string[] Categories = { "Style", "Fitness", "Floor" };
        static readonly ScoreType[] Types = { ScoreType.Style, ScoreType.Fiteness, ScoreType.Floor };

        public static void Register(Host host)
        {
            // Each scene name is paired with a builder that receives the scene root; the final
            // scene gets only an empty "ContestStage" object, and the popup comes from the
            // FinalScorePopup prefab builder.
            Host.Scene(ContestSceneName, root => BuildResultsView(root));
            Host.Scene(FinalSceneName, root => Host.Obj("ContestStage", root));
            Host.Prefab("FansHeart", go => go.AddComponent<FansStarView>());
            Host.Prefab("FinalScorePopup", BuildFinalPopup);
        }

        /// <summary>
        /// Resolves T from the first context's injection binder, so game data read here is the same
        /// data the views use.
        /// </summary>
        static T Bound<T>()
        {
            return Context.firstContext.injectionBinder.GetInstance<T>();
        }

        /// <summary>The results view with every serialized field, as the scene file holds it.</summary>
        public static GameContestRankView BuildResultsView(Transform root)
        {
            // Field names are built as "m_" + side + suffix, for example "m_PlayerFlyIcons" or
            // "m_BattlerTexts", and each must name a serialized field of GameContestRankView.
            GameContestRankView view = Host.Obj("ResultView", root, typeof(GameContestRankView)).GetComponent<GameContestRankView>();
            Transform t = view.transform;
            Host.Set(view, "m_ResultUIMask", Host.Obj("ResultMask", t));
            GameObject panel = Host.Obj("ResultPanel", t);
            // The panel starts 600 units below centre and inactive; WatchContest reports it only
            // once it is active, together with its y position.
            panel.transform.localPosition = new Vector3(0, -600, 0);
            panel.SetActive(false);
            Host.Set(view, "m_ResultUIParent", panel);
            Transform p = panel.transform;
            foreach (string side in new[] { "Player", "Battler" })
            {
                Host.Set(view, "m_" + side + "Particle", Host.Obj(side + "Particle", p, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
                Host.Set(view, "m_" + side + "IconTarget", Host.Obj(side + "IconTarget", p).transform);
                Host.Set(view, "m_" + side + "Score", Host.Label(side + "Score", p));
                Host.Set(view, "m_" + side + "ScoreProcessParent", Host.Obj(side + "Meter", p).transform);
                Host.Set(view, "m_" + side + "Name", Host.Label(side + "Name", p));
                GameObject[] icons = new GameObject[3];
                ParticleSystem[] trails = new ParticleSystem[3], booms = new ParticleSystem[3];
                Image[] bars = new Image[3];
                Text[] texts = new Text[3];
                // Each side gets three slots, one per category; the fly icons sit at x -100, 0 and
                // 100, at y 100.
                for (int i = 0; i < 3; i++)
                {
                    icons[i] = Host.Obj(side + "Icon" + i, p);
                    icons[i].transform.localPosition = new Vector3(-100 + 100 * i, 100, 0);
                    // Trails are children of their icon and move with it; booms are placed on the
                    // panel.
                    trails[i] = Host.Obj(side + "Trail" + i, icons[i].transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                    booms[i] = Host.Obj(side + "Boom" + i, p, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                    bars[i] = Host.Picture(side + "Bar" + i, p);
                    texts[i] = Host.Label(side + "BarText" + i, p);
                }
                Host.Set(view, "m_" + side + "FlyIcons", icons);
                Host.Set(view, "m_" + side + "Tralling", trails);
                Host.Set(view, "m_" + side + "Boom", booms);
                Host.Set(view, "m_" + side + "Process", bars);
                Host.Set(view, "m_" + side + "Texts", texts);
            }
            Host.Set(view, "m_SelfFansText", Host.Label("SelfFansText", t));
            Host.Set(view, "m_FansStarTarget", Host.Obj("FansStarTarget", t).transform);
            Host.Set(view, "m_SelfFansParent", Host.Obj("SelfFansParent", t).transform);
            return view;
        }

        /// <summary>The FinalScorePopup prefab: bars, total text, three medals, close button, fireworks, score panel.</summary>
        public static void BuildFinalPopup(GameObject go)
        {
            FinalScorePopup popup = go.AddComponent<FinalScorePopup>();
            Host.Set(popup, "m_PopupKey", PopupKey);
            Transform panel = Host.Button("scorePanel", go.transform).transform;
            ScoreProgress[] bars = new ScoreProgress[3];
            ShowNpcMedal[] medals = new ShowNpcMedal[3];
            for (int i = 0; i < 3; i++)
            {
                // Bar i takes Types[i], so "StyleProgress" shows ScoreType.Style and so on down
                // the parallel arrays.
                bars[i] = Host.Obj(Categories[i] + "Progress", panel, typeof(ScoreProgress)).GetComponent<ScoreProgress>();
                bars[i].Type = Types[i];
                Host.Set(bars[i], "m_Progress", Host.Picture("Fill", bars[i].transform));
                Host.Set(bars[i], "m_ScoreText", Host.Label("Text", bars[i].transform));
                // Medals are named from 1: "Medal1" to "Medal3".
                medals[i] = Host.Obj("Medal" + (i + 1), panel, typeof(ShowNpcMedal)).GetComponent<ShowNpcMedal>();
                Host.Set(medals[i], "m_ScoreText", Host.Label("Text", medals[i].transform));
            }
            Host.Set(popup, "allProgress", bars);
            Host.Set(popup, "medalImages", medals);
            Host.Set(popup, "totalScoreText", Host.Label("TotalScore", panel));
            Host.Set(popup, "closeButton", Host.Button("CloseButton", go.transform));
            Host.Set(popup, "fireWork", Host.Obj("FireWork", go.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
        }

        /// <summary>Parses non-negative ints; false on any bad one.</summary>
        static bool Ints(string[] args, int from, int count, int[] into)
        {
            // NumberStyles.None allows no sign, whitespace or separators, so "-5", " 5" and
            // "1,000" all fail, and no value can be negative. Slots of into past count keep their
            // defaults: a four-argument contest leaves fans at 0.
            for (int i = 0; i < count; i++)
                if (!int.TryParse(args[from + i], NumberStyles.None, CultureInfo.InvariantCulture, out into[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Checks the three scores starting at from: each must be at most 100, and their sum must
        /// be above zero. For example 0/0/0 fails, 101/0/0 fails and 0/0/1 passes.
        /// </summary>
        static bool ScoresOk(int[] s, int from)
        {
            int sum = 0;
            for (int i = from; i < from + 3; i++)
            {
                if (s[i] > 100)
                    return false;
                sum += s[i];
            }
            return sum > 0;
        }

        /// <summary>The player's category scores as the contest flow leaves them.</summary>
        static void SetScores(int style, int fitness, int floor)
        {
            GameGlobalData data = Bound<GameGlobalData>();
            data.CategoryScores[ScoreType.Style] = style;
            data.CategoryScores[ScoreType.Fiteness] = fitness;
            data.CategoryScores[ScoreType.Floor] = floor;
        }

        /// <summary>Prints a value once it has held for a frame, so tweens show their end values only.</summary>
        static Func<string> Settled(Func<string> read)
        {
            // prev holds the last read and shown holds the last settled value. Reads of "A", "B",
            // "B" give null, null, "B". While the value keeps changing, the previous settled value
            // stays on show.
            string prev = null, shown = null;
            return () =>
            {
                string now = read();
                if (now == prev)
                    shown = now;
                prev = now;
                return shown;
            };
        }

        static string NonEmpty(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        // ---------- contest results ----------

        /// <summary>contest SHOWS STYLE FITNESS FLOOR [FANS]</summary>
        public static int RunContest(Host host, string[] args)
        {
            int[] v = new int[5];
            // Returns 2 on a bad argument count, a bad number, zero shows or bad scores. Otherwise
            // v[0] is shows, v[1..3] the scores and v[4] the fans (0 when omitted).
            if (args.Length < 4 || args.Length > 5 || !Ints(args, 0, args.Length, v) || v[0] < 1 || !ScoresOk(v, 1))
                return 2;
            bool done = false;
            // done is captured by both lambdas: Flow sets it and FinishContest polls it.
            GameContestRankView view = StartContest(host, v[0], v[1], v[2], v[3], v[4], () => done = true);
            FinishContest(host, view, () => done);
            return 0;
        }

        /// <summary>
        /// Sets the record and scores as the contest flow leaves them, loads the results scene, watches it and
        /// starts ResultPanelAnim on the view; onReturned runs when that coroutine returns.
        /// </summary>
        public static GameContestRankView StartContest(Host host, int shows, int style, int fitness, int floor, int fans, Action onReturned)
        {
            // The record and scores are set before the scene loads, so the state is in place when
            // the results scene starts.
            GameRecordStateModel record = Bound<GameRecordStateModel>();
            GameGlobalData data = Bound<GameGlobalData>();
            record.ShowCompleteTimes = shows;
            record.CharacterFans = fans;
            SetScores(style, fitness, floor);
            host.Say("step: contest over, show " + shows + ", scores " + style + "/" + fitness + "/" + floor + ", fans before " + fans);
            host.Load(ContestSceneName);
            // The lookup runs after Load, by the name BuildResultsView gives the view.
            GameContestRankView view = GameObject.Find("ResultView").GetComponent<GameContestRankView>();
            // Watchers are attached before the first frame, so the opening state is also observed.
            WatchContest(host, view, data);
            host.Frame();
            host.Say("step: results panel");
            view.StartCoroutine(Flow(view, onReturned));
            return view;
        }

        static IEnumerator Flow(GameContestRankView view, Action onReturned)
        {
            // Yielding a nested StartCoroutine waits until ResultPanelAnim has finished, and only
            // then signals the caller.
            yield return view.StartCoroutine(view.ResultPanelAnim());
            onReturned();
        }

        /// <summary>Runs until the results coroutine has returned and the fan total has reached its target.</summary>
        public static void FinishContest(Host host, GameContestRankView view, Func<bool> returned)
        {
            // The first wait ends when Flow reports the coroutine returned. The fan count can
            // still be rising after that, hence the second wait.
            host.RunUntil(returned, 15);
            host.Say("step: results anim returned");
            Text fansText = Host.Get<Text>(view, "m_SelfFansText");
            // The target is the fans before the contest plus the fans won this time: 120 before
            // and 30 won wait for the text "150". The wait also needs every heart to be hidden.
            int target = Bound<GameRecordStateModel>().CharacterFans + Bound<GameGlobalData>().CurTimeGetFansNum;
            host.RunUntil(() => fansText.text == target.ToString() && ActiveHearts(view) == 0, 10);
            host.Run(0.2f);
        }

        /// <summary>
        /// Counts children that are themselves active (activeSelf), whatever their parents' state.
        /// </summary>
        static int ActiveHearts(GameContestRankView view)
        {
            int n = 0;
            foreach (Transform heart in Host.Get<Transform>(view, "m_SelfFansParent"))
                if (heart.gameObject.activeSelf)
                    n++;
            return n;
        }

        static void WatchContest(Host host, GameContestRankView view, GameGlobalData data)
        {
            // The fields are fetched once here; the watcher lambdas then read the live component
            // values on each call.
            Text playerName = Host.Get<Text>(view, "m_PlayerName"), battlerName = Host.Get<Text>(view, "m_BattlerName");
            GameObject panel = Host.Get<GameObject>(view, "m_ResultUIParent");
            Transform hearts = Host.Get<Transform>(view, "m_SelfFansParent");
            host.Watch("panel", Settled(() => panel.activeSelf ? "shown, y " + panel.transform.localPosition.y.ToString("0.#", CultureInfo.InvariantCulture) : null));
            host.Watch("names", () => NonEmpty(playerName.text) == null ? null : playerName.text + " vs " + battlerName.text);
            // Fans won are reported only once ContestScores has entries.
            host.Watch("fans won", () => data.ContestScores.Count == 0 ? null : data.CurTimeGetFansNum.ToString());
            foreach (string side in new[] { "Player", "Battler" })
            {
                string who = side == "Player" ? "your" : "rival";
                Text[] texts = Host.Get<Text[]>(view, "m_" + side + "Texts");
                Image[] bars = Host.Get<Image[]>(view, "m_" + side + "Process");
                for (int i = 0; i < 3; i++)
                {
                    // k is a per-iteration copy. A captured i would be shared by every lambda and
                    // read as 3 after the loop, which would go out of range.
                    int k = i;
                    host.Watch(who + " " + Categories[k] + " bar", Settled(() => NonEmpty(texts[k].text) == null ? null
                        : texts[k].text + " (fill " + bars[k].fillAmount.ToString("0.00", CultureInfo.InvariantCulture) + ")"));
                }
                Text score = Host.Get<Text>(view, "m_" + side + "Score");
                Transform meter = Host.Get<Transform>(view, "m_" + side + "ScoreProcessParent");
                host.Watch(who + " meter", Settled(() => NonEmpty(score.text) == null ? null
                    : score.text + " fans, y " + meter.localPosition.y.ToString("0.#", CultureInfo.InvariantCulture)));
            }
            // The winner is not wrapped in Settled and appears as soon as the first heart child
            // exists: "You" when playerWin is set, otherwise the battler's name.
            host.Watch("winner", () => hearts.childCount == 0 ? null : data.playerWin ? "You" : battlerName.text);
            host.Watch("hearts", Settled(() => hearts.childCount == 0 ? null : ActiveHearts(view) + " of " + hearts.childCount + " showing"));
            // The text is looked up again through Host.Get on every read rather than held like the
            // other fields.
            host.Watch("fan total", Settled(() => NonEmpty(Host.Get<Text>(view, "m_SelfFansText").text)));
        }

        // ---------- final score popup ----------

        /// <summary>final STYLE FITNESS FLOOR [FANS] [skip|back]</summary>
        public static int RunFinal(Host host, string[] args)
        {
            string skip = null;
            // A trailing "skip" or "back" is taken off only when more than three arguments are
            // given. So "final 50 60 70 12 back" gives scores 50/60/70, 12 fans and a back-key
            // skip, while "final 10 20 skip" keeps "skip" as a score and returns 2.
            if (args.Length > 3 && (args[args.Length - 1] == "skip" || args[args.Length - 1] == "back"))
            {
                skip = args[args.Length - 1];
                Array.Resize(ref args, args.Length - 1);
            }
            int[] v = new int[4];
            // v[3], the fans, stays 0 when only three scores are given.
            if (args.Length < 3 || args.Length > 4 || !Ints(args, 0, args.Length, v) || !ScoresOk(v, 0))
                return 2;
            FinalScorePopup popup = ShowFinal(host, v[0], v[1], v[2], v[3]);
            FinishFinal(host, popup, skip);
            return 0;
        }

        /// <summary>Sets the scores and this contest's fans, loads the stage and shows the popup as the contest flow does.</summary>
        public static FinalScorePopup ShowFinal(Host host, int style, int fitness, int floor, int fans)
        {
            SetScores(style, fitness, floor);
            // In the final popup the fans argument is this contest's win, not the record total
            // that StartContest sets.
            Bound<GameGlobalData>().CurTimeGetFansNum = fans;
            host.Say("step: final score, scores " + style + "/" + fitness + "/" + floor + " (total " + (style + fitness + floor) + "), fans won " + fans);
            host.Load(FinalSceneName);
            // Each close dispatch is logged with its popup key.
            Bound<TallenorPopupCloseSignal>().AddListener(key => host.Say("popup closed: " + key));
            FinalScorePopup popup = TallenorMainController.ShowPopup("FinalScorePopup", IModalMaskType.NonMasked, TallenorAudioID.None).GetComponent<FinalScorePopup>();
            WatchFinal(host, popup);
            host.Frame();
            return popup;
        }

        /// <summary>
        /// Runs the popup to its end, or skips (tap on scorePanel, or the back key) right after it has shown;
        /// then taps the close button.
        /// </summary>
        public static void FinishFinal(Host host, FinalScorePopup popup, string skip)
        {
            // The close button is fetched before any skip, so the final tap uses the field
            // BuildFinalPopup set.
            GameObject close = Host.Get<GameObject>(popup, "closeButton");
            if (skip != null)
            {
                // The skip waits at most 2 for input to be enabled and the popup to reach full
                // scale, so the tap or back key lands on a popup that is fully shown.
                host.RunUntil(() => Engine.inputEnabled && popup.transform.localScale == Vector3.one, 2);
                host.Say(skip == "skip" ? "step: tap scorePanel" : "step: back key");
                if (skip == "skip")
                    host.Tap(popup.transform.Find("scorePanel").gameObject);
                else
                    host.Back();
                host.Run(1);
            }
            else
            {
                // Without a skip, the run lasts until the popup's haveShowFinalScore flag is set
                // and the close button has grown to full scale, with a limit of 15.
                host.RunUntil(() => Host.Get<bool>(popup, "haveShowFinalScore") && close.transform.localScale == Vector3.one, 15);
                host.Run(0.2f);
            }
            host.Say("step: tap CloseButton");
            host.Tap(close);
            host.Frame();
        }

        static void WatchFinal(Host host, FinalScorePopup popup)
        {
            ScoreProgress[] bars = Host.Get<ScoreProgress[]>(popup, "allProgress");
            ShowNpcMedal[] medals = Host.Get<ShowNpcMedal[]>(popup, "medalImages");
            for (int i = 0; i < 3; i++)
            {
                Text bar = Host.Get<Text>(bars[i], "m_ScoreText"), medal = Host.Get<Text>(medals[i], "m_ScoreText");
                // popup == null uses Unity's overloaded comparison, which is also true once the
                // popup object is destroyed, so these watchers go quiet after closing.
                host.Watch(Categories[i] + " bar", Settled(() => popup == null ? null : NonEmpty(bar.text)));
                host.Watch("judge " + (i + 1), Settled(() => popup == null ? null : NonEmpty(medal.text)));
            }
            ParticleSystem fireWork = Host.Get<ParticleSystem>(popup, "fireWork");
            Text total = Host.Get<Text>(popup, "totalScoreText");
            GameObject close = Host.Get<GameObject>(popup, "closeButton");
            // The popup is reported as "shown" at full scale, "closed" once destroyed, and nothing
            // while it is scaling.
            host.Watch("popup", () => popup == null ? "closed" : popup.transform.localScale == Vector3.one ? "shown" : null);
            host.Watch("fireworks", () => popup != null && fireWork.isPlaying ? "playing" : null);
            host.Watch("applause", () => { int n = Applause(); return n == 0 ? null : n.ToString(); });
            host.Watch("fans text", Settled(() => popup == null ? null : NonEmpty(total.text)));
            // Reports "shown" at scale one and "hidden" at scale zero; any scale in between is
            // still tweening and reports nothing.
            host.Watch("close button", Settled(() => popup == null ? null : close.transform.localScale == Vector3.one ? "shown" : close.transform.localScale == Vector3.zero ? "hidden" : null));
        }

        /// <summary>Shared sound sources playing the applause that goes with the fireworks.</summary>
        public static int Applause()
        {
            // Returns 0 when no "TallenorAudio" object exists. Otherwise it counts the
            // AudioSources on it that are playing the applause clip, matched by clip name.
            GameObject audio = GameObject.Find("TallenorAudio");
            int n = 0;
            if (audio != null)
                foreach (AudioSource s in audio.GetComponents<AudioSource>())
                    if (s.isPlaying && s.clip != null && s.clip.name == "sound_effect/contest_08_applauded")
                        n++;
            return n;
        }
    }
}
