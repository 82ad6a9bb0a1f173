// Stand-in for DOTween (DG.Tweening): a small tween runner that the stand-in engine updates once
// a frame. As in DOTween, a tween plays from the next update unless paused and takes its start
// value then, a zero-length tween completes on that update, a tween appended to a sequence plays
// only inside it, and an exception in a callback is logged and kills that tween (safe mode).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's Ease has many more curves; in this stub only OutExpo has its own, and every other
    /// value, Unset included, runs the OutQuad curve f*(2-f), so a tween at half its time (f 0.5)
    /// sits at 0.75 of the way.
    /// </summary>
    public enum Ease { Unset, OutQuad, OutExpo }

    public abstract class Tween
    {
        internal object oTarget;
        internal Sequence oOwner;
        internal bool bPlaying = true, bAlive = true;
        internal float fElapsed;
        internal int nLoops = 1, nLoopsDone, nVersion;
        internal TweenCallback cbComplete;

        internal abstract float Duration { get; }
        internal abstract void Goto(float t);
        internal virtual void Rewind() {}
        internal virtual bool Acts(object o) { return ReferenceEquals(oTarget, o); }

        public Tween Play() { bPlaying = true; return this; }
        public Tween Pause() { bPlaying = false; return this; }
        public Tween SetLoops(int loops) { nLoops = loops; return this; }
        public Tween OnComplete(TweenCallback action) { cbComplete = action; return this; }

        /// <summary>
        /// Both arguments are ignored in this stub, which has no delays; in DOTween they decide
        /// whether the tween's start delay is played again and what that delay becomes.
        /// </summary>
        public void Restart(bool includeDelay = true, float changeDelayTo = -1)
        {
            fElapsed = 0;
            nLoopsDone = 0;
            Rewind();
            bPlaying = true;
            nVersion++;
        }

        public void Kill(bool complete = false)
        {
            if (!bAlive) return;
            bAlive = false;
            nVersion++;
            DOTween.aTween.Remove(this);
            if (complete) { Goto(Duration); Safe(cbComplete); }
        }

        internal void Update(float dt)
        {
            int n = nVersion;
            float t = fElapsed + dt;
            Goto(Math.Min(t, Duration));
            if (n != nVersion || !bAlive) return;
            fElapsed = t;
            if (t < Duration) return;
            if (nLoops < 0 || ++nLoopsDone < nLoops)
            {
                fElapsed = 0;
                Rewind();
                return;
            }
            Kill();
            Safe(cbComplete);
        }

        internal void Safe(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e)
            {
                Debug.Log(e);
                Tween o = this;
                while (o.oOwner != null) o = o.oOwner;
                o.Kill();
            }
        }
    }

    public class Tweener : Tween
    {
        readonly float fDuration;
        readonly Func<Action<float>> oBegin;
        Action<float> oApply;
        Ease eEase = Ease.OutQuad;

        internal Tweener(object oTarget, float fDuration, Func<Action<float>> oBegin)
        {
            this.oTarget = oTarget;
            this.fDuration = fDuration;
            this.oBegin = oBegin;
            DOTween.aTween.Add(this);
        }

        public Tweener SetEase(Ease ease) { eEase = ease; return this; }

        internal override float Duration { get { return fDuration; } }

        internal override void Goto(float t)
        {
            if (oApply == null) oApply = oBegin();
            float f = (fDuration <= 0) ? 1 : t / fDuration;
            oApply((eEase == Ease.OutExpo) ? ((f >= 1) ? 1 : 1 - (float)Math.Pow(2, -10 * f)) : f * (2 - f));
        }
    }

    public sealed class Sequence : Tween
    {
        class Item { internal float fAt; internal Tween oTween; internal TweenCallback cb; internal bool bDone; }

        readonly List<Item> aItem = new List<Item>();
        float fEnd;

        public Sequence Append(Tween t)
        {
            DOTween.aTween.Remove(t);
            t.oOwner = this;
            aItem.Add(new Item { fAt = fEnd, oTween = t });
            fEnd += t.Duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            fEnd += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            aItem.Add(new Item { fAt = fEnd, cb = callback });
            return this;
        }

        internal override float Duration { get { return fEnd; } }

        internal override void Goto(float t)
        {
            int n = nVersion;
            foreach (Item o in aItem)
            {
                if (o.bDone || t < o.fAt) continue;
                if (o.cb != null)
                {
                    o.bDone = true;
                    Safe(o.cb);
                }
                else
                {
                    o.oTween.Goto(Math.Min(t - o.fAt, o.oTween.Duration));
                    if (t >= o.fAt + o.oTween.Duration)
                    {
                        o.bDone = true;
                        o.oTween.Safe(o.oTween.cbComplete);
                    }
                }
                if (n != nVersion || !bAlive) return;
            }
        }

        internal override void Rewind()
        {
            foreach (Item o in aItem) o.bDone = false;
        }

        internal override bool Acts(object o)
        {
            return aItem.Exists(i => i.oTween != null && i.oTween.Acts(o));
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> aTween = new List<Tween>();

        public static Sequence Sequence()
        {
            var s = new Sequence();
            aTween.Add(s);
            return s;
        }

        // Kills the tweens that act on this target, and the sequences that hold one.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in aTween.ToArray())
                if (t.Acts(targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in aTween.ToArray())
                if (t.bAlive && t.bPlaying) t.Update(dt);
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(object o, float d, Func<float> get, Action<float> set, float fEnd)
        {
            return new Tweener(o, d, () => { float f = get(); return t => set(f + (fEnd - f) * t); });
        }

        static Tweener To(object o, float d, Func<Vector3> get, Action<Vector3> set, Vector3 vEnd)
        {
            return new Tweener(o, d, () => { Vector3 v = get(); return t => set(v + (vEnd - v) * t); });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return To(target, duration, () => target.alpha, f => target.alpha = f, endValue);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return To(target, duration, () => target.color.a, f => { Color c = target.color; c.a = f; target.color = c; }, endValue);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return To(target, duration, () => target.volume, f => target.volume = f, endValue);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () => target.localPosition.x, f => target.localPosition = new Vector3(f, target.localPosition.y, target.localPosition.z), endValue);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () => target.localPosition.y, f => target.localPosition = new Vector3(target.localPosition.x, f, target.localPosition.z), endValue);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // Euler angles are interpolated straight from start to end here, so going from 0 to
            // 270 on z turns 270 degrees, while DOTween's default rotate mode takes the shortest
            // way, 90 degrees back.
            return To(target, duration, () => target.vEuler, v => target.vEuler = v, endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue));
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return To(target, duration, () => new Vector3(target.sizeDelta.x, target.sizeDelta.y, 0), v => target.sizeDelta = new Vector2(v.x, v.y), new Vector3(endValue.x, endValue.y, 0));
        }
    }
}
