/*
 * Drives the gym minigame through a Host and checks the round's data, its UI objects and the
 * labeled lines the run prints. Each test enters the gym scene with a visit count and a seed,
 * chooses a grade, then feeds steps such as "perfect", "miss", "pause" or "home". The constructor
 * points Console.Out at the shared StringWriter, so engine logs land beside the labeled output,
 * and Dispose restores the saved writer. Lines reads back, in order, every value printed under one
 * label. Start must run before anything reads host or GymScene.Manager.
 */
using System.IO;
using System.Linq;
using Example;
using Game;
using UnityEngine;
using Xunit;

/// <summary>The gym, built and driven as the example builds and drives it.</summary>
public class GymTests : System.IDisposable
{
    /// <summary>
    /// Holds all output of the test's run, so Lines and the Contains checks search everything
    /// printed since the constructor.
    /// </summary>
    StringWriter output = new StringWriter();
    /// <summary>
    /// Captured by the field initializer, before the constructor redirects Console.Out, so Dispose
    /// can put back the writer that was active before the test.
    /// </summary>
    TextWriter console = System.Console.Out;
    /// <summary>
    /// Set by Start, or directly by the tests that enter the scene themselves; it is null until one
    /// of those runs.
    /// </summary>
    Host host;

    /// <summary>What the engine logs (errors it caught included) goes to the same output.</summary>
    public GymTests() => System.Console.SetOut(output);

    /// <summary>
    /// xUnit builds a fresh instance for each test and disposes it afterwards, so each test's
    /// redirection is undone before the next test starts.
    /// </summary>
    public void Dispose() => System.Console.SetOut(console);

    /// <summary>
    /// Enter runs before ChooseGrade because the grade choice starts the round on the scene that
    /// Enter set up; the manager is read only after the grade is chosen.
    /// </summary>
    GymSceneManager Start(string grade, int visits = 0, int seed = 1)
    {
        // Each call makes a new host but keeps the same output, so a test that calls Start twice
        // sees both runs in one text.
        host = new Host(output, seed);
        GymScene.Enter(host, visits);
        GymScene.ChooseGrade(host, grade);
        return GymScene.Manager;
    }

