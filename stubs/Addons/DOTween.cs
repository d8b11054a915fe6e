// Stand-in for the DOTween add-on (DG.Tweening): tweens, sequences, eases and the settings calls the
// scripts chain on them. Tweens play on the engine's frame loop, from the value their target has when
// they start to the end value over their duration.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { OutQuad, InExpo, OutExpo, OutBounce, InOutElastic }

	public abstract class Tween
	{
		internal object target;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal bool inSequence;

		// Moves the tween on by dt seconds; returns the time left over once it has completed, else -1.
		internal abstract float Advance(float dt);

		internal float Complete(float leftover)
		{
			TweenCallback callback = onComplete;
			onComplete = null;
			callback?.Invoke();
			return leftover;
		}
	}

	public sealed class Tweener : Tween
	{
		readonly float duration;
		readonly Action startup;
		readonly Action<float> apply;
		bool started;
		float elapsed;

		// startup reads the start value; apply sets the value for an eased progress (0 = start, 1 = end).
		internal Tweener(object target, float duration, Action startup, Action<float> apply)
		{
			this.target = target;
			this.duration = duration;
			this.startup = startup;
			this.apply = apply;
			DOTween.Add(this);
			// A zero duration applies the end value at once (its OnComplete still fires on the next frame).
			if (duration <= 0)
			{
				startup();
				apply(1);
			}
		}

		internal override float Advance(float dt)
		{
			if (!started)
			{
				started = true;
				startup();
			}
			elapsed += dt;
			if (elapsed < duration)
			{
				apply(Evaluate(ease, elapsed / duration));
				return -1;
			}
			apply(1);
			return Complete(elapsed - duration);
		}

		static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.InExpo:
					return t == 0 ? 0 : MathF.Pow(2, 10 * t - 10);
				case Ease.OutExpo:
					return 1 - MathF.Pow(2, -10 * t);
				case Ease.OutBounce:
					const float n = 7.5625f, d = 2.75f;
					if (t < 1 / d) return n * t * t;
					if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
					if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
					return n * (t -= 2.625f / d) * t + 0.984375f;
				case Ease.InOutElastic:
					float s = MathF.Sin((20 * t - 11.125f) * 2 * MathF.PI / 4.5f);
					return t < 0.5f ? -MathF.Pow(2, 20 * t - 10) * s / 2 : MathF.Pow(2, -20 * t + 10) * s / 2 + 1;
				default:
					return t * (2 - t);
			}
		}
	}

	// Plays its appended tweens one after the other.
	public sealed class Sequence : Tween
	{
		internal readonly List<Tween> tweens = new List<Tween>();
		int index;

		internal override float Advance(float dt)
		{
			for (; index < tweens.Count; index++)
			{
				dt = tweens[index].Advance(dt);
				if (dt < 0) return -1;
			}
			return Complete(dt);
		}
	}

	public static class DOTween
	{
		// A new sequence plays on its own, like every tween.
		public static Sequence Sequence()
		{
			Sequence sequence = new Sequence();
			Add(sequence);
			return sequence;
		}

		internal static void Add(Tween tween)
		{
			AddonFrameLoop.Add(() => Step(tween));
		}

		// One frame of a tween that plays on its own; false once it has ended.
		static bool Step(Tween tween)
		{
			// A tween whose target was destroyed is killed, and so is one handed to a sequence.
			return !(tween.inSequence || (tween.target is UnityEngine.Object o && o == null) || tween.Advance(Time.deltaTime) >= 0);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			tween.ease = ease;
			return tween;
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onComplete = action;
			return tween;
		}

		// The tween stops playing on its own and plays in the sequence after those appended before it.
		public static Sequence Append(this Sequence sequence, Tween tween)
		{
			tween.inSequence = true;
			sequence.tweens.Add(tween);
			return sequence;
		}
	}

	public static class TweenExtensions
	{
		// Tweens and sequences play from creation; Play only hands the tween back for chaining.
		public static T Play<T>(this T tween) where T : Tween
		{
			return tween;
		}
	}
}
