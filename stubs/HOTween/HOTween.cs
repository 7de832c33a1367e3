// Stand-in for the HOTween tween library: the static entry points and the hidden runner that drives tweens.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		internal static readonly List<Tweener> tweens = new List<Tweener>();
		static HOTweenRunner _runner;

		public static Tweener To(object target, float duration, TweenParms parms) { return Add(target, duration, parms, false); }

		public static Tweener From(object target, float duration, TweenParms parms) { return Add(target, duration, parms, true); }

		public static void Kill(object target)
		{
			foreach (Tweener t in GetTweenersByTarget(target, false)) t.Kill();
		}

		// Delayed tweens count as tweening; paused or finished ones do not.
		public static bool IsTweening(object target) { return tweens.Exists(t => t.target == target && !t.isPaused); }

		public static bool IsLinkedTo(object target) { return tweens.Exists(t => t.target == target); }

		public static List<Tweener> GetTweenersByTarget(object target, bool includeNestedTweens) { return tweens.FindAll(t => t.target == target); }

		static Tweener Add(object target, float duration, TweenParms parms, bool isFrom)
		{
			// The runner lives on a DontDestroyOnLoad object; once the host has destroyed it, the old tweens go with it.
			if (_runner == null)
			{
				tweens.Clear();
				GameObject go = new GameObject("HOTween");
				Object.DontDestroyOnLoad(go);
				_runner = go.AddComponent<HOTweenRunner>();
			}
			Tweener tweener = new Tweener(target, duration, parms, isFrom);
			tweens.Add(tweener);
			return tweener;
		}
	}

	internal class HOTweenRunner : MonoBehaviour
	{
		// FixedUpdate tweens step here too, on the scaled clock.
		void Update()
		{
			foreach (Tweener t in HOTween.tweens.ToArray())
				t.Step(t.parms.updateType == UpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
		}
	}
}
