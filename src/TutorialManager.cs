/*
 * Plays a repeating hint gesture on levels whose detail has a tutorial type: types 1 and 2 swipe a
 * finger across fixed fractions of the camera view, with type 2 also dropping marker sprites along
 * the line, and type 3 taps on the first destroy-type block. Control runs _StartFinger, then
 * _StartFingerTouch (finger slides in), then _StartTouch (the line follows endSimulate as it
 * tweens from _start to _end), then _WaitFinger, _EndFinger (fade-outs) and _EndTouch, which
 * removes the finger, line and markers and schedules _StartFinger again after 3 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

public class TutorialManager : MonoBehaviourExtension
{
	public GameObject finger;
	public GameObject touchPoint;
	public GameObject touchLine;
	public GameObject touchCirlce;
	public GameObject touchNot;
	/// <summary>
	/// HOTween animates this field by name in _StartTouch, so it stays public and must match the
	/// Prop string; it holds the current simulated end of the drag.
	/// </summary>
	[HideInInspector]
	public Vector3 endSimulate;
	private Vector3 _start;
	private Vector3 _end;
	private bool _isNot;
	/// <summary>
	/// Markers placed along the drag while _isNot is set, one per DISTANCE units; _EndTouch
	/// destroys and clears them.
	/// </summary>
	private List<Transform> _touchNot = new List<Transform>();
	private GameScreen.TouchDetail _touchDetail;
	private Transform _finger;
	private int _tutorialType;
	private GameObject _target;
	
	private float DISTANCE = 256f;
	
	private void OnStart()
	{
		var camview = Ref.levelCamera.view;
		var space = 64f;
		var level = Labels.GetLevelDetail(Ref.level.currentLevel);
		if (level != null && level.tutorial > 0)
		{
			_tutorialType = level.tutorial;
			switch (level.tutorial)
			{
			case 1:
				if (Reference.Get<PortailScreen>().isLandscape)
				{
					// Landscape example: for a view 1000 wide, the swipe runs from x 333 (width/3)
					// to x 625 (width/1.6), from 64 above the bottom edge to 64 below the top;
					// portrait swaps the roles of x and y.
					_start = new Vector3(camview.x + camview.width / 3f, camview.y + space, 0f);
					_end = new Vector3(camview.x + camview.width / 1.6f, camview.y + camview.height - space, 0f);
				}
				else
				{
					_start = new Vector3(camview.x + space, camview.y + camview.height / 3f, 0f);
					_end = new Vector3(camview.x + camview.width - space, camview.y + camview.height / 1.6f, 0f);
				}
				
				Invoke(() => _StartFinger(false), .2f);
				break;
				
			case 2:
				if (Reference.Get<PortailScreen>().isLandscape)
				{
					_start = new Vector3(camview.x + camview.width / 1.6f, camview.y + space, 0f);
					_end = new Vector3(camview.x + camview.width / 1.2f, camview.y + camview.height - space, 0f);
				}
				else
				{
					_start = new Vector3(camview.x + space, camview.y + camview.height / 1.6f, 0f);
					_end = new Vector3(camview.x + camview.width - space, camview.y + camview.height / 1.2f, 0f);
				}
				
				Invoke(() => _StartFinger(true), .2f);
				break;
				
			case 3:
				GapInvoke(() => GapInvoke(_Tutorial3));
				break;
			}
		}
	}
	
	private void _Tutorial3()
	{
		// If no DESTROY-type block exists, no finger is ever shown for type 3.
		var block = Enemy.enemyInsts.FirstOrDefault(p => p is QBlockEnemy && (p as QBlockEnemy).type == QBlockEnemy.Type.DESTROY) as QBlockEnemy;
		if (block != null)
		{
			_target = block.gameObject;
			_start = block.transform.position;
			// Start and end coincide, so the simulated drag is a tap in place.
			_end = _start;
			block.ForceClose();
			Invoke(() => _StartFinger(false), .2f);
		}
	}
	
	private void _StartFinger(bool isNot)
	{
		// && binds tighter than ||: types 1 and 2 need the grid over 99% filled, and type 3 needs
		// its target not destroyed. When this fails on a later cycle, nothing is scheduled again
		// and the loop stops.
		if ((_tutorialType == 1 || _tutorialType == 2) && Ref.gridLevel.fillFactor > .99f || _tutorialType == 3 && _target != null)
			_StartFingerTouch(isNot);
	}
	
	private void _StartFingerTouch(bool isNot)
	{
		// A single finger exists at a time; _EndTouch destroys it, and Unity then compares the
		// destroyed object as null, so the next cycle can spawn a new one.
		if (_finger == null)
		{
			_isNot = isNot;
			_finger = (Instantiate(this.finger, _start, Quaternion.identity) as GameObject).transform;
			HOTween.From(_finger.FindChild("Sprite").GetComponent<tk2dSprite>(), .5f, new TweenParms().Prop("color", Color.black.SetA(0)).AutoKill());
			// With the relative flag, From starts the sprite 100 units above its rest position and
			// slides it down over 1 s; its completion begins the drag.
			HOTween.From(_finger.FindChild("Sprite"), 1f, new TweenParms().AutoKill().OnComplete(_StartTouch).Ease(EaseType.Linear).Prop("localPosition", new Vector3(0, 100, 0), true));
			
			var tap = _finger.FindChild("Tap");
			// Type 3 activates the label below, so it fades in too.
			if (tap.gameObject.activeSelf || _tutorialType == 3)
			{
				var shadow = tap.GetComponent<tk2dTextMesh>();
				shadow.color = Color.black.SetA(0);
				var label = tap.FindChild ("Tap").GetComponent<tk2dTextMesh>();
				label.color = Color.white.SetA(0);
				
				HOTween.To(shadow, .5f, new TweenParms().Prop("color", Color.black).AutoKill());
				HOTween.To(label, .5f, new TweenParms().Prop("color", Color.white).AutoKill());
			}
			
			// Nếu là 3 thì hiện nó lên
			if (_finger != null && _tutorialType == 3)
				_finger.FindChild("Tap").gameObject.SetActive(true);
		}
	}
	
	private void _UpdateNot(Vector2 start, Vector2 end)
	{
		if (_isNot)
		{
			var v = end - start;
			// At most one marker is added per update. Example: once the line is 600 long (600/256
			// ≈ 2.34), the check passes at counts 0, 1 and 2, placing markers 128, 384 and 640
			// units from the start.
			if (v.magnitude / DISTANCE > _touchNot.Count)
			{
				var pos = start + v.normalized * (_touchNot.Count + .5f) * DISTANCE;
				var not = (Instantiate(touchNot, pos, Quaternion.identity) as GameObject).transform;
				not.GetComponent<tk2dSprite>().color = Color.white.SetA(0);
				var sprite = not.GetComponent<tk2dSprite>();
				
				// Each marker fades in over 0.5 s, and _NotComplete then holds it 1.5 s before a
				// 0.3 s fade-out; in parallel its scale yoyos up to 2x and back.
				HOTween.To(sprite, .5f, new TweenParms().AutoKill().Ease(EaseType.Linear).OnComplete(_NotComplete, sprite).Prop("color", Color.white));
				HOTween.To(sprite, 1f, new TweenParms().AutoKill().Loops(2, LoopType.Yoyo).Ease(EaseType.Linear).Prop("scale", Vector3.one * 2f));
				
				_touchNot.Add(not);
			}
		}
	}
	
	private void _NotComplete(TweenEvent e)
	{
		var sprite = e.parms[0] as tk2dSprite;
		HOTween.To(sprite, .3f, new TweenParms().AutoKill().Ease(EaseType.Linear).Prop("color", Color.white.SetA(0)).Delay(1.5f));
	}
	
	private void _StartTouch()
	{
		if (_touchDetail == null)
		{
			_touchDetail = new GameScreen.TouchDetail();
			_touchDetail.Init(touchPoint, touchLine, Labels.colorLines.First(p => p.Item1 == Labels.TypeLine.GRAY).Item2);
			_touchDetail.Move(_start, _start);
			endSimulate = _start;
			_AnimateTouchCircle(_start, Color.gray);
			_finger.FindChild("Sprite").GetComponent<tk2dSpriteAnimator>().SetFrame(1);
			
			// Each update moves the line end and finger to endSimulate and may add a marker; on
			// completion, _WaitFinger runs _EndFinger 1 s later.
			HOTween.To(this, 1f, 
				new TweenParms().
					AutoKill().
					OnUpdate(() => {
						_touchDetail.Move(endSimulate);
						_finger.position = endSimulate;
						_UpdateNot(_touchDetail.start, _touchDetail.end);
					}).
					Ease(EaseType.Linear).
					OnComplete(_WaitFinger).
					Prop("endSimulate", _end)
				);
		}
	}
	
	private void _WaitFinger()
	{
		Invoke(_EndFinger, 1f);
	}
	
	private void _EndFinger()
	{
		if (_finger != null)
		{
			HOTween.To(_finger.FindChild("Sprite").GetComponent<tk2dSprite>(), .5f, new TweenParms().Delay(.5f).Prop("color", Color.white.SetA(0)).AutoKill());
			HOTween.To(_finger.FindChild("Sprite"), 1f, new TweenParms().AutoKill().Ease(EaseType.Linear).Prop("localPosition", new Vector3(0, 100, 0), true));
			
			var tap = _finger.FindChild("Tap");
			if (tap.gameObject.activeSelf)
			{
				var shadow = tap.GetComponent<tk2dTextMesh>();
				shadow.color = Color.black;
				var label = tap.FindChild ("Tap").GetComponent<tk2dTextMesh>();
				label.color = Color.white;
				
				HOTween.To(shadow, .5f, new TweenParms().Delay(.5f).Prop("color", Color.black.SetA(0)).AutoKill());
				HOTween.To(label, .5f, new TweenParms().Delay(.5f).Prop("color", Color.white.SetA(0)).AutoKill());
			}
			
			_finger.FindChild("Sprite").GetComponent<tk2dSpriteAnimator>().SetFrame(0);
		}
		
		if (_touchDetail != null)
		{
			HOTween.To(_touchDetail.spriteEnd.GetComponent<tk2dBaseSprite>(), .5f, new TweenParms().Delay(1f).AutoKill().Prop("color", Color.white.SetA(0)));
			HOTween.To(_touchDetail.spriteLine.GetComponent<tk2dBaseSprite>(), .5f, new TweenParms().Delay(1f).AutoKill().Prop("color", Color.white.SetA(0)));
			HOTween.To(_touchDetail.spriteStart.GetComponent<tk2dBaseSprite>(), .5f, new TweenParms().Delay(1f).AutoKill().Prop("color", Color.white.SetA(0)));
		}
		
		// 1.5 s covers the line's fades (1 s delay plus 0.5 s) before _EndTouch destroys
		// everything.
		Invoke(_EndTouch, 1.5f);
	}
	
	private void _EndTouch()
	{
		// Scheduled before teardown; the next cycle reuses the same marker setting.
		Invoke(() => _StartFinger(_isNot), 3f);
		
		if (_touchDetail != null)
		{
			_touchDetail.Clear();
			_touchDetail = null;
		}
		
		if (_finger != null)
			Destroy(_finger.gameObject);
		
		if (_touchNot != null)
		{
			foreach (var p in _touchNot)
				Destroy(p.gameObject);
			
			_touchNot.Clear();
		}
	}
	
	private void _AnimateTouchCircle(Vector3 pos, Color color)
	{
		var touch = (Instantiate(touchCirlce, pos, Quaternion.identity) as GameObject).GetComponent<tk2dBaseSprite>();
		touch.color = color;
		// The circle doubles in size while fading to zero alpha over 0.5 s, and then its
		// GameObject, passed as the tween parameter, is destroyed.
		HOTween.To(
			touch, 
			.5f, 
			new TweenParms().
				Prop("scale", Vector3.one * 2f).
				Prop("color", touch.color.ZeroA()).
				AutoKill().
				OnComplete((x) => Destroy(x.parms[0] as GameObject), touch.gameObject));
	}
}
