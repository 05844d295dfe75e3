/*
 * Drives the clinic scene and its data through the Host harness, in which time moves only through
 * Run and Frame and input arrives through Step, Drag and Tap. Each test builds its Host before it
 * touches the shared binder or enters a scene. Results are read from clinic data, stars paid, the
 * patient's animator state, the panel's position, particle and hint-arrow objects, and the text
 * the Host writes to its output.
 */
using System.Collections.Generic;
using System.IO;
using Example;
using Game;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using UnityEngine;
using Xunit;
using ZenmeNia;

public class ClinicTests
{
    /// <summary>
    /// Reads the injection binder of Context.firstContext, so whatever it returns depends on the
    /// context in place when the test runs; each test builds its Host before the first call.
    /// </summary>
    static IInjectionBinder Binder
    {
        get { return Context.firstContext.injectionBinder; }
    }

    /// <summary>
    /// Gives the name of the state the patient's animator is in, which the tests use to tell which
    /// clip is playing.
    /// </summary>
    static string Clip(ClinicSceneManager m)
    {
        return ClinicScene.Patient(m).Animation.animator.currentState;
    }

    [Fact]
    public void ClinicModuleBindsDataThatPaysStarsOncePerTool()
    {
        new Host(new StringWriter(), 1);
        List<int> stars = new List<int>();
        // Records only the first argument of each star signal, the number of stars paid.
        Binder.GetInstance<GenerateStarSingal>().AddListener((n, _) => stars.Add(n));
        new GameObject("Module").AddComponent<TallenorClinicModule>();
        TallenorClinicData data = Binder.GetInstance<TallenorClinicData>();

        GameClinicItemId[] all = (GameClinicItemId[])System.Enum.GetValues(typeof(GameClinicItemId));
        foreach (GameClinicItemId id in all)
        {
            // The data must not report all complete until the last id has been set true.
            Assert.False(data.isAllComplete);
            data.SetClinicItemState(id, true);
            // Setting the same id true a second time must not pay again.
            data.SetClinicItemState(id, true);
        }
        Assert.True(data.isAllComplete);
        foreach (GameClinicItemId id in all)
        {
            // Clearing an id and setting it again must not pay again either. The test expects
            // eight payments of 5 across both loops together, in line with its name's once per
            // tool.
            data.SetClinicItemState(id, false);
            data.SetClinicItemState(id, true);
        }
        Assert.True(data.isAllComplete);
        Assert.Equal(8, stars.Count);
        Assert.All(stars, n => Assert.Equal(5, n));
    }

    [Fact]
    public void PlayerTreatsThePatientWithAllEightToolsAndWins()
    {
        StringWriter output = new StringWriter();
        Host host = new Host(output, 1);
        ClinicSceneManager m = ClinicScene.Enter(host);
        // One second of frames lets the scene settle before the first input.
        host.Run(1f);

        // The output log must report the Spray hint after this step.
        ClinicScene.Step(host, "away:Spray");
        Assert.Contains("hint shown: Spray", output.ToString());
        // Seven distinct tools pay 5 each, so the expected total is 35; the second Injector step
        // must add nothing. "down" switches the panel partway through, and the panel is then
        // expected back at "top" although no step asks for that.
        foreach (string step in new[] { "Spray", "Cotton", "IceBag", "down", "Injector", "Pill", "Thermometer", "Stethoscope", "Injector" })
            ClinicScene.Step(host, step);
        Assert.Equal("top", ClinicScene.PanelPosition(m));
        Assert.Equal(35, ClinicScene.StarsPaid);

        // Perspective is the eighth tool, so the total becomes 40. It must also start the clip
        // "clinic_shengli" and the heartPar particles.
        ClinicScene.Step(host, "Perspective");
        Assert.Equal("clinic_shengli", Clip(m));
        Assert.True(Host.Get<ParticleSystem>(m, "heartPar").isPlaying);
        Assert.Equal(40, ClinicScene.StarsPaid);

        ClinicScene.Step(host, "back");
        Assert.Contains("end-of-scene signal: Clinic", output.ToString());
    }

