// Stand-in for DOTween (DG.Tweening): Transform move/scale/punch tweens run on the engine stand-in's frames and call OnComplete at their end; no sequences, loops or rendering.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {

/// <summary>
/// Each DO call registers a tween that Engine.runFrame advances once per frame. The snapping flag
/// is ignored, unlike in DOTween, which rounds values to whole numbers when it is set.
/// </summary>
public delegate void TweenCallback();

public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad }

public class Tween {
    internal Transform mTarget;
    internal Func<Vector3> mGet;
    internal Action<Vector3> mSet;
    internal Vector3 mFrom, mEnd;
    internal float mDuration, mDelay, mElapsed;
    internal int mVibrato;
    internal bool mPunch, mStarted, mDone;
    internal Ease mEase = Ease.OutQuad;
    internal TweenCallback mOnComplete;
}

public class Tweener : Tween { }

public static class TweenSettingsExtensions {
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.mEase = ease; return t; }
    public static T SetDelay<T>(this T t, float delay) where T : Tween { t.mDelay = delay; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.mOnComplete = action; return t; }
}

public static class ShortcutExtensions {
    public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
        return DOTween.to(target, () => target.position, v => target.position = v, endValue, duration);
    }
    public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
        return DOTween.to(target, () => target.position, v => { var p = target.position; p.x = v.x; target.position = p; },
            new Vector3(endValue, 0f, 0f), duration);
    }
    public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
        return DOTween.to(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
    }
    public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) {
        return DOTween.to(target, () => target.localPosition, v => { var p = target.localPosition; p.y = v.y; target.localPosition = p; },
            new Vector3(0f, endValue, 0f), duration);
    }
    public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
        return DOTween.to(target, () => target.localScale, v => target.localScale = v, endValue, duration);
    }
    public static Tweener DOScale(this Transform target, float endValue, float duration) {
        return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
    }
    // Shakes the scale by punch, fading out, and ends at the starting scale.
    public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) {
        // Elasticity is ignored, while DOTween uses it to set how far the punch swings back; here
        // the punch is a sine of vibrato half-cycles that shrinks linearly to zero.
        var t = DOTween.to(target, () => target.localScale, v => target.localScale = v, punch, duration);
        t.mPunch = true;
        t.mVibrato = Math.Max(1, vibrato);
        return t;
    }
}

public static class DOTween {
    internal static readonly List<Tween> mTweens = new List<Tween>();

    internal static Tweener to(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) {
        var t = new Tweener { mTarget = target, mGet = get, mSet = set, mEnd = end, mDuration = duration };
        mTweens.Add(t);
        return t;
    }

    // One engine frame: a tween waits out its delay, takes its start value, moves, and at its end calls OnComplete; a tween on a destroyed target is dropped.
    internal static void update(float dt) {
        foreach (var t in mTweens.ToArray()) {
            if (t.mDone) continue;
            if (t.mTarget == null) { t.mDone = true; mTweens.Remove(t); continue; }
            t.mElapsed += dt;
            if (t.mElapsed + 1e-5f < t.mDelay) continue;
            if (!t.mStarted) { t.mStarted = true; t.mFrom = t.mGet(); }
            float k = t.mDuration <= 0f ? 1f : Math.Min(1f, (t.mElapsed - t.mDelay + 1e-5f) / t.mDuration);
            if (k >= 1f) {
                t.mDone = true;
                mTweens.Remove(t);
                finish(t);
            } else {
                Vector3 v = t.mPunch ? t.mFrom + t.mEnd * (float)(Math.Sin(k * Math.PI * t.mVibrato) * (1f - k))
                    : Vector3.LerpUnclamped(t.mFrom, t.mEnd, ease(t.mEase, k));
                Engine.guard(() => t.mSet(v));
            }
        }
    }

    static void finish(Tween t) {
        Engine.guard(() => t.mSet(t.mPunch ? t.mFrom : t.mEnd));
        if (t.mOnComplete != null) Engine.guard(() => t.mOnComplete());
    }

    static float ease(Ease e, float k) {
        switch (e) {
            case Ease.Linear: return k;
            case Ease.InQuad: return k * k;
            case Ease.InOutQuad: return k < 0.5f ? 2f * k * k : 1f - 2f * (1f - k) * (1f - k);
            default: return k * (2f - k);
        }
    }
}

}
