/*
 * Drives the contest ranking view and the final score popup through ResultsScene with a seeded
 * Host. The checks read back labeled output lines and values bound in the strange context. Contest
 * starts a contest from a show count, three category scores and a starting fan count, then
 * finishes it once the view's callback sets done. ShowFinal and FinishFinal do the same for the
 * popup, and can end it with a skip or a back step. Tests with random outcomes loop over several
 * seeds and assert ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Game;
using strange.extensions.context.impl;
using Xunit;

/// <summary>The contest results panel and the final score popup, started as the example starts them.</summary>
public class ResultsTests
{
    /// <summary>
    /// Fetches the instance bound in the first context, which holds the global data the contest
    /// writes.
    /// </summary>
    static T Bound<T>() => Context.firstContext.injectionBinder.GetInstance<T>();

    static string[] Values(StringWriter w, string label) =>
        w.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(label + ": ")).Select(l => l.Substring(label.Length + 2)).ToArray();

    /// <summary>
    /// Example: "50/100" gives 50 and "210 fans" gives 210; the value is split at '/' or a space
    /// and the first part is parsed.
    /// </summary>
    static int Lead(string value) => int.Parse(value.Split('/', ' ')[0]);

    /// <summary>
    /// done starts false and only the callback passed to StartContest sets it, so FinishContest
    /// runs until the contest reports that it has ended.
    /// </summary>
    static StringWriter Contest(int shows, int style, int fitness, int floor, int fans, int seed = 1)
    {
        StringWriter w = new StringWriter();
        Host host = new Host(w, seed);
        bool done = false;
        GameContestRankView view = ResultsScene.StartContest(host, shows, style, fitness, floor, fans, () => done = true);
        ResultsScene.FinishContest(host, view, () => done);
        return w;
    }

    [Theory]
    [InlineData(50, 60, 40, true)]
    [InlineData(30, 30, 30, false)]
    public void ContestFillsBarsDecidesWinnerAndCountsFansUp(int style, int fitness, int floor, bool win)
    {
        StringWriter w = Contest(1, style, fitness, floor, 100);
        int won = Bound<GameGlobalData>().CurTimeGetFansNum;
        Assert.Equal(new[] { "You vs Jade" }, Values(w, "names"));
        Assert.Equal(style, Lead(Values(w, "your Style bar").Last()));
        Assert.Equal(floor, Lead(Values(w, "your Floor bar").Last()));
        Assert.Equal(win, Bound<GameGlobalData>().playerWin);
        Assert.Equal(new[] { win ? "You" : "Jade" }, Values(w, "winner"));
        // With 100 starting fans, the total must go from 100 to 100 plus the fans won in this
        // contest.
        Assert.Equal(new[] { "100", (100 + won).ToString() }, Values(w, "fan total"));
        Assert.Equal("0 of 4 showing", Values(w, "hearts").Last());
    }

    [Theory]
    [InlineData(4, 50, 60, 40, 210)]
    [InlineData(5, 80, 70, 90, 0)]
    [InlineData(6, 0, 70, 90, 0)]
    public void RivalComesFromFtueTableWhileFewerThanFiveShowsAndFanSplitsSumToTheFansWon(int shows, int style, int fitness, int floor, int ftueRival)
    {
        int total = style + fitness + floor;
        // Four seeds are checked because, outside the FTUE table, the rival's bars are random.
        for (int seed = 1; seed <= 4; seed++)
        {
            StringWriter w = Contest(shows, style, fitness, floor, 0, seed);
            GameGlobalData g = Bound<GameGlobalData>();
            // The rival's total is the sum of the leads on its three bars.
            int rival = new[] { "Style", "Fitness", "Floor" }.Sum(c => Lead(Values(w, "rival " + c + " bar").Last()));
            if (ftueRival > 0)
                Assert.Equal(ftueRival, rival);
            else
                Assert.InRange(rival, (total + 150) / 2, (total + 269) / 2);
            Assert.Equal(g.CurTimeGetFansNum, Lead(Values(w, "your meter").Last()));
            // Example: 120 fans won with a total of 150 and a rival total of 210 gives a rival
            // meter of 168, after truncation.
            Assert.Equal((int)((float)g.CurTimeGetFansNum / total * rival), Lead(Values(w, "rival meter").Last()));
        }
    }

    [Theory]
    [InlineData(70, 80, 60, 300)]
    [InlineData(70, 80, 60, 0)]
    public void FinalShowsBarsMedalsFansThenCloses(int style, int fitness, int floor, int fans)
    {
        StringWriter w = new StringWriter();
        Host host = new Host(w, 1);
        FinalScorePopup popup = ResultsScene.ShowFinal(host, style, fitness, floor, fans);
        // Passing null means no skip, so the popup plays through to its close button.
        ResultsScene.FinishFinal(host, popup, null);
        Assert.Equal(new[] { style + "/100" }, Values(w, "Style bar"));
        Assert.Equal(new[] { floor + "/100" }, Values(w, "Floor bar"));
        Assert.Single(Values(w, "judge 3"));
        int shown = int.Parse(Values(w, "fans text").Last().TrimStart('+'));
        // With no fans given, the popup must show a value from 500 to 999.
        if (fans > 0)
            Assert.Equal(fans, shown);
        else
            Assert.InRange(shown, 500, 999);
        Assert.Equal("shown", Values(w, "close button").Last());
        Assert.Equal(new[] { ResultsScene.PopupKey }, Values(w, "popup closed"));
        Assert.False(TabTale.TallenorMainController.isPopupShowing);
    }

    /// <summary>
    /// Example: 40 + 40 + 40 = 120 expects judges from 5.0 to 8.9, and 90 + 90 + 95 = 275 expects
    /// 9.5 to 10 with at least one exact 10.
    /// </summary>
    [Theory]
    [InlineData(40, 40, 40, 5.0f, 8.9f, false)]
    [InlineData(60, 60, 40, 5.0f, 9.4f, false)]
    [InlineData(60, 70, 60, 7.0f, 9.4f, false)]
    [InlineData(90, 90, 95, 9.5f, 10f, true)]
    public void JudgesFollowTheBandOfTheTotal(int style, int fitness, int floor, float low, float high, bool ten)
    {
        // Ten seeds per row, since each judge's score is random within the band.
        for (int seed = 1; seed <= 10; seed++)
        {
            Host host = new Host(new StringWriter(), seed);
            FinalScorePopup popup = ResultsScene.ShowFinal(host, style, fitness, floor, 100);
            List<float> judges = Host.Get<List<float>>(popup, "randomNpcScore");
            Assert.Equal(3, judges.Count);
            Assert.All(judges, j => Assert.InRange(j, low, high));
            Assert.Equal(ten, judges.Contains(10f));
        }
    }

    [Theory]
    [InlineData("skip")]
    [InlineData("back")]
    public void SkipShowsTheEndStateOnce(string how)
    {
        StringWriter w = new StringWriter();
        Host host = new Host(w, 1);
        FinalScorePopup popup = ResultsScene.ShowFinal(host, 95, 95, 95, 300);
        UnityEngine.UI.Text style = Host.Get<UnityEngine.UI.Text>(Host.Get<ScoreProgress[]>(popup, "allProgress")[0], "m_ScoreText");
        // Puts the style bar's text into the output under "style bar now", so the check at the end
        // can see any value it takes after the skip.
        host.Watch("style bar now", () => style.text);
        ResultsScene.FinishFinal(host, popup, how);
        // After a skip, each judge, bar, fireworks, applause and fans line must appear once, with
        // its end value.
        for (int i = 1; i <= 3; i++)
            Assert.Single(Values(w, "judge " + i));
        Assert.Equal(new[] { "95/100" }, Values(w, "Fitness bar"));
        Assert.Equal(new[] { "playing" }, Values(w, "fireworks"));
        Assert.Equal(new[] { "1" }, Values(w, "applause"));
        Assert.Equal(new[] { "+300" }, Values(w, "fans text"));
        Assert.Equal(new[] { "hidden", "shown" }, Values(w, "close button"));
        Assert.Equal(new[] { ResultsScene.PopupKey }, Values(w, "popup closed"));
        // The bar animating when the skip comes must not move off its end value afterwards.
        string after = w.ToString().Substring(w.ToString().IndexOf("step: " + (how == "skip" ? "tap" : "back")));
        // Lines that read 95/100 are removed first, so any other "style bar now" value after the
        // skip step means the bar moved off its end value.
        Assert.DoesNotContain("style bar now", after.Replace("style bar now: 95/100", ""));
    }
}
