// Small working replacement for LeanTween: tweens of position, scale and values, driven by Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The ease curves in use.</summary>
public enum LeanTweenType
{
    linear,
    easeOutBack,
    easeInBack,
    easeOutElastic
}

/// <summary>Starts tweens on GameObjects; a hidden behaviour advances them every frame.</summary>
public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTweenRunner runner;

    /// <summary>Moves the world position.</summary>
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        return Add(gameObject, transform.position, to, time, v => transform.position = v);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        return Add(gameObject, transform.localPosition, to, time, v => transform.localPosition = v);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return moveLocalAxis(gameObject, true, to, time);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return moveLocalAxis(gameObject, false, to, time);
    }

    /// <summary>Tweens one local axis (x, else y) and leaves the others as they are.</summary>
    private static LTDescr moveLocalAxis(GameObject gameObject, bool x, float to, float time)
    {
        Transform transform = gameObject.transform;
        float from = x ? transform.localPosition.x : transform.localPosition.y;
        return Add(gameObject, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time, v =>
        {
            Vector3 position = transform.localPosition;
            if (x)
                position.x = v.x;
            else
                position.y = v.x;
            transform.localPosition = position;
        });
    }

    /// <summary>Tweens localScale.</summary>
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        return Add(gameObject, transform.localScale, to, time, v => transform.localScale = v);
    }

    /// <summary>Tweens a number, read through setOnUpdate; it ends with gameObject.</summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(gameObject, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time, null);
    }

    public static LTDescr value(GameObject gameObject, Action<float> onUpdate, float from, float to, float time)
    {
        return value(gameObject, from, to, time).setOnUpdate(onUpdate);
    }

    /// <summary>Stops every tween of gameObject where it is, without completing it.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr tween in tweens)
        {
            if (ReferenceEquals(tween.target, gameObject))
                tween.done = true;
        }
        tweens.RemoveAll(t => t.done);
    }

    private static LTDescr Add(GameObject gameObject, Vector3 from, Vector3 to, float time, Action<Vector3> apply)
    {
        if (runner == null)
        {
            GameObject host = new GameObject("LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(host);
            runner = host.AddComponent<LeanTweenRunner>();
        }
        LTDescr tween = new LTDescr(gameObject, from, to, time, apply);
        tweens.Add(tween);
        return tween;
    }

    /// <summary>Advances every running tween; tweens started meanwhile begin next frame.</summary>
    internal static void Advance(float deltaTime)
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (!tween.done)
                tween.Advance(deltaTime);
        }
        tweens.RemoveAll(t => t.done);
    }
}

/// <summary>The hidden behaviour that drives the tweens.</summary>
internal class LeanTweenRunner : MonoBehaviour
{
    private void Update()
    {
        LeanTween.Advance(Time.deltaTime);
    }
}

/// <summary>One tween. Its start value is taken when it is created.</summary>
public class LTDescr
{
    /// <summary>Runs once when the tween ends (not when it is cancelled).</summary>
    public Action onComplete;

    internal readonly GameObject target;
    internal bool done;

    // Sums of Time.deltaTime may fall a hair short of a duration.
    private const float Epsilon = 1e-5f;

    private readonly Vector3 from;
    private readonly Vector3 to;
    private readonly float time;
    private readonly Action<Vector3> apply;
    private Action<float> onUpdate;
    private LeanTweenType ease = LeanTweenType.linear;
    private bool pingPong;
    private int repeat;        // legs to run; 0 when not set
    private int legsDone;
    private float elapsed;     // time into the current leg

    internal LTDescr(GameObject target, Vector3 from, Vector3 to, float time, Action<Vector3> apply)
    {
        this.target = target;
        this.from = from;
        this.to = to;
        this.time = time;
        this.apply = apply;
    }

    public LTDescr setEase(LeanTweenType type)
    {
        ease = type;
        return this;
    }

    /// <summary>Goes to the end and back; loops until cancelled unless setRepeat counts the legs.</summary>
    public LTDescr setLoopPingPong()
    {
        pingPong = true;
        return this;
    }

    /// <summary>The number of legs to run (with ping-pong, 2 is out and back).</summary>
    public LTDescr setRepeat(int count)
    {
        repeat = count;
        return this;
    }

    /// <summary>Gets the tweened number every frame (the x value for vector tweens).</summary>
    public LTDescr setOnUpdate(Action<float> callback)
    {
        onUpdate = callback;
        return this;
    }

    public LTDescr setOnComplete(Action callback)
    {
        onComplete = callback;
        return this;
    }

    internal void Advance(float deltaTime)
    {
        if (target == null)
        {
            // The object was destroyed: the tween ends silently.
            done = true;
            return;
        }
        elapsed += deltaTime;
        if (elapsed + Epsilon < time)
        {
            Apply(elapsed / time);
            return;
        }
        Apply(1f);
        legsDone++;
        int legs = repeat > 0 ? repeat : (pingPong ? -1 : 1);
        if (legs > 0 && legsDone >= legs)
        {
            done = true;
            if (onComplete != null)
                onComplete();
            return;
        }
        elapsed = Math.Max(0f, elapsed - time);
    }

    /// <summary>Sets the value at ratio 0..1 of the current leg (ping-pong legs run backwards every other time).</summary>
    private void Apply(float ratio)
    {
        bool backward = pingPong && legsDone % 2 == 1;
        float eased = Ease(ease, backward ? 1f - ratio : ratio);
        Vector3 value = eased == 0f ? from : eased == 1f ? to : from + (to - from) * eased;
        if (apply != null)
            apply(value);
        if (onUpdate != null)
            onUpdate(value.x);
    }

    private static float Ease(LeanTweenType type, float t)
    {
        if (t <= 0f)
            return 0f;
        if (t >= 1f)
            return 1f;
        const float s = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeOutBack:
                t -= 1f;
                return t * t * ((s + 1f) * t + s) + 1f;
            case LeanTweenType.easeInBack:
                return t * t * ((s + 1f) * t - s);
            case LeanTweenType.easeOutElastic:
                const float period = 0.3f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4f) * (2 * Math.PI) / period)) + 1f;
            default:
                return t;
        }
    }
}
