// Stand-in for the HOTween tween library: tween settings, built by chained calls that mutate and return this.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	// EaseOutQuart is the library's default ease for tweens that set none.
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseInQuad, EaseInCubic, EaseOutCubic, EaseOutQuart, EaseInQuint, EaseOutQuint, EaseInCirc, EaseOutCirc, EaseInBack, EaseOutBack, EaseInOutBack, EaseInOutBounce }

	public enum LoopType { Restart, Yoyo, YoyoInverse }

	public enum UpdateType { Update, TimeScaleIndependentUpdate, FixedUpdate }

	public class TweenParms
	{
		internal readonly List<PropTween> props = new List<PropTween>();
		internal EaseType easeType = EaseType.EaseOutQuart;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal bool isAutoKill = true, isSpeedBased, isPaused;
		internal UpdateType updateType;
		internal TweenDelegate.TweenCallback onComplete, onUpdate;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms, onUpdateWParms;
		internal object[] onCompleteParms, onUpdateParms;

		public TweenParms Prop(string propName, object endVal, bool isRelative = false)
		{
			props.Add(new PropTween(propName, endVal, isRelative));
			return this;
		}

		public TweenParms Ease(EaseType easeType) { this.easeType = easeType; return this; }

		public TweenParms Delay(float delay) { this.delay = delay; return this; }

		// Any negative count loops for ever.
		public TweenParms Loops(int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }

		public TweenParms AutoKill(bool active = true) { isAutoKill = active; return this; }

		public TweenParms UpdateType(UpdateType updateType) { this.updateType = updateType; return this; }

		public TweenParms SpeedBased() { isSpeedBased = true; return this; }

		public TweenParms Pause() { isPaused = true; return this; }

		public TweenParms OnComplete(TweenDelegate.TweenCallback function) { onComplete = function; return this; }

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms function, params object[] funcParms)
		{
			onCompleteWParms = function;
			onCompleteParms = funcParms;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback function) { onUpdate = function; return this; }

		public TweenParms OnUpdate(TweenDelegate.TweenCallbackWParms function, params object[] funcParms)
		{
			onUpdateWParms = function;
			onUpdateParms = funcParms;
			return this;
		}
	}
}
