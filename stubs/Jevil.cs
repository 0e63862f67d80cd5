// Stand-in for Jevil, the helper mod the map mod uses for the player and for tweens: only the
// members the mod and its host call. Tweens are stepped once a frame by UnityEngine.Engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jevil
{
	public static class Instances
	{
		/// <summary>The player's body; the game sets it when the player spawns.</summary>
		public static GameObject Player_PhysBody { get; set; }
	}
}

namespace Jevil.Tweening
{
	public class ScaleTween
	{
		internal static readonly List<ScaleTween> running = new List<ScaleTween>();
		private readonly Transform target;
		private readonly Vector3 from, to;
		private readonly float duration;
		private float elapsed;
		private Action finished;

		internal ScaleTween(Transform target, Vector3 to, float duration)
		{
			this.target = target;
			from = target.localScale;
			this.to = to;
			this.duration = duration;
			running.Add(this);
		}

		public ScaleTween RunOnFinish(Action action)
		{
			finished += action;
			return this;
		}

		internal static void Step()
		{
			foreach (var tween in running.ToList())
			{
				if (tween.target == null)
				{
					running.Remove(tween);
					continue;
				}
				tween.elapsed += Engine.deltaTime;
				tween.target.localScale = Vector3.Lerp(tween.from, tween.to, tween.elapsed / tween.duration);
				if (tween.elapsed < tween.duration) continue;
				running.Remove(tween);
				tween.finished?.Invoke();
			}
		}
	}

	public static class TweenExtensions
	{
		/// <summary>Moves the local scale to the given one over duration seconds.</summary>
		public static ScaleTween TweenLocalScale(this Transform transform, Vector3 scale, float duration) => new ScaleTween(transform, scale, duration);
	}
}
