/*
 * Scrolls a clipped sprite downward in an endless loop while its alpha pulses, and clips it so
 * that it slides into and out of a vertical zone.
 */
using System;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween;

public class BonusAnimBlend : MonoBehaviour
{
	tk2dClippedSprite _sprite;
	Transform _transform;
	Tweener[] _tweens;

	float heightZone = 240f;
	float height = 60f;

	void Awake()
	{
		_sprite = GetComponent<tk2dClippedSprite>();
		_transform = transform;
		_tweens = new Tweener[2];
		float offsetTime = UnityEngine.Random.Range(0f, 1.5f);

		// The start y is 300 / 2 - 20 = 130, and the tween ends at -170, so each loop travels 300
		// units.
		_transform.localPosition = new Vector3(0, (height + heightZone) / 2 - 20, 0);

		_tweens[ 0 ] = HOTween.To(_transform, 1.8f + UnityEngine.Random.Range(0f, 0.5f), 
			new TweenParms().Prop("localPosition", new Vector3(0, - (height + heightZone) / 2 - 20, 0)).Loops(-1, LoopType.Restart).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.Linear).Delay(offsetTime).OnUpdate(_UpdateTween));

		// The alpha tween runs from 0 to 0.3 and back, with the same random delay as the movement.
		_sprite.color = Color.white.SetA(0f);
		_tweens[ 1 ] = HOTween.To(_sprite, 1f,
			new TweenParms().Prop("color", Color.white.SetA(0.3f)).Loops(-1, LoopType.Yoyo).UpdateType(UpdateType.TimeScaleIndependentUpdate).Delay(offsetTime).Ease(EaseType.EaseInOutBounce));
	}

	void _UpdateTween()
	{
		// bottomP rises from 0 to 1 over the first 60 units below 130, and topP falls from 1 to 0
		// over the last 60 units above -170.
		float bottomP = Mathf.Clamp01( ((height + heightZone) / 2 - 20 - _transform.localPosition.y) / height );
		
		float topP = Mathf.Clamp01( - (((- height - heightZone) / 2 - 20 - _transform.localPosition.y) / height) );
		_sprite.ClipRect = new Rect(0, 1f - topP, 1, bottomP);
	}

	void OnEnable()
	{
		if (_tweens != null)
		{
			foreach (Tweener tween in _tweens)
			{
				if (tween != null)
				{
					tween.Play();
				}
			}
		}
	}

	void OnDisable()
	{
		if (_tweens != null)
		{
			foreach (Tweener tween in _tweens)
			{
				if (tween != null)
				{
					tween.Pause();
				}
			}
		}
	}
}
