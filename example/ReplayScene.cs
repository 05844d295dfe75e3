using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Game;
using LitJson;
using TabTale;
using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;

namespace Example
{
    /// <summary>
    /// The contest replay (scene "Replay"): the scene holds GameRecordManage with its stage, roles, camera
    /// and replay UI; the start calls ShowVideo with a record file as the contest flow would, either as
    /// the full show or as the vote popup's 15-second preview.
    /// </summary>
    public static class ReplayScene
    {
        public const string Name = "Replay";
        public static readonly string[] RoleNames = { "Player", "teammate1", "teammate2", "opponent", "opponent1", "opponent2" };

        /// <summary>Camera shots by name with their clip lengths (two lengths: two clips queued).</summary>
        static readonly Dictionary<string, float[]> Shots = new Dictionary<string, float[]>
        {
            { "contest_enter", new[] { 2f, 2f } }, { "contest_enter01", new[] { 3f } }, { "contest_enter02", new[] { 3f } },
            { "dance_scene01", new[] { 2f } }, { "dance_scene02", new[] { 2f } }, { "dance_entrance_ready", new[] { 3f } },
            { "dance_entrance_right", new[] { 2f } }, { "dance_entrance_left", new[] { 2f } },
            { "dance_show01", new[] { 3f } }, { "dance_show02", new[] { 3f } }, { "dance_show03", new[] { 3f } },
            { "skill_spin", new[] { 2.5f } }, { "skill_wave", new[] { 2f } }, { "skill_jump", new[] { 1.5f, 1.5f } }, { "skill_slide", new[] { 3f } },
        };

        /// <summary>Role clips with lengths (the contest idles and provocations time the roles' auto-switch).</summary>
        static readonly Dictionary<string, float> Clips = new Dictionary<string, float>
        {
            { "contest_standby", 2f }, { "contest_standby01", 3f }, { "contest_standby02", 3f }, { "contest_standby03", 3f },
            { "contest_provocation01", 2.5f }, { "contest_provocation02", 2.5f }, { "contest_provocation03", 2.5f }, { "contest_provocation04", 2.5f },
        };

        static readonly string[] Flags = { "us", "gb", "cn", "fr", "de", "jp", "br", "il", "default" };

        public static void Register(Host host)
        {
            foreach (KeyValuePair<string, float[]> s in Shots)
                Host.Prefab("CameraAnim/camera@" + s.Key, go => Shot(go, s.Key, s.Value));
            foreach (KeyValuePair<string, float> c in Clips)
                Resources.Add(c.Key, new AnimationClip(c.Key, c.Value));
            foreach (string f in Flags)
                Resources.Add("Flags/flag_" + f, new Texture2D(64, 40) { name = "flag_" + f });
            Host.Prefab("EnterSceneAnim", go =>
            {
                go.AddComponent<GameRoleMoveAnimControl>();
                go.AddComponent<Animation>().AddClip(new AnimationClip("role_enter", 3f), "role_enter");
            });
            Host.Prefab("Stage/stage_floor_01", go => { });
            Host.Prefab("Stage/stage_lights_01", go => Host.Obj("Spots", go.transform, typeof(ParticleSystem)));
            Host.Prefab("Stage/stage_speaker_01", go => go.AddComponent<AudioSource>().clip = new AudioClip("stage_music_01", 90f));
            Host.Prefab("Music/battler_music_01", go => go.AddComponent<AudioSource>().clip = new AudioClip("battler_music_01", 90f));
            Host.Prefab("Popup/Panel_VotePop", go => Host.Picture("VideoImage", go.transform));
            foreach (string e in new[] { "Light_0", "Light_1", "Smoke_0", "Smoke_1", "Firework_0", "BodyEffect_0", "BodyEffect_1" })
            {
                Host.Prefab("ContestEffect/" + e, go =>
                {
                    go.AddComponent<ParticleSystem>();
                    if (e.StartsWith("Firework"))
                        go.AddComponent<AudioSource>().clip = new AudioClip("firework_boom", 2f);
                    if (e.StartsWith("BodyEffect"))
                        go.AddComponent<ContestEffect>().flowCharacter = true;
                });
            }
            Host.Scene(Name, root => Build(root));
        }

