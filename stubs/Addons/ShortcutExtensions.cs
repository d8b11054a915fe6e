// Stand-in for DOTween's shortcut calls (DG.Tweening: transform scale/rotate/punch, the UI module's
// DOColor, the TextMesh Pro module's DOFade): each makes a tween on its target.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			Vector3 from = Vector3.zero, to = new Vector3(endValue, endValue, endValue);
			return new Tweener(target, duration, () => from = target.localScale, t => target.localScale = Lerp(from, to, t));
		}

		// Turns to the end angles by the shortest way round on each axis.
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero, by = Vector3.zero;
			return new Tweener(target, duration, () =>
			{
				from = target.eulerAngles;
				by = new Vector3(DeltaAngle(from.x, endValue.x), DeltaAngle(from.y, endValue.y), DeltaAngle(from.z, endValue.z));
			}, t => target.eulerAngles = new Vector3(from.x + by.x * t, from.y + by.y * t, from.z + by.z * t));
		}

		// Swings the scale out by punch and back, vibrato times, each swing smaller, ending at the start
		// scale; elasticity (0 to 1) is how far a swing goes back past the start.
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
		{
			Vector3 from = Vector3.zero;
			return new Tweener(target, duration, () => from = target.localScale, t =>
			{
				float swing = MathF.Sin(t * MathF.PI * vibrato) * (1 - t);
				if (swing < 0) swing *= elasticity;
				target.localScale = new Vector3(from.x + punch.x * swing, from.y + punch.y * swing, from.z + punch.z * swing);
			});
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			Color from = default;
			return new Tweener(target, duration, () => from = target.color, t => target.color = Color.Lerp(from, endValue, t));
		}

		public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
		{
			float from = 0;
			return new Tweener(target, duration, () => from = target.color.a, t =>
			{
				Color color = target.color;
				color.a = Lerp(from, endValue, t);
				target.color = color;
			});
		}

		static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
		}

		static float DeltaAngle(float from, float to)
		{
			float delta = (to - from) % 360;
			if (delta > 180) delta -= 360;
			if (delta < -180) delta += 360;
			return delta;
		}
	}
}
