// Stand-in for the HOTween tween library: a running tween, its callback event and its animated members.
using System;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener
	{
		internal readonly object target;
		internal readonly TweenParms parms;
		float _duration, _delayLeft;
		bool _isStarted, _isBackwards, _isKilled;

		public bool isPaused { get; private set; }
		// Time played so far over all loops, delay excluded.
		public float fullElapsed { get; private set; }
		public float fullDuration { get { return parms.loops < 0 ? float.PositiveInfinity : _duration * parms.loops; } }

		internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
		{
			this.target = target;
			this.parms = parms;
			_duration = duration;
			_delayLeft = parms.delay;
			isPaused = parms.isPaused;
			// From shows its start value at once; To reads its start values when the delay is over.
			if (isFrom) Startup(true);
		}

		public void Play() { isPaused = false; }

		public void Pause() { isPaused = true; }

		public void PlayForward() { _isBackwards = false; isPaused = false; }

		public void PlayBackwards() { _isBackwards = true; isPaused = false; }

		public void Kill()
		{
			_isKilled = true;
			HOTween.tweens.Remove(this);
		}

		void Startup(bool isFrom)
		{
			_isStarted = true;
			float distance = 0;
			foreach (PropTween p in parms.props) distance = Math.Max(distance, p.Startup(target, isFrom));
			// A speed-based tween was given units (or degrees) per second.
			if (parms.isSpeedBased) _duration = distance / _duration;
		}

		internal void Step(float dt)
		{
			if (_isKilled) return;
			// A target the engine has destroyed ends its tweens silently.
			UnityEngine.Object o = target as UnityEngine.Object;
			if (!ReferenceEquals(o, null) && (o == null || o is Component && ((Component)o).gameObject == null))
			{
				Kill();
				return;
			}
			if (isPaused) return;
			if (_delayLeft > 0)
			{
				_delayLeft -= dt;
				if (_delayLeft > 0) return;
				dt = -_delayLeft;
				_delayLeft = 0;
			}
			if (!_isStarted) Startup(false);

			fullElapsed = Math.Min(Math.Max(fullElapsed + (_isBackwards ? -dt : dt), 0), fullDuration);
			Apply();
			bool isEnd = _isBackwards ? fullElapsed <= 0 : fullElapsed >= fullDuration;
			if (isEnd)
			{
				// Kept tweens wait paused at the end (or, played backwards, at the start).
				isPaused = true;
				if (!_isBackwards && parms.isAutoKill) Kill();
			}
			if (parms.onUpdate != null) parms.onUpdate();
			if (parms.onUpdateWParms != null) parms.onUpdateWParms(new TweenEvent(this, parms.onUpdateParms));
			if (!isEnd || _isBackwards) return;
			if (parms.onComplete != null) parms.onComplete();
			if (parms.onCompleteWParms != null) parms.onCompleteWParms(new TweenEvent(this, parms.onCompleteParms));
		}

		void Apply()
		{
			int loop;
			float t;
			if (parms.loops > 0 && fullElapsed >= fullDuration)
			{
				loop = parms.loops - 1;
				t = 1;
			}
			else
			{
				loop = (int)(fullElapsed / _duration);
				t = fullElapsed / _duration - loop;
			}
			bool isOdd = loop % 2 == 1;
			float p = isOdd && parms.loopType == LoopType.Yoyo ? Ease(parms.easeType, 1 - t)
				: isOdd && parms.loopType == LoopType.YoyoInverse ? 1 - Ease(parms.easeType, t)
				: Ease(parms.easeType, t);
			foreach (PropTween prop in parms.props) prop.Apply(target, p);
		}

		static float Ease(EaseType e, float t)
		{
			const float c1 = 1.70158f, c2 = c1 * 1.525f;
			double h = Math.PI / 2, u = t - 1;
			switch (e)
			{
				case EaseType.EaseInSine: return (float)(1 - Math.Cos(t * h));
				case EaseType.EaseOutSine: return (float)Math.Sin(t * h);
				case EaseType.EaseInOutSine: return (float)(1 - Math.Cos(t * Math.PI)) / 2;
				case EaseType.EaseInQuad: return t * t;
				case EaseType.EaseInCubic: return t * t * t;
				case EaseType.EaseOutCubic: return (float)(1 + u * u * u);
				case EaseType.EaseOutQuart: return (float)(1 - u * u * u * u);
				case EaseType.EaseInQuint: return t * t * t * t * t;
				case EaseType.EaseOutQuint: return (float)(1 + u * u * u * u * u);
				case EaseType.EaseInCirc: return (float)(1 - Math.Sqrt(1 - t * t));
				case EaseType.EaseOutCirc: return (float)Math.Sqrt(1 - u * u);
				case EaseType.EaseInBack: return t * t * ((c1 + 1) * t - c1);
				case EaseType.EaseOutBack: return (float)(1 + u * u * ((c1 + 1) * u + c1));
				case EaseType.EaseInOutBack:
					return t < 0.5f ? 2 * t * t * ((c2 + 1) * 2 * t - c2) : (float)(1 + 2 * u * u * ((c2 + 1) * 2 * u + c2));
				case EaseType.EaseInOutBounce: return t < 0.5f ? (1 - Bounce(1 - 2 * t)) / 2 : (1 + Bounce(2 * t - 1)) / 2;
				default: return t;
			}
		}

		static float Bounce(float t)
		{
			const float n = 7.5625f, d = 2.75f;
			if (t < 1 / d) return n * t * t;
			if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
			if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
			return n * (t -= 2.625f / d) * t + 0.984375f;
		}
	}

	public class TweenEvent
	{
		public readonly Tweener tween;
		public readonly object[] parms;

		internal TweenEvent(Tweener tween, object[] parms)
		{
			this.tween = tween;
			this.parms = parms;
		}
	}

	// One animated member (public instance property or field) of float, Vector3, Color or Quaternion type.
	// A Quaternion member is animated through its Euler angles, so relative (0,0,-360) spins a full turn.
	internal class PropTween
	{
		readonly string _name;
		readonly object _value;
		readonly bool _isRelative;
		PropertyInfo _property;
		FieldInfo _field;
		bool _isEuler;
		object _start, _end;

		internal PropTween(string name, object value, bool isRelative)
		{
			_name = name;
			_value = value;
			_isRelative = isRelative;
		}

		// Reads the current value, fixes both ends and returns the distance between them.
		internal float Startup(object target, bool isFrom)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			for (Type type = target.GetType(); _property == null && _field == null; type = type.BaseType)
			{
				_property = type.GetProperty(_name, flags);
				_field = type.GetField(_name, flags);
			}
			object current = _property != null ? _property.GetValue(target, null) : _field.GetValue(target);
			object value = _value is Vector2 ? (Vector3)(Vector2)_value : _value;
			if (current is float) value = Convert.ToSingle(value);
			_isEuler = current is Quaternion;
			if (_isEuler)
			{
				current = ((Quaternion)current).eulerAngles;
				if (value is Quaternion)
				{
					Vector3 e = ((Quaternion)value).eulerAngles;
					// An absolute rotation goes the short way round.
					value = _isRelative ? e : new Vector3(DeltaAngle(((Vector3)current).x, e.x), DeltaAngle(((Vector3)current).y, e.y), DeltaAngle(((Vector3)current).z, e.z)) + (Vector3)current;
				}
			}
			object other = _isRelative ? Add(current, value) : value;
			_start = isFrom ? other : current;
			_end = isFrom ? current : other;
			if (isFrom) Apply(target, 0);
			return current is float ? Math.Abs((float)_end - (float)_start) : current is Vector3 ? ((Vector3)_end - (Vector3)_start).magnitude : 0;
		}

		internal void Apply(object target, float p)
		{
			object v;
			// Members of any other type, such as Vector2, int, Rect or string, are not supported
			// here, though HOTween has plug-ins for them.
			if (_start is float) v = (float)_start + ((float)_end - (float)_start) * p;
			else if (_start is Color) v = (Color)_start + ((Color)_end - (Color)_start) * p;
			else v = (Vector3)_start + ((Vector3)_end - (Vector3)_start) * p;
			if (_isEuler) v = Quaternion.Euler((Vector3)v);
			if (_property != null) _property.SetValue(target, v, null);
			else _field.SetValue(target, v);
		}

		static object Add(object a, object b)
		{
			if (a is float) return (float)a + (float)b;
			if (a is Color) return (Color)a + (Color)b;
			return (Vector3)a + (Vector3)b;
		}

		static float DeltaAngle(float from, float to)
		{
			float d = (to - from) % 360;
			return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
		}
	}
}