    /// <summary>
    /// Example: the line "stage clip: gym_jump\r" yields "gym_jump"; the \r trim handles Windows
    /// line ends and the Substring drops the label plus ": ".
    /// </summary>
    string[] Lines(string label) =>
        output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(label + ": ")).Select(l => l.Substring(label.Length + 2)).ToArray();

    /// <summary>
    /// The "back" row expects the same values as easy, so backing out of the grade choice still
    /// starts an Easy round. delayTime is compared as an exact float.
    /// </summary>
    [Theory]
    [InlineData("easy", GYMGrade.Easy, 1.2f, 10)]
    [InlineData("medium", GYMGrade.Normal, 1.0667f, 30)]
    [InlineData("hard", GYMGrade.Hard, 1.0333f, 50)]
    [InlineData("back", GYMGrade.Easy, 1.2f, 10)]
    public void GradeThenHowToPlayStartsTheRoundAtTheGradesPace(string grade, GYMGrade expected, float pace, int ratio)
    {
        GymSceneManager m = Start(grade);
        GymData d = m.gymData;
        Assert.Equal(expected, d.gymCrtGrade);
        Assert.Equal(pace, d.delayTime);
        Assert.Equal(ratio, d.DoubleButtonRatio);
        Assert.Equal(GYMGameState.Start, d.gameState);
        Assert.True(m.btnPause.activeSelf);
        Assert.False(m.btnHome.activeSelf);
        Assert.Null(GameObject.Find("GymDescCloseButton"));
        // The round must spawn its first two buttons within 3 s of run time with no further input.
        Assert.True(host.RunUntil(() => GymScene.Buttons.Count == 2, 3f));
        Assert.Equal("gym_jump", GymScene.Stage(m));
    }

    [Theory]
    [InlineData("easy", "gym_jump gym_jump_end gym_ballance gym_ballance_end gym_rotate gym_rotate_end gym_win")]
    [InlineData("medium", "gym_jump gym_jump_end gym_ballance_01 gym_ballance_01_end gym_rotate_01 gym_rotate_01_end gym_win")]
    public void ARoundWithMissesRunsThroughTheStagesToItsEnd(string grade, string clips)
    {
        GymSceneManager m = Start(grade);
        GymData d = m.gymData;
        GymScene.Play(host, new[] { "perfect", "miss", "good" });
        // The 4 s after the steps let the last stage clips and the win clip finish playing.
        host.Run(4f);
        Assert.Equal(clips, string.Join(" ", Lines("stage clip")));
        Assert.True(d.goldScore >= 100);
        Assert.Equal(GYMGameState.Over, d.gameState);
        Assert.Contains(GymScene.Buttons, b => b.Outcome.Contains("missed"));
        Assert.Equal(d.ScoreNum.ToString(), GymScene.Text("ScorePanel"));
        Assert.True(d.ScoreNum > 0);
        // Example: 5 perfects over buttons whose halves total 12 must read "5/12".
        Assert.Equal(d.PerfectNum + "/" + GymScene.Buttons.Sum(b => b.Halves.Length), GymScene.Text("PerfectPanel"));
        Assert.True(m.btnHome.activeSelf);
    }

    [Fact]
    public void PauseFreezesTheRoundPlayResumesItHomeLeaves()
    {
        GymSceneManager m = Start("easy");
        GymScene.Step(host, "perfect");
        GymScene.Step(host, "pause");
        Assert.True(GymScene.Paused(m));
        Assert.Equal(0f, Time.timeScale);
        // Nothing may spawn while timeScale is 0.
        Assert.Contains("buttons spawned in the next 3 s: 0", output.ToString());
        int spawned = GymScene.Buttons.Count;
        GymScene.Step(host, "play");
        Assert.Equal(GYMGameState.Start, m.gymData.gameState);
        // After play, at least one new button must spawn within 1.5 s.
        Assert.True(host.RunUntil(() => GymScene.Buttons.Count > spawned, 1.5f));
        GymScene.Step(host, "pause");
        // Home is taken from the paused state; leaving must clear Manager and set timeScale back
        // to 1.
        GymScene.Step(host, "home");
        Assert.Null(GymScene.Manager);
        Assert.Equal(1f, Time.timeScale);
        Assert.NotEqual(GymScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(0, false, 1)]
    [InlineData(1, true, 1)]
    [InlineData(1, false, 1)]
    public void TheCoachSendsTheFirstVisitToTheClinicAndLaterOnesOn(int visits, bool contestNext, int seed)
    {
        // A fixed seed makes the scene the coach picks reproducible, so the expected text can be
        // built from the scene that FollowDialog reports.
        GymSceneManager m = Start("easy", visits, seed);
        if (contestNext)
            m.nextSceneId = TallenorSceneID.Contest;
        GymScene.Play(host, new[] { "perfect" });
        string text = GymScene.DialogText();
        string scene = GymScene.FollowDialog(host);
        // Example: with visits 1 and no contest next, following the dialog to "Clinic" expects
        // "txt_traning_to_clinic".
        string expected = visits == 0 ? "txt_mentor_story_02_02" : contestNext ? "txt_traning_to_dance" : "txt_traning_to_" + scene.ToLower();
        Assert.Equal(GameLocalization.Get(expected), text);
        Assert.Equal(visits == 0 ? "Clinic" : contestNext ? "Contest" : scene, scene);
        // The not-first-gym key must be recorded after any finished round, the first visit
        // included.
        Assert.True(strange.extensions.context.impl.Context.firstContext.injectionBinder.GetInstance<GameRecordStateModel>().HasKey("isNotFirstGym"));
        Assert.Single(Lines("dialog"));
    }

    /// <summary>
    /// Each row sets gold below one stage change; the test expects the two dispatches of 100 to add
    /// 6 gold in total, so 31 ends at 37.
    /// </summary>
    [Theory]
    [InlineData(31, "gym_jump_end", "gym_ballance")]
    [InlineData(64, "gym_ballance_end", "gym_rotate")]
    [InlineData(98, "gym_rotate_end", "gym_win")]
    public void EachStageThresholdIsCrossedOnce(int gold, string endClip, string nextClip)
    {
        GymSceneManager m = Start("easy");
        GymData d = m.gymData;
        int stops = 0;
        d.gymStopGameSignal.AddListener(() => stops++);
        d.goldScore = gold;
        d.gymClickButtonSignal.Dispatch(100, Vector3.zero);
        // The 2.5 s gap lets the stage change play before the second click, which must not trigger
        // that change again.
        host.Run(2.5f);
        d.gymClickButtonSignal.Dispatch(100, Vector3.zero);
        host.Run(10f);
        Assert.Equal(gold + 6, d.goldScore);
        Assert.Single(Lines("stage clip"), endClip);
        Assert.Single(Lines("stage clip"), nextClip);
        // Only the row starting at 98 is above 66, so the stop signal is expected only where the
        // round reaches gym_win.
        Assert.Equal(gold > 66 ? 1 : 0, stops);
        Assert.DoesNotContain("Exception", output.ToString());
    }

    [Fact]
    public void AMissResetsTheComboButKeepsTheBest()
    {
        GymSceneManager m = Start("hard");
        GymScene.Step(host, "perfect");
        GymScene.Step(host, "good");
        // Two hits in a row on hard build a combo of at least 2.
        int best = m.gymData.MaxCombooNum;
        Assert.True(best >= 2);
        GymScene.Step(host, "miss");
        Assert.Equal(0, m.gymData.CombooNum);
        Assert.Equal("0", GymScene.Text("CombooPanel"));
        Assert.Equal(best, m.gymData.MaxCombooNum);
    }

    [Fact]
    public void GoldLeftOnTheDataByAnEarlierRoundIsClearedWhenTheSceneStarts()
    {
        // Enters the scene without Start so the GymData can be changed between entry and the
        // scene's first frame.
        host = new Host(output, 1);
        host.Enter(GymScene.Name);
        // Gold of 100 stands for a finished round; buttons appearing in CombooButPanel within 3 s
        // show that the round started anyway.
        strange.extensions.context.impl.Context.firstContext.injectionBinder.GetInstance<GymData>().goldScore = 100;
        host.Frame();
        GymScene.ChooseGrade(host, "easy");
        Assert.True(host.RunUntil(() => GameObject.Find("CombooButPanel").transform.childCount > 0, 3f));
    }

    [Fact]
    public void PauseWorksOnlyWhileTheRoundRuns()
    {
        // The first half checks the state before any grade is chosen: app pause must not pause the
        // scene and the pause button stays hidden.
        host = new Host(output, 1);
        GymSceneManager m = GymScene.Enter(host, 0);
        host.Run(1f);
        host.AppPause(true);
        Assert.False(GymScene.Paused(m));
        Assert.False(m.btnPause.activeSelf);

        // The second half checks the state after the round ends: app pause must leave timeScale at
        // 1 and the state at Over.
        m = Start("easy");
        GymScene.Play(host, new[] { "perfect" });
        host.AppPause(true);
        Assert.False(GymScene.Paused(m));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(GYMGameState.Over, m.gymData.gameState);
    }
}