    /// <summary>
    /// IceBag and Stethoscope lock dragging for 3 s and 4 s. For IceBag, dragging is still locked
    /// at 2.8 s and allowed again at 3.2 s. Spray and Perspective must leave dragging allowed from
    /// the start.
    /// </summary>
    [Theory]
    [InlineData(GameClinicItemId.Spray, false, 0f)]
    [InlineData(GameClinicItemId.Perspective, false, 0f)]
    [InlineData(GameClinicItemId.IceBag, true, 3f)]
    [InlineData(GameClinicItemId.Stethoscope, true, 4f)]
    public void SomeToolsLockDraggingUntilTheirClipEnds(GameClinicItemId id, bool locks, float unlockAfter)
    {
        Host host = new Host(new StringWriter(), 1);
        ClinicSceneManager m = ClinicScene.Enter(host);
        host.Run(1f);
        // A tool that is not on the panel shown at the moment needs a "down" step before it can be
        // dragged.
        if (!ClinicScene.OnScreen(m, id))
            ClinicScene.Step(host, "down");

        GameObject patient = ClinicScene.Patient(m).gameObject;
        // Drops the tool at the patient's own position.
        host.Drag(ClinicScene.Tool(id), patient, patient.transform.position);
        Assert.Equal(!locks, ClinicScene.DragAllowed);
        host.Run(unlockAfter - 0.2f);
        Assert.Equal(!locks, ClinicScene.DragAllowed);
        host.Run(0.4f);
        Assert.True(ClinicScene.DragAllowed);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ThePanelSwitchesByItselfOnlyOnce(bool topFirst)
    {
        Host host = new Host(new StringWriter(), 1);
        ClinicSceneManager m = ClinicScene.Enter(host);
        host.Run(1f);
        TallenorClinicData data = Binder.GetInstance<TallenorClinicData>();
        ClinicItemComplete complete = Binder.GetInstance<ClinicItemComplete>();
        if (!topFirst)
            ClinicScene.Step(host, "down");

        // Completing one set and dispatching completion must flip the panel to the other side.
        foreach (GameClinicItemId id in topFirst ? ClinicScene.TopSet : ClinicScene.BottomSet)
            data.SetClinicItemState(id, true);
        complete.Dispatch();
        host.Run(1f);
        Assert.Equal(topFirst ? "bottom" : "top", ClinicScene.PanelPosition(m));

        // Completing the remaining set must leave the panel where it is, so it switches by itself
        // only once.
        foreach (GameClinicItemId id in topFirst ? ClinicScene.BottomSet : ClinicScene.TopSet)
            data.SetClinicItemState(id, true);
        complete.Dispatch();
        host.Run(1f);
        Assert.Equal(topFirst ? "bottom" : "top", ClinicScene.PanelPosition(m));
    }

    [Fact]
    public void PosesComeEveryThirdClipAndAlternate()
    {
        new Host(new StringWriter(), 3);
        // Uses a fresh animation data object, not one taken from the binder.
        ClinicAnimationData anim = new ClinicAnimationData();
        List<string> poses = new List<string>();
        for (int i = 0; i < 12; i++)
        {
            string clip = anim.GetNextAnimData().clipName;
            // With i from 0 to 11, calls 0, 3, 6 and 9 give a pose and every other call gives
            // standby, so four poses are collected.
            Assert.Equal(i % 3 == 0, clip != "clinic_standby01");
            if (i % 3 == 0)
                poses.Add(clip);
        }
        // No two poses in a row may be the same clip.
        for (int i = 1; i < poses.Count; i++)
            Assert.NotEqual(poses[i - 1], poses[i]);

        // With poses turned off, only standby may come back.
        anim.SetPoseEnable(false);
        for (int i = 0; i < 3; i++)
            Assert.Equal("clinic_standby01", anim.GetNextAnimData().clipName);
    }

    [Fact]
    public void AHintForAnUnregisteredToolIsIgnored()
    {
        Host host = new Host(new StringWriter(), 1);
        TabTale.TallenorMainController.EnterScene(TallenorSceneID.Clinic);
        // The Pill tool is made inactive before the scene's first second of frames runs. The test
        // then expects Pill's hint to be ignored while Cotton's arrow shows.
        ClinicScene.Tool(GameClinicItemId.Pill).SetActive(false);
        host.Run(1f);

        ClinicTipsSignal tips = Binder.GetInstance<ClinicTipsSignal>();
        tips.Dispatch(GameClinicItemId.Pill, true);
        tips.Dispatch(GameClinicItemId.Cotton, true);
        // A single frame is enough for both hint dispatches to take effect.
        host.Frame();
        Assert.False(GameObject.Find("Tip_Pill").transform.Find("arrow").gameObject.activeSelf);
        Assert.True(GameObject.Find("Tip_Cotton").transform.Find("arrow").gameObject.activeSelf);
    }
}
