/*
 * Builds a clinic scene out of plain objects and then plays it the way a player would. Register
 * adds the role clips, two red materials and three prefabs, then registers Build, which creates
 * the room, a sliding panel holding two sets of four tools, the hints and wound markers, and sets
 * the scene manager's fields by name. Run checks every argument before anything starts. Enter
 * subscribes to the game's signals and enters the scene, WatchScene adds observers, and Step
 * carries out each action and waits for the game to settle. DragAllowed and StarsPaid are static
 * state written by signal listeners and read by Step and the watchers.
 */
using System;
using System.Collections.Generic;
using Game;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using TabTale;
using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;

namespace Example
{
    /// <summary>
    /// The clinic: the player's character sits on the chair as the patient, and the player drags the
    /// eight tools from a sliding panel onto her.
    /// </summary>
    public static class ClinicScene
    {
        /// <summary>
        /// Scene name used both when the scene is registered in Register and when it is entered in
        /// Enter, so the two always refer to the same scene.
        /// </summary>
        public const string Name = "Clinic";

        /// <summary>
        /// Each tool's position in its array is its slot index (see Slot). Build indexes both
        /// arrays with i from 0 to 3, so each array must hold exactly four tools. OnScreen treats
        /// any tool that is not in TopSet as a bottom tool.
        /// </summary>
        public static readonly GameClinicItemId[] TopSet = { GameClinicItemId.Spray, GameClinicItemId.Cotton, GameClinicItemId.IceBag, GameClinicItemId.Perspective };
        public static readonly GameClinicItemId[] BottomSet = { GameClinicItemId.Injector, GameClinicItemId.Pill, GameClinicItemId.Thermometer, GameClinicItemId.Stethoscope };

        /// <summary>Panel y that shows the bottom set (the scene manager's downArrow target).</summary>
        const float BottomY = -768f;

        /// <summary>The role clips with their lengths in seconds.</summary>
        static readonly Dictionary<string, float> Clips = new Dictionary<string, float>
        {
            { "clinic_standby01", 3f }, { "clinic_standby02", 3f }, { "clinic_smile", 2f },
            { "clinic_penwu", 2f }, { "clinic_icebag", 3f }, { "clinic_thermometer", 2.5f },
            { "clinic_chiyao", 3f }, { "clinic_echometer", 3f }, { "clinic_dazhen", 3f }, { "clinic_shengli", 4f },
        };

        /// <summary>The bone each tool's wound marker sits on.</summary>
        static readonly Dictionary<GameClinicItemId, string> Bones = new Dictionary<GameClinicItemId, string>
        {
            { GameClinicItemId.Spray, "Bip01 L Calf" }, { GameClinicItemId.Cotton, "Bip01 L Calf" },
            { GameClinicItemId.IceBag, "Bip01 Head" }, { GameClinicItemId.Perspective, "Bip01 Spine1" },
            { GameClinicItemId.Injector, "Bip01 R UpperArm" }, { GameClinicItemId.Pill, "Bip01 Head" },
            { GameClinicItemId.Thermometer, "Bip01 Head" }, { GameClinicItemId.Stethoscope, "Bip01 Spine1" },
        };

        /// <summary>Whether the last ClinicItemDragSingal allowed dragging.</summary>
        public static bool DragAllowed { get; private set; }

        /// <summary>Stars paid since the scene was entered.</summary>
        public static int StarsPaid { get; private set; }

        /// <summary>
        /// Every clip from Clips is added under its own name with its length, together with the two
        /// red materials, before the scene itself is registered. The three prefabs are created here
        /// and captured by the lambda below, so Build can hand them to the scene manager.
        /// </summary>
        public static void Register(Host host)
        {
            foreach (KeyValuePair<string, float> c in Clips)
                Resources.Add(c.Key, new AnimationClip(c.Key, c.Value));
            Resources.Add("face_red", RedMaterial("face_red"));
            Resources.Add("head_red", RedMaterial("head_red"));

            // The ice bag and cup prefabs are left empty. Only the pill prefab gets an Animation
            // component, carrying a one-second clip named "pill_take".
            GameObject iceBag = Host.Prefab("clinic/IceBag", go => { });
            GameObject pill = Host.Prefab("clinic/Pill", go => go.AddComponent<Animation>().AddClip(new AnimationClip("pill_take", 1f), "pill_take"));
            GameObject cup = Host.Prefab("clinic/Cup", go => { });
            Host.Scene(Name, root => Build(root, iceBag, pill, cup));
        }

