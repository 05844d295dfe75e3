/*
 * Checks the behaviour of the signal, injection binder, tween and popup code that the scenes rely
 * on. The signal test covers listener order, duplicate listeners and a listener that removes
 * itself during a dispatch. The binder tests cover unbound lookups, one shared instance per
 * binding, a fresh instance after rebinding, and injection into inherited properties. The tween
 * tests run on the Host's clock, with Time.timeScale and cancel affecting them. The popup test
 * closes popups with the back key and with taps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Example;
using strange.extensions.context.impl;
using strange.extensions.injector.impl;
using strange.extensions.signal.impl;
using TabTale;
using UnityEngine;
using Xunit;

/// <summary>The rules of the StrangeIoC, LeanTween and framework replacements that the scenes rest on.</summary>
public class FrameworkTests
{
    /// <summary>
    /// Leaf, Base and Root are minimal types for the binder tests. Only Base.leaf carries [Inject],
    /// and Root inherits it.
    /// </summary>
    public class Leaf { }

    public class Base
    {
        [Inject] public Leaf leaf { get; set; }
    }

    public class Root : Base
    {
        public Leaf plain { get; set; }
    }

    [Fact]
    public void SignalCallsListenersInOrderOnceEachAndAListenerMayRemoveItselfMidDispatch()
    {
        Signal<int> signal = new Signal<int>();
        List<string> calls = new List<string>();
        // b removes itself during the first dispatch, so it must not run on the second.
        Action<int> a = n => calls.Add("a" + n), c = n => calls.Add("c" + n), b = null;
        b = n => { calls.Add("b" + n); signal.RemoveListener(b); };
        signal.AddListener(a);
        signal.AddListener(b);
        // a is added a second time, yet the expected calls show it once per dispatch, so a
        // duplicate listener is not added again.
        signal.AddListener(a);
        signal.AddListener(c);
        signal.Dispatch(1);
        signal.Dispatch(2);
        Assert.Equal(new[] { "a1", "b1", "c1", "a2", "c2" }, calls);
    }

    [Fact]
    public void BinderRefusesUnboundTypesByNameAndStartsFreshAfterUnbind()
    {
        InjectionBinder binder = new InjectionBinder();
        // The error for an unbound type must name the type by its full name.
        Assert.Contains(typeof(Leaf).FullName, Assert.Throws<InvalidOperationException>(() => binder.GetInstance<Leaf>()).Message);
        binder.Bind<Leaf>();
        Leaf first = binder.GetInstance<Leaf>();
        // The generic and the Type overloads must return the same instance for one binding.
        Assert.Same(first, binder.GetInstance(typeof(Leaf)));
        binder.Unbind<Leaf>();
        Assert.Throws<InvalidOperationException>(() => binder.GetInstance<Leaf>());
        binder.Bind<Leaf>();
        // Rebinding after Unbind gives a new instance, not the old one.
        Assert.NotSame(first, binder.GetInstance<Leaf>());
    }

    [Fact]
    public void BinderFillsTheInjectPropertiesOfABoundTypeInheritedOnesIncluded()
    {
        InjectionBinder binder = new InjectionBinder();
        // Root is bound before Leaf, and the injection still works because it happens when
        // GetInstance is called.
        binder.Bind<Root>();
        binder.Bind<Leaf>();
        Root root = binder.GetInstance<Root>();
        Assert.Same(binder.GetInstance<Leaf>(), root.leaf);
        // A property without [Inject] stays null.
        Assert.Null(root.plain);
    }

    [Fact]
    public void TweenFreezesAtTimeScaleZeroAndCancelStopsItWithoutCompleting()
    {
        Host host = new Host(new StringWriter(), 1);
        GameObject go = new GameObject("Tweened");
        bool done = false;
        LeanTween.moveLocalX(go, 10f, 1f).setOnComplete(() => done = true);
        // At timeScale 0, two seconds of frames must leave x at 0. A later second at scale 1 must
        // finish the move to 10, within three decimals, and run the completion.
        Time.timeScale = 0f;
        host.Run(2f);
        Assert.Equal(0f, go.transform.localPosition.x);
        Time.timeScale = 1f;
        host.Run(1f);
        Assert.True(done);
        Assert.Equal(10f, go.transform.localPosition.x, 3);

        float last = -1f;
        done = false;
        // The value tween runs from 0 to 10 over 1 s, so after 0.5 s it should be near 5. The
        // range 1 to 9 leaves room for frame steps.
        LeanTween.value(go, v => last = v, 0f, 10f, 1f).setOnComplete(() => done = true);
        host.Run(0.5f);
        float stopped = last;
        // After cancel, the callback must get no further values and the completion must never run.
        LeanTween.cancel(go);
        host.Run(1f);
        Assert.InRange(stopped, 1f, 9f);
        Assert.Equal(stopped, last);
        Assert.False(done);
    }

    [Fact]
    public void PingPongWithRepeatTwoGoesOutAndEndsBackAtTheStart()
    {
        Host host = new Host(new StringWriter(), 1);
        GameObject go = new GameObject("Tweened");
        int completed = 0;
        // Each leg takes 0.5 s. The move is at 5 after the first leg, and ping-pong with repeat 2
        // makes the second leg the way back. After 2.5 s in all, y must be exactly 0 and the
        // completion must have run once.
        LeanTween.moveLocalY(go, 5f, 0.5f).setLoopPingPong().setRepeat(2).setOnComplete(() => completed++);
        host.Run(0.5f);
        Assert.Equal(5f, go.transform.localPosition.y, 3);
        host.Run(2f);
        Assert.Equal(0f, go.transform.localPosition.y);
        Assert.Equal(1, completed);
    }

    [Fact]
    public void BackKeyClosesTheNewestPopupFirstAndEachCloseSignalsItsKey()
    {
        Host host = new Host(new StringWriter(), 1);
        List<string> closed = new List<string>();
        Context.firstContext.injectionBinder.GetInstance<TallenorPopupCloseSignal>().AddListener(closed.Add);
        Dictionary<string, GameObject> open = new Dictionary<string, GameObject>();
        foreach (string key in new[] { "a", "b", "c" })
        {
            // Each popup prefab gets a popup key equal to its path suffix and a CloseButton.
            // Showing it leaves a copy named like "b(Clone)" under the popup root.
            Host.Prefab("Popup/" + key, go =>
            {
                Host.Set(go.AddComponent<TallenorGenericPopupBase>(), "m_PopupKey", key);
                Host.Button("CloseButton", go.transform);
            });
            open[key] = TallenorMainController.ShowPopup("Popup/" + key, IModalMaskType.NonMasked, TallenorAudioID.None);
        }
        host.Run(0.5f);

        // Back must close the newest popup, c. Tapping a's button then closes a out of order,
        // which leaves only b.
        host.Back();
        host.Tap(open["a"].transform.Find("CloseButton").gameObject);
        Assert.Equal(new[] { "c", "a" }, closed);
        Assert.Equal(new[] { "b(Clone)" }, Host.ChildNames(TallenorMainController.Instance.popupRoot));
        // A second Back closes b, and after that no popup counts as showing.
        host.Back();
        Assert.Equal(new[] { "c", "a", "b" }, closed);
        Assert.False(TallenorMainController.isPopupShowing);
    }
}