        /// <summary>A camera shot: the clips on an Animation, child 0 the mover, child 1 the look-at point.</summary>
        static void Shot(GameObject go, string name, float[] lengths)
        {
            go.AddComponent<GameCameraAniControl>();
            Animation ani = go.AddComponent<Animation>();
            for (int i = 0; i < lengths.Length; i++)
                ani.AddClip(new AnimationClip(name + "_" + i, lengths[i]), name + "_" + i);
            Host.Obj("Mover", go.transform).transform.localPosition = new Vector3(10f, 1.6f, -4f);
            Host.Obj("LookAt", go.transform).transform.localPosition = new Vector3(10f, 1f, 0f);
        }

        /// <summary>The replay as the scene file holds it: the main camera and GameRecordManage with every serialized field.</summary>
        public static GameRecordManage Build(Transform root)
        {
            GameObject cam = Host.Obj("Main Camera", root, typeof(Camera));
            cam.tag = "MainCamera";
            GameRecordManage m = Host.Obj("RecordManage", root, typeof(GameRecordManage)).GetComponent<GameRecordManage>();
            Transform video = Host.Obj("VideoRoot", m.transform).transform;
            Host.Set(m, "videoRoot", video);
            Host.Set(m, "recordCamera", cam.GetComponent<Camera>());
            foreach (string f in new[] { "StageRoot", "roleRoot", "effectRoot", "CameraAnimRoot", "RoleAnimRoot" })
                Host.Set(m, f, Host.Obj(char.ToUpper(f[0]) + f.Substring(1), video).transform);
            Host.Set(m, "poseControl", Host.Obj("DancePos", video, typeof(DancePosControl)).GetComponent<DancePosControl>());
            Host.Set(m, "effect1", Host.Obj("Effect1", video, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            Host.Set(m, "effect2", Host.Obj("Effect2", video, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            GameObject flags = Host.Obj("FlagsPanel", video);
            GameObject flag = Host.Obj("Flag", flags.transform, typeof(MeshRenderer), typeof(FlagControl));
            flag.GetComponent<MeshRenderer>().sharedMaterial = new Material("flag");
            Host.Set(m, "flagsPanel", flags);
            Host.Set(m, "flag", flag);
            Host.Set(m, "m_RenderTexture", new RenderTexture(256, 256, 24) { name = "VoteVideoTexture" });

            Transform ui = Host.Obj("VideoUI", video, typeof(Canvas)).transform;
            Host.Set(m, "m_UIObj", ui.gameObject);
            GameObject pause = Host.Button("RecordPause", ui);
            GamePauseButtonView pv = pause.AddComponent<GamePauseButtonView>();
            Host.Set(pv, "m_PauseIcon", Host.Obj("PauseIcon", pause.transform));
            Host.Set(pv, "m_PlayIcon", Hidden(Host.Obj("PlayIcon", pause.transform)));
            Host.Set(m, "pauseBtn", pv);
            Host.Button("VideoReturn", ui);
            GameObject turn = Hidden(Host.Obj("TurnObj", ui));
            ContestPlayDanceUIControl pd = Host.Obj("PlayDanceUI", ui, typeof(ContestPlayDanceUIControl)).GetComponent<ContestPlayDanceUIControl>();
            pd.m_TurnText = Host.Label("TurnText", turn.transform);
            Host.Set(m, "playDanceUIControl", pd);
            Host.Set(m, "m_TurnObj", turn);
            GameObject round = Hidden(Host.Obj("RoundObj", ui));
            Host.Label("RoundText", round.transform, "Round 2");
            Host.Set(m, "m_RoundObj", round);
            GameDanceVSControl vs = Hidden(Host.Obj("DanceVS", ui, typeof(GameDanceVSControl))).GetComponent<GameDanceVSControl>();
            foreach (string side in new[] { "Player", "Battler" })
            {
                Transform panel = Hidden(Host.Obj(side + "Panel", vs.transform)).transform;
                Host.Set(vs, "m_" + side + "Panel", panel.gameObject);
                Image avatar = Host.Picture(side + "Avatar", panel);
                avatar.sprite = Sprite.Create(new Texture2D(86, 96) { name = "avatar_blank" }, new Rect(0, 0, 86, 96), new Vector2(0.5f, 0.5f));
                Host.Set(vs, "m_" + side + "Avatar", avatar);
                Host.Set(vs, "m_" + side + "Name", Host.Label(side + "Name", panel));
                Host.Set(vs, "m_" + side + "Rank", Host.Label(side + "Rank", panel));
                GameFollowName tag = Hidden(Host.Obj(side + "NameTag", ui, typeof(GameFollowName))).GetComponent<GameFollowName>();
                Host.Set(tag, "m_NameText", Host.Label("Text", tag.transform));
                Host.Set(m, "m_" + side + "Name", tag);
            }
            Host.Set(m, "m_DanceVSControl", vs);
            return m;
        }

        static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static GameRecordManage Find()
        {
            return GameObject.Find("RecordManage").GetComponent<GameRecordManage>();
        }

        /// <summary>The record file: as given, else by its name in records/ beside the program; null when neither exists.</summary>
        public static string ReadRecord(string path)
        {
            if (!File.Exists(path) && !Path.IsPathRooted(path))
                path = Path.Combine(AppContext.BaseDirectory, "records", Path.GetFileName(path));
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Loads the scene, runs its first frame, and calls ShowVideo as the contest flow would. The
        /// record's "country" (kept beside the record by the flow, ignored by GameVideoData) becomes
        /// CountryJsonData's recorded country before the scene loads.
        /// </summary>
        public static GameRecordManage Open(Host host, string json, string name, bool popup)
        {
            JsonData data = JsonMapper.ToObject(json);
            CountryJsonData.Instance.recordCountry = ((IDictionary)data).Contains("country") ? (string)data["country"] : null;
            host.Load(Name);
            GameRecordManage m = Find();
            WatchAll(host, m);
            host.Frame();
            m.RecordVideoFinish = () => host.Say(Stamp("RecordVideoFinish called"));
            host.Say(Stamp("ShowVideo(" + name + (popup ? ", popup" : "") + ")"));
            m.ShowVideo(json, name, popup);
            return m;
        }

        /// <summary>
        /// Runs the replay until its teardown (the preview: until RecordVideoFinish and 2 s more), tapping
        /// RecordPause at pauseAt and again 2 s later, and VideoReturn at returnAt (seconds of frames
        /// from ShowVideo; negative: never). Returns whether it ended before limit seconds.
        /// </summary>
        public static bool Play(Host host, GameRecordManage m, bool popup, float pauseAt, float returnAt, float limit)
        {
            bool finished = false;
            Action before = m.RecordVideoFinish;
            m.RecordVideoFinish = () => { before(); finished = true; };
            Transform ui = Host.Get<GameObject>(m, "m_UIObj").transform;
            int frames = 0;
            Func<float, bool> due = at => at >= 0 && frames == (int)Math.Ceiling(at / Engine.FrameStep);
            while (frames * Engine.FrameStep < limit)
            {
                if (due(pauseAt))
                {
                    host.Say(Stamp("tap: RecordPause"));
                    host.Tap(ui.Find("RecordPause").gameObject);
                    host.Run(2f);
                    host.Say(Stamp("tap: RecordPause (2 s later)"));
                    host.Tap(ui.Find("RecordPause").gameObject);
                }
                if (due(returnAt))
                {
                    host.Say(Stamp("tap: VideoReturn"));
                    host.Tap(ui.Find("VideoReturn").gameObject);
                }
                if (!m.m_IsVideoing)
                {
                    host.Frame();
                    return true;
                }
                if (finished)
                {
                    host.Run(2f);
                    return true;
                }
                host.Frame();
                frames++;
            }
            host.Say("time limit reached");
            return false;
        }

        public static int Run(Host host, string[] args)
        {
            if (args.Length == 0)
                return 2;
            bool popup = false;
            float pauseAt = -1, returnAt = -1;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "popup")
                    popup = true;
                else if ((args[i] == "pause-at" || args[i] == "return-at") && i + 1 < args.Length
                    && float.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float at) && at >= 0)
                {
                    if (args[i] == "pause-at")
                        pauseAt = at;
                    else
                        returnAt = at;
                    i++;
                }
                else
                    return 2;
            }
            string json = ReadRecord(args[0]);
            if (json == null)
            {
                host.Say("record not found: " + args[0]);
                return 1;
            }
            GameRecordManage m;
            try
            {
                m = Open(host, json, Path.GetFileNameWithoutExtension(args[0]), popup);
            }
            catch (JsonException e)
            {
                host.Say("record is not valid: " + e.Message);
                return 1;
            }
            return Play(host, m, popup, pauseAt, returnAt, 600f) ? 0 : 1;
        }

        static string Stamp(string line)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0}s {1}", Time.time, line);
        }

