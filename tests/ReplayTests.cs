/*
 * Replays recorded contests through ReplayScene and checks the labeled output lines, the manager's
 * fields and its child transforms. Edit loads a record from records/, lets a test change the
 * parsed JsonData, and serializes it again. Open builds a host with its own StringWriter and seed
 * 1, then opens the record either as the full show or as the vote popup's preview. Values drops
 * the " at N s" stamp so lines compare across runs. Tests that also check engine logs redirect
 * Console.Out to that writer after Open and restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Game;
using LitJson;
using UnityEngine;
using Xunit;
using ZenmeNia;

/// <summary>The contest replay: the full show, the vote popup's preview and the flag, started as the example starts them.</summary>
public class ReplayTests
{
    /// <summary>
    /// Going through JsonData lets a test change any path, for example setting one array element to
    /// null or replacing the whole skill array.
    /// </summary>
    static string Edit(string file, Action<JsonData> edit)
    {
        JsonData d = JsonMapper.ToObject(ReplayScene.ReadRecord("records/" + file));
        edit(d);
        return d.ToJson();
    }

    /// <summary>
    /// Each call gets its own writer and host, so tests never read one another's output; popup true
    /// opens the vote preview instead of the full show.
    /// </summary>
    static (Host, StringWriter, GameRecordManage) Open(string json, bool popup = false)
    {
        StringWriter w = new StringWriter();
        Host host = new Host(w, 1);
        return (host, w, ReplayScene.Open(host, json, "test", popup));
    }

    /// <summary>Values printed under a label, without the " at N s" stamp.</summary>
    static string[] Values(StringWriter w, string label) =>
        w.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(label + ": "))
            .Select(l => l.Substring(label.Length + 2)).Select(v => v.Contains(" at ") ? v.Substring(0, v.LastIndexOf(" at ")) : v).ToArray();

    /// <summary>
    /// Reads a Transform field of the manager by its name.
    /// </summary>
    static Transform Child(GameRecordManage m, string field) => Host.Get<Transform>(m, field);

    [Fact]
    public void FullShowPlaysBothRoundsAndTearsDown()
    {
        (Host host, StringWriter w, GameRecordManage m) = Open(ReplayScene.ReadRecord("records/contest.json"));
        // Every later check reads output from a completed show, so Play must return true.
        Assert.True(ReplayScene.Play(host, m, false, -1, -1, 200));
        Assert.Contains("Player, teammate1, teammate2, opponent, opponent1, opponent2", Values(w, "roles"));
        // Two rounds, each a player turn and then a rival turn; only the second round shows a
        // round banner.
        Assert.Equal(new[] { "Your Turn!", "Rival's Turn!", "Your Turn!", "Rival's Turn!" }, Values(w, "turn banner"));
        Assert.Equal(new[] { "Round 2" }, Values(w, "round banner"));
        // Keeps the player's "Play" lines other than dance_02, then drops their first 12
        // characters, so "Play player@dance_spin" becomes "dance_spin"; eight moves, four per
        // round.
        Assert.Equal(new[] { "dance_spin", "dance_wave", "dance_jump", "dance_slide", "dance_kick", "dance_spin", "dance_shake", "dance_pose" },
            Values(w, "Player").Where(v => v.StartsWith("Play ") && !v.Contains("dance_02")).Select(v => v.Substring(12)));
        Assert.Contains("Play player@dance_bow", Values(w, "opponent2"));
        Assert.Contains("You, Rival", Values(w, "name tags"));
        Assert.Contains("stage_music_01 (loop)", Values(w, "audio"));
        Assert.Contains("battler_music_01 (loop)", Values(w, "audio"));
        // After the full show the manager has stopped videoing, the video is hidden, roles and
        // stage are cleared and the camera is off.
        Assert.False(m.m_IsVideoing);
        Assert.Equal("hidden", Values(w, "video").Last());
        Assert.Equal(0, Child(m, "roleRoot").childCount);
        Assert.Equal(0, Child(m, "StageRoot").childCount);
        Assert.Equal("off", Values(w, "camera").Last());
    }

    [Fact]
    public void VotePreviewHoldsThePoseAndFinishesAfter15Seconds()
    {
        (Host host, StringWriter w, GameRecordManage m) = Open(ReplayScene.ReadRecord("records/contest.json"), true);
        // Both start at -1 and are set only by the callbacks, so a callback that never fires
        // leaves the difference outside the asserted range.
        float start = -1, end = -1;
        // Keeps the manager's own finish callback so the wrapper still runs it; that callback
        // prints "RecordVideoFinish called".
        Action say = m.RecordVideoFinish;
        m.RecordVideoPlay = () => start = Time.time;
        m.RecordVideoFinish = () => { say(); end = Time.time; };
        Assert.True(ReplayScene.Play(host, m, true, -1, -1, 30));
        // Time.time from play to finish must be between 15 and 15.1 s.
        Assert.InRange(end - start, 15f, 15.1f);
        Assert.Contains("RecordVideoFinish called", w.ToString());
        Assert.Equal("Panel_VotePop(Clone)", Values(w, "popups").Last());
        Assert.Contains("on, depth -1, into VoteVideoTexture", Values(w, "camera"));
        Assert.Equal("off", Values(w, "camera").Last());
        // The preview plays no opponent moves, puts every role's animator into playback mode, and
        // leaves the player holding the pose of dance_spin.
        Assert.DoesNotContain(Values(w, "opponent"), v => v.StartsWith("Play "));
        foreach (TallenorRoleEntity role in Child(m, "roleRoot").GetComponentsInChildren<TallenorRoleEntity>())
            Assert.Equal(AnimatorRecorderMode.Playback, role.Animation.animator.recorderMode);
        Assert.Equal("Play player@dance_spin (pose held)", Values(w, "Player").Last());
        // Unlike the full show, the preview leaves m_IsVideoing set.
        Assert.True(m.m_IsVideoing);
    }

    /// <summary>
    /// A code with no flag of its own, such as "zz", must show flag_default.
    /// </summary>
    [Theory]
    [InlineData("jp", "flag_jp")]
    [InlineData("zz", "flag_default")]
    public void FlagShowsTheRecordedCountry(string country, string texture)
    {
        (Host host, StringWriter w, GameRecordManage m) = Open(Edit("solo.json", d => d["country"] = country));
        // One second of run time lets the flag's texture be set before it is read.
        host.Run(1);
        Assert.Equal(texture, Host.Get<GameObject>(m, "flag").GetComponent<Renderer>().material.GetTexture("_MainTex").name);
    }

    /// <summary>
    /// Example: 7 skills give 1 round and 3 give 0, so each round takes a full four moves; the full
    /// record's 8 moves give 2 rounds.
    /// </summary>
    [Theory]
    [InlineData(7, 1)]
    [InlineData(3, 0)]
    public void RoundsComeFromTheSkillCountInFours(int skills, int rounds)
    {
        string json = Edit("contest.json", d =>
        {
            // Builds a new array from the first entries of the skill array; the new value is set
            // to the array type before any Add.
            JsonData all = d["m_CurSceneData"]["m_CurPlayerSkillData"], cut = new JsonData();
            cut.SetJsonType(JsonType.Array);
            for (int i = 0; i < skills; i++)
                cut.Add(all[i]);
            d["m_CurSceneData"]["m_CurPlayerSkillData"] = cut;
        });
        (Host host, StringWriter w, GameRecordManage m) = Open(json);
        Assert.True(ReplayScene.Play(host, m, false, -1, -1, 200));
        Assert.Equal(rounds, Values(w, "turn banner").Count(v => v == "Your Turn!"));
        Assert.Equal(rounds, Values(w, "turn banner").Count(v => v == "Rival's Turn!"));
        Assert.Equal(rounds * 4, Values(w, "Player").Count(v => v.StartsWith("Play ") && !v.Contains("dance_02")));
        // Only two rounds show a round banner, so neither row expects one.
        Assert.Equal(rounds == 2, Values(w, "round banner").Any());
        Assert.Equal("hidden", Values(w, "video").Last());
    }

    [Fact]
    public void ANullMoveIsSkippedWithoutAnError()
    {
        // Open creates the writer, so the redirection comes after it; the finally block restores
        // Console.Out even if an assertion throws.
        TextWriter console = Console.Out;
        try
        {
            (Host host, StringWriter w, GameRecordManage m) = Open(Edit("solo.json", d => d["m_CurSceneData"]["m_CurPlayerSkillData"][1] = null));
            Console.SetOut(w);
            Assert.True(ReplayScene.Play(host, m, false, -1, -1, 200));
            Assert.DoesNotContain("Exception", w.ToString());
            Assert.Equal(3, Values(w, "Player").Count(v => v.StartsWith("Play ") && !v.Contains("dance_02")));
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void ALowDeviceShowsARecordWithCrewsWithoutThem()
    {
        TextWriter console = Console.Out;
        // The static flag is set before Open so the scene is built for a low device, and it is
        // reset in finally so later tests take the normal path.
        TabTale.CCTool.lowDevice = true;
        try
        {
            (Host host, StringWriter w, GameRecordManage m) = Open(ReplayScene.ReadRecord("records/contest.json"));
            Console.SetOut(w);
            Assert.True(ReplayScene.Play(host, m, false, -1, -1, 200));
            Assert.DoesNotContain("Exception", w.ToString());
            // Only the player and one opponent are built, yet all eight moves still play.
            Assert.Contains("Player, opponent", Values(w, "roles"));
            Assert.Equal(8, Values(w, "Player").Count(v => v.StartsWith("Play ") && !v.Contains("dance_02")));
        }
        finally
        {
            TabTale.CCTool.lowDevice = false;
            Console.SetOut(console);
        }
    }

    /// <summary>Runs the solo record with this effect timeline, noting the frame of the player's turn at which each effect object appears.</summary>
    static (GameRecordManage, List<(int, string)>) Effects(string timeline)
    {
        (Host host, StringWriter w, GameRecordManage m) = Open(Edit("solo.json", d => d["m_CurSceneData"]["m_CurPlayerEffectData"] = JsonMapper.ToObject(timeline)));
        // Pairs of turn frame and effect name, in the order the effects first appear.
        List<(int, string)> seen = new List<(int, string)>();
        // Each effect object is noted only once, even when it stays under effectRoot for many
        // frames.
        HashSet<GameObject> known = new HashSet<GameObject>();
        // Stays -1 until the player's turn begins, so frame 0 is the turn's first frame.
        int frame = -1;
        // Stops after frame 60 of the turn, or after 1200 frames if the turn never comes.
        for (int i = 0; i < 1200 && frame < 60; i++)
        {
            host.Frame();
            if (frame >= 0 || Host.Get<DanceStatus>(m, "danceStatus") == DanceStatus.PlayerPlay)
                frame++;
            foreach (Transform t in Child(m, "effectRoot"))
                if (t.gameObject && known.Add(t.gameObject))
                    seen.Add((frame, t.name.Replace("(Clone)", "")));
        }
        return (m, seen);
    }

    [Fact]
    public void EffectTimelineCountsFramesOneEffectPerFrame()
    {
        (GameRecordManage m, List<(int, string)> seen) = Effects(
            "[{\"m_EffectCategory\":0,\"m_Index\":0,\"m_Time\":0},{\"m_EffectCategory\":1,\"m_Index\":0,\"m_Time\":30},{\"m_EffectCategory\":1,\"m_Index\":1,\"m_Time\":30}]");
        // Two effects timed at frame 30 appear at 30 and 31, so only one effect starts per frame.
        Assert.Equal(new[] { (0, "Light_0"), (30, "Smoke_0"), (31, "Smoke_1") }, seen);
    }

    [Fact]
    public void BodyEffectReplacesTheLastOneWhileOthersAreNotRepeated()
    {
        (GameRecordManage m, List<(int, string)> seen) = Effects(
            "[{\"m_EffectCategory\":3,\"m_Index\":0,\"m_Time\":1},{\"m_EffectCategory\":3,\"m_Index\":1,\"m_Time\":3},{\"m_EffectCategory\":0,\"m_Index\":0,\"m_Time\":5},{\"m_EffectCategory\":0,\"m_Index\":0,\"m_Time\":7}]");
        Assert.Equal(new[] { "BodyEffect_0", "BodyEffect_1", "Light_0" }, seen.Select(s => s.Item2));
        Transform root = Child(m, "effectRoot");
        Assert.Equal(new[] { "BodyEffect_1(Clone)", "Light_0(Clone)" }, Host.ChildNames(root));
        // The body effect follows the Player role under roleRoot through its Flower field.
        Assert.Same(Child(m, "roleRoot").Find("Player"), root.GetChild(0).GetComponent<ContestEffect>().Flower);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BackKeyEndsTheFullShowButNotThePreview(bool popup)
    {
        (Host host, StringWriter w, GameRecordManage m) = Open(ReplayScene.ReadRecord("records/contest.json"), popup);
        // After 5 s of the show, Back is sent and one frame lets the scene handle it.
        host.Run(5);
        host.Back();
        host.Frame();
        // The preview ignores Back, keeps all six roles and can still run to its finish callback;
        // the full show ends and removes its roles.
        Assert.Equal(popup, m.m_IsVideoing);
        Assert.Equal(popup ? 6 : 0, Child(m, "roleRoot").childCount);
        if (popup)
            Assert.True(ReplayScene.Play(host, m, true, -1, -1, 30) && w.ToString().Contains("RecordVideoFinish called"));
    }
}