        /// <summary>
        /// The colour is opaque red, alpha 1, so Tint reports "red" for this material until its
        /// alpha is lowered.
        /// </summary>
        static Material RedMaterial(string name)
        {
            Material m = new Material(name);
            m.SetColor("_Color", new Color(1f, 0f, 0f, 1f));
            return m;
        }

        /// <summary>
        /// Objects are created before the manager so that every Host.Set call at the end has a
        /// finished object to point the manager's field at.
        /// </summary>
        static void Build(Transform root, GameObject iceBag, GameObject pill, GameObject cup)
        {
            Host.Obj("ClinicModule", root, typeof(TallenorClinicModule));
            Host.Obj("Main Camera", root, typeof(Camera)).tag = "MainCamera";

            Transform room = Host.Obj("Room", root).transform;
            Host.Obj("Background", room);
            // The patient area is raised 100 units. Every tool gets it as its drop target, and the
            // manager gets its transform as modelRoot.
            GameObject patientArea = Host.Obj("PatientArea", room);
            patientArea.transform.localPosition = new Vector3(0f, 100f, 0f);
            GameObject chair = Host.Obj("Chair", patientArea.transform);
            // The HashSet removes duplicate bone names. Bones has eight entries but only four
            // distinct names (L Calf, Head, Spine1, R UpperArm), so exactly four bone objects are
            // created, one per name.
            foreach (string bone in new HashSet<string>(Bones.Values))
                Host.Obj(bone, patientArea.transform);
            GameObject playerRoot = Host.Obj("PlayerRoot", room);
            ParticleSystem hearts = Host.Obj("HeartParticle", room, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            GameObject iceParticle = Host.Obj("IceBagParticle", room, typeof(ParticleSystem));
            // The particle object starts inactive, so the "ice bag particle" watcher reads "off"
            // until the game activates it.
            iceParticle.SetActive(false);
            Transform wounds = Host.Obj("Wounds", room).transform;

            GameObject canvas = Host.Obj("UICanvas", root, typeof(Canvas), typeof(Camera));
            GameObject panel = Host.Obj("ItemPanel", canvas.transform);
            Transform top = Host.Obj("TopSet", panel.transform).transform;
            Transform bottom = Host.Obj("BottomSet", panel.transform).transform;
            // The bottom set sits at +768 inside the panel. When the panel moves to y = -768, the
            // bottom set lands at 0, which is where the top set sits while the panel is at 0.
            bottom.localPosition = new Vector3(0f, -BottomY, 0f);
            // Index i fills the same slot in both sets. For example, i = 0 puts Spray at the left
            // of the top set and Injector at the left of the bottom set.
            for (int i = 0; i < 4; i++)
            {
                Tool(TopSet[i], top, patientArea);
                Tool(BottomSet[i], bottom, patientArea);
            }
            // The arrow names matter because Step builds "upArrow" or "downArrow" from the step
            // word and looks the button up by that name.
            Host.Button("upArrow", canvas.transform).transform.localPosition = new Vector3(450f, -250f, 0f);
            Host.Button("downArrow", canvas.transform).transform.localPosition = new Vector3(450f, -350f, 0f);

            Transform tips = Host.Obj("Tips", canvas.transform).transform;
            // One tip and one wound marker are made for every enum value. Tip reads Bones[id], so
            // each GameClinicItemId needs an entry in Bones.
            foreach (GameClinicItemId id in Enum.GetValues(typeof(GameClinicItemId)))
                Tip(id, tips, wounds);

            // The manager's fields are filled by name through Host.Set, so each string must match
            // a field of ClinicSceneManager.
            ClinicSceneManager manager = Host.Obj("ClinicSceneManager", root, typeof(ClinicSceneManager)).GetComponent<ClinicSceneManager>();
            Host.Set(manager, "modelRoot", patientArea.transform);
            Host.Set(manager, "itemPanel", panel);
            Host.Set(manager, "chairObj", chair);
            Host.Set(manager, "m_IceBag", iceBag);
            Host.Set(manager, "m_Pill", pill);
            Host.Set(manager, "m_Cup", cup);
            Host.Set(manager, "m_IceBagParticle", iceParticle.GetComponent<ParticleSystem>());
            Host.Set(manager, "heartPar", hearts);
            Host.Set(manager, "m_RoleRoot", playerRoot.transform);
        }

        /// <summary>A tool's slot in its set: four across the bottom of the screen.</summary>
        static Vector3 Slot(GameClinicItemId id)
        {
            // If the tool is not in TopSet, its index in BottomSet is used instead. For example,
            // Cotton is index 1 of TopSet, giving x = -300 + 200 = -100. Stethoscope is index 3 of
            // BottomSet, giving x = 300. y is always -300.
            int i = Array.IndexOf(TopSet, id);
            return new Vector3(-300f + 200f * (i >= 0 ? i : Array.IndexOf(BottomSet, id)), -300f, 0f);
        }

        /// <summary>A tool in its slot at the bottom of the screen; the syringe and the stethoscope carry their effects.</summary>
        static void Tool(GameClinicItemId id, Transform set, GameObject patient)
        {
            // The tool is named after its id. Tool(id) and Step find it again by this name, so the
            // name has to be unique in the scene.
            GameObject go = Host.Obj(id.ToString(), set, typeof(ClinicTreatItemView));
            go.transform.localPosition = Slot(id);
            ClinicTreatItemView view = go.GetComponent<ClinicTreatItemView>();
            view.itemId = id;
            // Every tool's drop target is the raised patient area passed in from Build.
            Host.Set(view, "m_DropTarget", patient);

            if (id == GameClinicItemId.Injector)
            {
                // Only the injector gets a syringe: a pusher picture, a 12 by 60 liquid rect, and
                // a pusher target of 14 for InjectorAnim.
                GameObject body = Host.Obj("Syringe", go.transform);
                RectTransform liquid = Host.Obj("Liquid", body.transform, typeof(RectTransform)).GetComponent<RectTransform>();
                liquid.sizeDelta = new Vector2(12f, 60f);
                InjectorAnim anim = go.AddComponent<InjectorAnim>();
                Host.Set(anim, "injectorPusher", Host.Picture("Pusher", body.transform));
                Host.Set(anim, "injecterliquid", liquid);
                Host.Set(anim, "pusherTargetPos", 14f);
                Host.Set(anim, "mainObject", body);
            }
            else if (id == GameClinicItemId.Stethoscope)
            {
                // Only the stethoscope gets the ECG: a wave picture and three hearts named Heart1
                // to Heart3, each starting at zero scale.
                GameObject ecg = Host.Obj("ECG", go.transform);
                ECGAnim anim = go.AddComponent<ECGAnim>();
                anim.heartBeatParentObj = ecg;
                anim.waveImg = Host.Picture("Wave", ecg.transform);
                anim.hearts = new GameObject[3];
                for (int i = 0; i < 3; i++)
                {
                    anim.hearts[i] = Host.Obj("Heart" + (i + 1), ecg.transform);
                    anim.hearts[i].transform.localScale = Vector3.zero;
                }
                anim.speed = 2f;
            }
        }

        /// <summary>A tool's hint (circle, arrow, hand) and its wound marker on the patient's bone.</summary>
        static void Tip(GameClinicItemId id, Transform tips, Transform wounds)
        {
            // The wound marker is named "Wound_" plus the id, sits 10 units above its bone, and
            // uses the bone name from Bones.
            ClinicWoundPosView wound = Host.Obj("Wound_" + id, wounds, typeof(ClinicWoundPosView)).GetComponent<ClinicWoundPosView>();
            wound.BoneName = Bones[id];
            wound.pos = new Vector3(0f, 10f, 0f);

            // The tip is named "Tip_" plus the id. The "hint on screen" watcher finds it by this
            // name and checks its child "arrow". All three children start inactive, so that
            // watcher reads "none" until the game turns one of them on.
            ClinicSickItemView tip = Host.Obj("Tip_" + id, tips, typeof(ClinicSickItemView)).GetComponent<ClinicSickItemView>();
            tip.itemId = id;
            tip.woundObj = wound.gameObject;
            tip.time = 0.5f;
            tip.targetPos = 40f;
            foreach (string part in new[] { "circle", "arrow", "hand" })
                Host.Obj(part, tip.transform).SetActive(false);
        }

        // ---------- reading the scene ----------

        public static ClinicSceneManager Manager
        {
            get
            {
                // The manager is looked up by name on every call. It is null once the clinic is
                // left, and Step and Run use that null to mean "not in the clinic".
                GameObject go = GameObject.Find("ClinicSceneManager");
                return go != null ? go.GetComponent<ClinicSceneManager>() : null;
            }
        }

        public static GameObject Tool(GameClinicItemId id)
        {
            // Finds the tool object that the builder overload of Tool named after the id.
            return GameObject.Find(id.ToString());
        }

        public static TallenorRoleEntity Patient(ClinicSceneManager manager)
        {
            // Reads the manager's clinicModel field, and returns null when there is no manager.
            // Panel below has no such check and needs a live manager.
            return manager != null ? Host.Get<TallenorRoleEntity>(manager, "clinicModel") : null;
        }

        public static GameObject Panel(ClinicSceneManager manager)
        {
            return Host.Get<GameObject>(manager, "itemPanel");
        }

        /// <summary>"top", "bottom" or "sliding", from the panel's localPosition.y.</summary>
        public static string PanelPosition(ClinicSceneManager manager)
        {
            float y = Panel(manager).transform.localPosition.y;
            // A y of 0 gives "top" and a y of -768 gives "bottom". Anything else, for example -400
            // mid-slide, gives "sliding". Approximately absorbs float rounding.
            return Mathf.Approximately(y, 0f) ? "top" : Mathf.Approximately(y, BottomY) ? "bottom" : "sliding";
        }

        /// <summary>Whether the tool is on screen: its set is the one the panel shows.</summary>
        public static bool OnScreen(ClinicSceneManager manager, GameClinicItemId id)
        {
            // While the panel is sliding it matches neither set, so every tool counts as off
            // screen.
            return PanelPosition(manager) == (Array.IndexOf(TopSet, id) >= 0 ? "top" : "bottom");
        }

        /// <summary>The head renderer's material counted from the end (1: the head tint, 2: the face tint).</summary>
        public static Material HeadMaterial(ClinicSceneManager manager, int fromEnd)
        {
            // Takes the materials of the first renderer of the "head" dress item. A fromEnd of 1
            // returns the last material, and 2 returns the one before it.
            Material[] all = Patient(manager).Dress.GetDressItem("head").ItemRenderers[0].materials;
            return all[all.Length - fromEnd];
        }

        static string Tint(Material m)
        {
            if (m == null)
                return null;
            float a = m.GetColor("_Color").a;
            // An alpha of 1 or more gives "red", an alpha above 0 gives "fading" (for example
            // 0.4), and 0 gives "gone". A missing material gives null.
            return a >= 1f ? "red" : a > 0f ? "fading" : "gone";
        }

        // ---------- playing ----------

        /// <summary>
        /// Listens to the game's star and end-of-scene signals, enters the clinic the way the game does
        /// (TallenorMainController.EnterScene) and runs its first frame; returns the scene manager.
        /// </summary>
        public static ClinicSceneManager Enter(Host host)
        {
            // StarsPaid is reset before its listener is added, so the total printed counts only
            // stars paid after this call.
            IInjectionBinder binder = Context.firstContext.injectionBinder;
            StarsPaid = 0;
            binder.GetInstance<GenerateStarSingal>().AddListener((stars, extra) =>
            {
                StarsPaid += stars;
                host.Say("stars paid: " + stars + " (total " + StarsPaid + ")");
            });
            binder.GetInstance<EndSceneSignal>().AddListener(id => host.Say("end-of-scene signal: " + id));

            host.Enter(Name);
            // The flag is set to true after entering, and it keeps that value until the first
            // ClinicItemDragSingal replaces it.
            DragAllowed = true;
            binder.GetInstance<ClinicItemDragSingal>().AddListener(on => DragAllowed = on);
            binder.GetInstance<ClinicTipsSignal>().AddListener((id, on) => host.Say("hint " + (on ? "shown" : "hidden") + ": " + id));
            // One frame is run after the listeners are attached. The manager found afterwards is
            // returned, and it is null if the scene has no ClinicSceneManager.
            host.Frame();
            return Manager;
        }

        /// <summary>Prints what the player sees whenever it changes.</summary>
        static void WatchScene(Host host)
        {
            // The manager is captured once. here() turns false when that manager is gone or
            // replaced, and every watcher then returns null instead of touching destroyed objects.
            ClinicSceneManager m = Manager;
            TallenorClinicData data = Context.firstContext.injectionBinder.GetInstance<TallenorClinicData>();
            Func<bool> here = () => Manager == m && m != null;
            host.Watch("patient clip", () => here() ? Patient(m).Animation.animator.currentState : null);
            host.Watch("tools draggable", () => here() ? (DragAllowed ? "yes" : "no") : null);
            host.Watch("touch", () => here() ? (Engine.inputEnabled ? "on" : "off") : null);
            // Lists the tools the clinic data marks as done, for example "2 (Spray Cotton)", or
            // "none".
            host.Watch("tools done", () =>
            {
                if (!here())
                    return null;
                List<string> done = new List<string>();
                foreach (GameClinicItemId id in Enum.GetValues(typeof(GameClinicItemId)))
                    if (data.GetClinicItemState(id))
                        done.Add(id.ToString());
                return done.Count == 0 ? "none" : done.Count + " (" + string.Join(" ", done) + ")";
            });
            host.Watch("panel", () => here() ? PanelPosition(m) : null);
            host.Watch("hint on screen", () =>
            {
                if (!here())
                    return null;
                List<string> on = new List<string>();
                foreach (GameClinicItemId id in Enum.GetValues(typeof(GameClinicItemId)))
                    if (GameObject.Find("Tip_" + id).transform.Find("arrow").gameObject.activeSelf)
                        on.Add(id.ToString());
                return on.Count == 0 ? "none" : string.Join(" ", on);
            });
            host.Watch("head tint (ice bag)", () => here() ? Tint(HeadMaterial(m, 1)) : null);
            host.Watch("face tint (pill)", () => here() ? Tint(HeadMaterial(m, 2)) : null);
            host.Watch("ice bag particle", () => here() ? (Host.Get<ParticleSystem>(m, "m_IceBagParticle").gameObject.activeSelf ? "on" : "off") : null);
            host.Watch("props on patient", () =>
            {
                if (!here())
                    return null;
                List<string> props = new List<string>();
                // Collects the patient's children other than "Model" and anything that is not one
                // of her dress items.
                foreach (Transform t in Patient(m).transform)
                    if (t.name != "Model" && Patient(m).Dress.GetDressItem(t.name) == null)
                        props.Add(t.name);
                return props.Count == 0 ? "none" : string.Join(" ", props);
            });
            host.Watch("tools out of their slots", () =>
            {
                if (!here())
                    return null;
                List<string> moved = new List<string>();
                // A tool counts as moved when it is more than 0.01 units from the position Slot
                // gives for it.
                foreach (GameClinicItemId id in Enum.GetValues(typeof(GameClinicItemId)))
                    if (Vector3.Distance(Tool(id).transform.localPosition, Slot(id)) > 0.01f)
                        moved.Add(id.ToString());
                return moved.Count == 0 ? "none" : string.Join(" ", moved);
            });
            host.Watch("hearts", () => here() ? (Host.Get<ParticleSystem>(m, "heartPar").isPlaying ? "playing" : "off") : null);
        }

        /// <summary>A tool by its exact name.</summary>
        static bool TryTool(string name, out GameClinicItemId id)
        {
            // Enum.TryParse also accepts numeric strings. The round-trip through ToString accepts
            // only exact names: "3" may parse, but its name differs from "3", so it is rejected.
            return Enum.TryParse(name, out id) && id.ToString() == name;
        }

        /// <summary>
        /// One step of the player: a tool's name drags it onto the patient, away:TOOL drops it away from
        /// her, up/down tap the arrows, back presses the back key. Then the game runs until tools may be
        /// dragged again and touch is back (at least 1 s, at most 10 s). False for a bad step.
        /// </summary>
        public static bool Step(Host host, string step)
        {
            // The manager is read once at the start, and every branch below uses this value.
            ClinicSceneManager m = Manager;
            GameClinicItemId id;
            // For example, "away:Pill" gives toolName "Pill". The other steps are checked against
            // the whole string.
            bool away = step.StartsWith("away:");
            string toolName = away ? step.Substring(5) : step;

            if (step == "up" || step == "down")
            {
                host.Say("step: tap " + step + "Arrow");
                if (m == null)
                    host.Say("  not in the clinic");
                else
                    host.Tap(GameObject.Find(step + "Arrow"));
            }
            else if (step == "back")
            {
                host.Say("step: back key");
                host.Back();
            }
            else if (TryTool(toolName, out id))
            {
                host.Say("step: " + id + (away ? " → away from the patient" : " → patient"));
                if (m == null)
                {
                    host.Say("  not in the clinic");
                    // Without a manager there is nothing to drag, so the step counts as valid and
                    // returns without running the game.
                    return true;
                }
                if (!OnScreen(m, id))
                {
                    host.Say("  " + id + " is not on screen (panel shows the " + PanelPosition(m) + " set)");
                    return true;
                }
                // The drag is still performed while tools are locked, so the output shows how the
                // game responds to it.
                if (!DragAllowed)
                    host.Say("  tools are locked: the drag does not pick " + id + " up");
                GameObject tool = Tool(id);
                GameObject patient = Patient(m).gameObject;
                // Dropping away goes to the Background at a fixed (300, 300, 0). Dropping on the
                // patient goes to her own world position.
                if (away)
                    host.Drag(tool, GameObject.Find("Background"), new Vector3(300f, 300f, 0f));
                else
                    host.Drag(tool, patient, patient.transform.position);
            }
            else
            {
                return false;
            }

            // The game runs for one second, then up to nine more until tools and touch are both
            // back or the clinic is gone: ten seconds at most.
            host.Run(1f);
            host.RunUntil(() => Manager == null || (DragAllowed && Engine.inputEnabled), 9f);
            return true;
        }

        public static int Run(Host host, string[] args)
        {
            // Returns 2 when there are no arguments or any step is unknown. These checks come
            // before Enter, so a bad list never starts the scene.
            if (args.Length == 0)
                return 2;
            foreach (string a in args)
            {
                GameClinicItemId id;
                if (a != "up" && a != "down" && a != "back" && !TryTool(a.StartsWith("away:") ? a.Substring(5) : a, out id))
                {
                    Console.Error.WriteLine("clinic: unknown step '" + a + "'");
                    return 2;
                }
            }

            Enter(host);
            WatchScene(host);
            // The watchers are polled once and a second passes before the first step.
            host.Poll();
            host.Run(1f);
            foreach (string a in args)
                Step(host, a);

            // If the run is still in the clinic, the game gets three seconds and up to five more
            // for touch to return, then the back key is pressed.
            if (Manager != null)
            {
                host.Run(3f);
                host.Say("leaving the clinic: back key");
                host.RunUntil(() => Engine.inputEnabled, 5f);
                host.Back();
            }
            // A final half second runs after the last step or after leaving, then 0 is returned.
            host.Run(0.5f);
            return 0;
        }
    }
}