        /// <summary>Text that is computed (with the time) when key changes; null while key is null.</summary>
        static Func<string> Stamped(Func<object> key, Func<string> text)
        {
            object last = null;
            string shown = null;
            return () =>
            {
                object now = key();
                if (now == null)
                {
                    last = shown = null;
                    return null;
                }
                if (!now.Equals(last))
                {
                    last = now;
                    shown = string.Format(CultureInfo.InvariantCulture, "{0} at {1:0.0}s", text(), Time.time);
                }
                return shown;
            };
        }

        static string Plain(string name)
        {
            return name.Replace("(Clone)", "");
        }

        static string Names(Transform parent, Func<Transform, string> extra = null)
        {
            List<string> names = new List<string>();
            foreach (Transform t in parent)
                if (t.gameObject)
                    names.Add(Plain(t.name) + (extra != null ? extra(t) : ""));
            return names.Count == 0 ? "none" : string.Join(", ", names);
        }

        /// <summary>What the player sees: roles and their moves, stage, camera shots, banners, audio, effects, pause, flag.</summary>
        static void WatchAll(Host host, GameRecordManage m)
        {
            Transform video = Host.Get<Transform>(m, "videoRoot");
            Transform roles = Host.Get<Transform>(m, "roleRoot");
            Transform shots = Host.Get<Transform>(m, "CameraAnimRoot");
            Transform effects = Host.Get<Transform>(m, "effectRoot");
            Camera cam = Host.Get<Camera>(m, "recordCamera");
            GameObject ui = Host.Get<GameObject>(m, "m_UIObj");
            GameObject turn = Host.Get<GameObject>(m, "m_TurnObj");
            GameObject round = Host.Get<GameObject>(m, "m_RoundObj");
            GameObject vs = Host.Get<GameDanceVSControl>(m, "m_DanceVSControl").gameObject;
            Text turnText = Host.Get<ContestPlayDanceUIControl>(m, "playDanceUIControl").m_TurnText;
            GamePauseButtonView pause = Host.Get<GamePauseButtonView>(m, "pauseBtn");
            Renderer flag = Host.Get<GameObject>(m, "flag").GetComponent<Renderer>();
            MusicManager music = strange.extensions.context.impl.Context.firstContext.injectionBinder.GetInstance<MusicManager>();

            host.Watch("video", Stamped(() => video.gameObject.activeSelf, () => video.gameObject.activeSelf ? "shown" : "hidden"));
            host.Watch("loading", () => TallenorLoadingControl.IsShowing ? "on" : "off");
            host.Watch("replay UI", () => ui.activeInHierarchy ? "shown" : "hidden");
            host.Watch("camera", () => !cam.gameObject.activeSelf ? "off" : "on, depth " + cam.depth + (cam.targetTexture != null ? ", into " + cam.targetTexture.name : ", to screen"));
            host.Watch("roles", () => Names(roles));
            host.Watch("stage", () => Names(Host.Get<Transform>(m, "StageRoot")));
            host.Watch("flag", () => flag.sharedMaterial.GetTexture("_MainTex")?.name ?? "none");
            host.Watch("shot", Stamped(() => Shot(shots), () => Plain(Shot(shots).name)));
            foreach (string role in RoleNames)
            {
                string r = role;
                Func<Animator> anim = () =>
                {
                    Transform t = roles.Find(r);
                    return t != null && t.gameObject && t.gameObject.activeInHierarchy ? t.GetComponent<TallenorRoleEntity>().Animation.animator : null;
                };
                host.Watch(r, Stamped(() => anim() == null ? null : (object)(anim().runtimeAnimatorController, anim().currentState, anim().recorderMode), () => Move(anim())));
            }
            host.Watch("versus card", () => vs.activeSelf ? Side(vs, "Player") + Side(vs, "Battler") : null);
            host.Watch("name tags", () => Tags(m));
            host.Watch("round banner", () => round.activeInHierarchy ? round.GetComponentInChildren<Text>().text : null);
            host.Watch("turn banner", Stamped(() => turn.activeInHierarchy ? turnText.text : null, () => turnText.text));
            host.Watch("audio", () => Audio(m, music));
            host.Watch("effects", () => Names(effects, t =>
            {
                ContestEffect e = t.GetComponent<ContestEffect>();
                return e != null && e.Flower != null ? " (on " + e.Flower.name + ")" : "";
            }));
            host.Watch("pause", () => (pause.transform.Find("PlayIcon").gameObject.activeSelf ? "on" : "off") + " (timeScale " + Time.timeScale + ")");
        }

        static GameObject Shot(Transform shots)
        {
            GameObject last = null;
            foreach (Transform t in shots)
                if (t.gameObject && t.GetComponent<GameCameraAniControl>() != null)
                    last = t.gameObject;
            return last;
        }

        static string Move(Animator a)
        {
            string s = a.currentState;
            if (s == "Play" && a.runtimeAnimatorController is AnimatorOverrideController o)
                s = "Play " + (o["Play"] != null ? o["Play"].name : "(no clip)");
            if (a.speed != 1f)
                s += " x" + a.speed.ToString(CultureInfo.InvariantCulture);
            if (a.recorderMode == AnimatorRecorderMode.Playback)
                s += " (pose held)";
            return s;
        }

        static string Side(GameObject vs, string side)
        {
            Transform p = vs.transform.Find(side + "Panel");
            if (!p.gameObject.activeSelf)
                return "";
            return (side == "Battler" ? " vs " : "") + p.Find(side + "Name").GetComponent<Text>().text + " " + p.Find(side + "Rank").GetComponent<Text>().text;
        }

        static string Tags(GameRecordManage m)
        {
            List<string> shown = new List<string>();
            foreach (string f in new[] { "m_PlayerName", "m_BattlerName" })
            {
                GameFollowName tag = Host.Get<GameFollowName>(m, f);
                if (tag.gameObject.activeSelf)
                    shown.Add(tag.GetComponentInChildren<Text>().text);
            }
            return shown.Count == 0 ? "none" : string.Join(", ", shown);
        }

        /// <summary>The clips playing on the replay's sources and the shared sound sources, and the picked song.</summary>
        static string Audio(GameRecordManage m, MusicManager music)
        {
            List<string> playing = new List<string>();
            List<AudioSource> sources = new List<AudioSource>(m.GetComponentsInChildren<AudioSource>(true));
            GameObject shared = GameObject.Find("TallenorAudio");
            if (shared != null)
                sources.AddRange(shared.GetComponents<AudioSource>());
            foreach (AudioSource s in sources)
                if (s.isPlaying)
                    playing.Add(s.clip.name + (s.loop ? " (loop)" : ""));
            if (music.MusicIsPlaying())
                playing.Add("song " + music.CurrentSong.songName);
            return playing.Count == 0 ? "silent" : string.Join(", ", playing);
        }
    }
}
