/*
 * Shows the level-failed overlay and plays its animations. Show instantiates the screen prefab and
 * refreshes its anchors and stretchers. _ShowI then fades in a black background, flies the menu
 * buttons up into place and starts one of four randomly chosen mini animations. _Update advances
 * whichever animation _indexAnimate selects; animation 3 is a playable runner in which holding a
 * touch raises the character and touching the Life pickup calls _GetLife. That path leads to
 * _StartHide, which throws the overlay's elements outward and covers the view with pooled pixels;
 * _DestroyI calls Ref.level.ReverseFailScreen once the last pixel is despawned. Every tween
 * ignores the time scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

public class FailSubScreen : UISubScreen
{
	/// <summary>
	/// The overlay's "Background" sprite, faded to black in _ShowI and enlarged when the
	/// locked-next panel is shown.
	/// </summary>
	private tk2dBaseSprite _background;
	/// <summary>
	/// Seconds of runner play, accumulated in _distanceLife, after which _Animate_Block_Put places
	/// the Life pickup instead of a plain block.
	/// </summary>
	private float DISTANCE_TO_LIFE = 5;
	
	/// <summary>
	/// Set by the falling-block tween in animation 1; until then _Update does not grow the blood
	/// sprites.
	/// </summary>
	private bool _completeStep = false;
	/// <summary>
	/// True once the Life pickup has been placed; from then on _Update scrolls and tests it, and no
	/// further blocks are scheduled.
	/// </summary>
	private bool _isLifeSpawn = false;
	private float _distanceLife = 0;
	/// <summary>
	/// Number of cover pixels still moving from _StartHide; _DestroyI calls ReverseFailScreen when
	/// it drops to zero or below.
	/// </summary>
	private int _counterBackground = 0;
	
	/// <summary>
	/// Selects the _Update branch; -1 means no per-frame animation, and it is set that way on Hide
	/// and when animation 0 finishes.
	/// </summary>
	private int _indexAnimate = -1;
	/// <summary>
	/// Runner speed multiplier for animation 3. It grows by 0.2 per second while positive; -1 marks
	/// the run as over (collision or life taken) and stops both _Update and block spawning.
	/// </summary>
	private float _speedFactor = 1;
	
	/// <summary>
	/// Records whether the next button was shown; _Step0_Complete uses it to choose one or two
	/// particle bursts.
	/// </summary>
	private bool _isButton3 = false;
	
	/// <summary>
	/// Prefab for the particles in _Emit and, through Ref.pool, for the cover pixels; it must carry
	/// a tk2dBaseSprite.
	/// </summary>
	public GameObject pixel;
	public GameObject prefabBlock;
	
	/// <summary>
	/// Destroys the instantiated overlay, stops per-frame animation and hands input and the level
	/// objects back to the game screen.
	/// </summary>
	public override void Hide()
	{
		if(_screen != null)
		{
			GameObject.Destroy(_screen.gameObject);
		}
		
		_indexAnimate = -1;
		Reference.Get<GameScreen>().isLock = false;
		Reference.Get<LevelObjects>().Show();
	}
	
	/// <summary>
	/// Order matters: GameScreen is locked first, and the anchor points and stretch components are
	/// refreshed before _ShowI reads CenterPoint and DownPoint to place the buttons.
	/// </summary>
	public override void Show()
	{
		Ref.sound.PlaySfx("Fail", 0.6f);
		
		// Resets the base class timing state, as OnApplicationPause also does.
		ClearDeltaTime();
		
		Reference.Get<GameScreen>().isLock = true;
		
		_screen = (Instantiate(screen) as GameObject).transform;
		_screen.parent = transform;
		_screen.localPosition = Vector3.zero;
		_screen.localRotation = Quaternion.identity;
		
		_screen.GetComponentInChildren<DownPoint>().Refresh();
		_screen.GetComponentInChildren<UpPoint>().Refresh();
		_screen.GetComponentInChildren<LeftPoint>().Refresh();
		_screen.GetComponentInChildren<RightPoint>().Refresh();
		_screen.GetComponentInChildren<CenterPoint>().Refresh();
		
		foreach(UIStretchHorizont t in _screen.GetComponentsInChildren<UIStretchHorizont>())
		{
			t.Refresh();
		}
		
		foreach(UIStretch t in _screen.GetComponentsInChildren<UIStretch>())
		{
			t.Refresh();
		}
		_ShowI();
	}
	
	private void _ShowI()
	{
		float time = 0.8f;
		
		// The level objects are hidden only after 0.8 s, when the background fade has reached full
		// black.
		Invoke(()=>
		{
			Reference.Get<LevelObjects>().Hide();
		}, time);
		
		_background = _screen.FindChild("Background").GetComponent<tk2dBaseSprite>();
		_background.color = new Color(0, 0, 0, 0);
		HOTween.To(_background, time, new TweenParms().Prop("color", new Color(0, 0, 0, 1))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseOutCubic));
		
		Vector3 center = _screen.FindChild("CenterPoint").localPosition;
		Vector3 down = _screen.FindChild("DownPoint").localPosition;
		
		Transform button1 = _screen.FindChild("BackMenu2Button").transform;
		Transform button2 = _screen.FindChild("RestartLevel2Button").transform;
		Transform button3 = _screen.FindChild("NextButton").transform;
		
		Transform backgroundUp = _screen.FindChild("BackgroundUp").transform;
		Transform backgroundDown = _screen.FindChild("BackgroundDown").transform;
		
		float space = 80;
		// The next button is offered only when the app may load the next game and either the
		// current level is below the completed level, or it equals it while being an end barrier
		// that matches nextLevelCompleteBarrier.
		bool isButton3 = AppManager.isCanLoadNextGame() && 
			(Ref.level.currentLevel < Ref.storage.levelComplete || 
				(Ref.level.currentLevel == Ref.storage.levelComplete && 
					Labels.IsEndBarrier(Ref.level.currentLevel) &&
					Ref.storage.nextLevelCompleteBarrier == Ref.level.currentLevel));
		
		if(isButton3)
		{
			// With space 80, button3 starts at DownPoint + (320, -320) and rises to CenterPoint +
			// (160, -300). The 1 passed to OnComplete is the sideways direction used later in
			// _Step0_Complete.
			button3.transform.localPosition = down + new Vector3(space, -space, 0) * 4;
			HOTween.To(button3.transform, time, new TweenParms().Prop("localPosition", center + new Vector3(space * 2, 0, 0) + new Vector3(0, -300, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.OnComplete(_Step0_Complete, button3.transform, 1f)
				.Ease(EaseType.EaseInCubic));
			int nextLevel = Ref.level.currentLevel+1;
			// Locked case: the current level ends a barrier that is not a location end, and the
			// stars collected through the next level are below its requirement. Only Lock2Button
			// stays active, showing have/need stars and the unlock price.
			if(Labels.IsEndBarrier(Ref.level.currentLevel) && !Labels.IsEndLocation(Ref.level.currentLevel) && 
				Ref.storage.GetTotalStarOneToLevel(nextLevel) < Labels.GetBarrierNeedStar(nextLevel))
			{
				button3.FindChild("Unlock2Button").gameObject.SetActive(false);
				button3.FindChild("BuyMore2Button").gameObject.SetActive(false);
				
				Transform scoreCounter = button3.FindChild("Lock2Button/ScoreCounter");
				
				scoreCounter.FindChild("Text").GetComponent<TextMesh>().text =
					Ref.storage.GetTotalStarOneToLevel(nextLevel) + "/" + Labels.GetBarrierNeedStar(nextLevel);
				
				// Shifts the counter left by half its sprite width so the text sits centered on
				// its parent.
				scoreCounter.localPosition = scoreCounter.localPosition.SetX(-Utils.GetSpriteBound(scoreCounter).size.x / 2);
				
				TextMesh priceLabel = scoreCounter.FindChild("CrystalCounter/Text").GetComponent<TextMesh>();
				priceLabel.text = Labels.ITEM_COST_UNLOCK_BARRIER.ToString();
				
				// The locked panel has the extra counter, so the background is stretched to a Y
				// scale of 28 and lowered by 90 units.
				_background.scale = _background.scale.SetY(28);
				_background.transform.localPosition += new Vector3(0, -90, 0);
			}
			else if(Labels.IsLevelBuy(nextLevel))
			{
				// When Labels.IsLevelBuy(nextLevel) is true, only Unlock2Button remains; the last
				// branch keeps only BuyMore2Button.
				button3.FindChild("Lock2Button").gameObject.SetActive(false);
				button3.FindChild("BuyMore2Button").gameObject.SetActive(false);
			}
			else
			{
				button3.FindChild("Unlock2Button").gameObject.SetActive(false);
				button3.FindChild("Lock2Button").gameObject.SetActive(false);
			}
			
			_isButton3 = true;
		}
		else
		{
			button3.gameObject.SetActive(false);
			_isButton3 = false;
		}

		// Without the next button, the other two shift right by 80, so button1 lands at
		// CenterPoint + (-80, -300) and button2 at (80, -300), centering the pair.
		Vector3 movePosition = Vector3.zero;
		if(!isButton3)
		{
			movePosition = new Vector3(space, 0, 0);
		}
		
		
		button1.transform.localPosition = down + new Vector3(-space, -space, 0) * 4 + movePosition;
		HOTween.To(button1.transform, time, new TweenParms().Prop("localPosition", center - new Vector3(space * 2, 0, 0) + new Vector3(0, -300, 0) + movePosition)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.OnComplete(_Step0_Complete, button1.transform, -1f)
			.Ease(EaseType.EaseInCubic));
		
		button2.transform.localPosition = down + new Vector3(0, -space, 0) * 4 + movePosition;
		HOTween.To(button2.transform, time, new TweenParms().Prop("localPosition", center + new Vector3(0, 0, 0) + new Vector3(0, -300, 0) + movePosition)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.OnComplete(_Step0_Complete, button2.transform, 0f)
			.Ease(EaseType.EaseInCubic));
		
		
		// Both edge strips take the level color and, because this uses From, slide in from 256
		// units beyond their prefab positions.
		backgroundUp.GetComponent<tk2dBaseSprite>().color = Ref.level.levelColor;
		HOTween.From(backgroundUp, time, new TweenParms().Prop("localPosition", backgroundUp.localPosition + new Vector3(0, 256, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseInOutSine));
		
		backgroundDown.GetComponent<tk2dBaseSprite>().color = Ref.level.levelColor;
		HOTween.From(backgroundDown, time, new TweenParms().Prop("localPosition", backgroundDown.localPosition - new Vector3(0, 256, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseInOutSine));
		
		// Resets the per-showing animation state before the random pick; Random.Range with int
		// bounds returns 0 to 3.
		_indexAnimate = -1;
		_completeStep = false;
		_isLifeSpawn = false;
		
		_distanceLife = 0;
		_speedFactor = 1;
		
		_Animate(UnityEngine.Random.Range(0, 4));	
	}

	/// <summary>
	/// Maps button ids to GameScreen handlers. Each variant of the Next panel has its own id, and
	/// unknown ids fall through with no effect.
	/// </summary>
	protected override void _OnButtonClick(string id)
	{
		switch(id)
		{
		case "BackMenu2":
			Reference.Get<GameScreen>().OnBackButtonClick();
			break;
		
		case "Unlock2":
			Reference.Get<GameScreen>().OnNextButtonClick();
			break;
			
		case "Lock2":
			Reference.Get<GameScreen>().OnLockNextButtonClick();
			break;
			
		case "BuyMore2":
			Reference.Get<GameScreen>().OnNextBuyButtonClick();
			break;
			
		case "RestartLevel2":
			Reference.Get<GameScreen>().OnRestartButtonClick();
			break;
		}
	}
	
	/// <summary>
	/// Runs once per rising button when its tween ends. With the next button present that is three
	/// calls, each emitting two 4-particle bursts; otherwise it is two calls with one burst each.
	/// The button then drifts up 100 and sideways by 30 times its direction factor before its idle
	/// bob starts.
	/// </summary>
	private void _Step0_Complete(TweenEvent tweener)
	{
		float time = 0.8f;

		Transform target = tweener.parms[0] as Transform;
		float directionFactor = (float)tweener.parms[1];

		Vector3 centerPosition = _screen.FindChild("CenterPoint").localPosition;
		if(_isButton3)
		{
			_Emit(centerPosition + new Vector3(-80, -200, 0), _screen);
			_Emit(centerPosition + new Vector3( 80, -200, 0), _screen);
		}
		else
		{
			_Emit(centerPosition + new Vector3(0, -200, 0), _screen);
		}
		
		HOTween.To(target, time, new TweenParms().Prop("localPosition", target.localPosition + new Vector3(30 * directionFactor, 100, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.OnComplete(_Step1_Complete, target)
			.Ease(EaseType.EaseOutSine));
	}
	
	private void _Step1_Complete(TweenEvent tweener)
	{
		Transform target = tweener.parms[0] as Transform;
		
		// Bobs 10 units up and back forever, with a random half-period of 1 to 2 s so the buttons
		// drift out of step; _StartHide kills these tweens.
		HOTween.To(target, UnityEngine.Random.value + 1, new TweenParms().Prop("localPosition", target.localPosition + new Vector3(0, 10, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Loops(-1, LoopType.Yoyo)
			.Ease(EaseType.EaseInOutSine));
	}
	
	private void _Emit(Vector3 position, Transform parent)
	{
		// Particles start gray and fade to the same gray with zero alpha.
		Color color = Color.gray;
		Color cl = Color.gray.ZeroA();
		cl.a = 0;
		
		int count = 4;
		Vector3 p = position;
		
		for(int i = 0; i < count; i++)
		{
			// Each of the four particles is parented to the overlay and offset vertically by a
			// random whole number from -40 to 39.
			GameObject particle = Instantiate(pixel) as GameObject;
			particle.transform.parent = parent;
			particle.transform.localPosition = p + new Vector3(0, UnityEngine.Random.Range(-40, 40), 0);
			
			// Each particle lives between 1.1 and 2.2 seconds, flies either up or down by 100 to
			// 700, and is destroyed once faded out.
			float delaytime = (UnityEngine.Random.value + 1) * 1.1f;
			float dir = UnityEngine.Random.value > 0.5f ? 1 : -1;
			
			HOTween.To(particle.transform, delaytime, new TweenParms().Prop("localPosition", 
					particle.transform.localPosition + new Vector3(UnityEngine.Random.Range(-50f, 50f), UnityEngine.Random.Range(100f, 700f) * dir, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Ease(EaseType.EaseOutSine));
			
			tk2dBaseSprite s = particle.GetComponent<tk2dBaseSprite>();
			s.color = color;
			s.scale = Vector3.one * 2;
			
			// Destroying the particle in the fade's OnComplete ties its lifetime to the fade,
			// which runs as long as its movement.
			HOTween.To(s, delaytime, new TweenParms().Prop("color", cl)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Ease(EaseType.EaseOutSine)
				.OnComplete(() => Destroy(particle)));
		}
	}

	/// <summary>
	/// Activates one of the Animate0 to Animate3 children by disabling the others, lowers it by 100
	/// units and places its actors relative to the anchor points. Tweens and _Update then drive the
	/// ongoing motion.
	/// </summary>
	private void _Animate(int index)
	{
		_indexAnimate = index;
		
		// The disabling loop stops at the first missing AnimateN child, leaving any later children
		// as they are.
		for(int i = 0; i < 4; i++)
		{
			if(index != i)
			{
				Transform removeScreen = _screen.FindChild("Animate"+i);
				if(removeScreen != null)
				{
					removeScreen.gameObject.SetActive(false);
				}
				else
				{
					break;
				}
			}
		}
		
		Vector3 centerPosition = _screen.FindChild("CenterPoint").localPosition;
		Vector3 leftPosition = _screen.FindChild("LeftPoint").localPosition;
		Vector3 upPosition = _screen.FindChild("UpPoint").localPosition;
		Vector3 rightPosition = _screen.FindChild("RightPoint").localPosition;
		
		Transform screen = _screen.FindChild("Animate"+index).transform;
		screen.localPosition += new Vector3(0, -100, 0);
		
		switch(_indexAnimate)
		{
		// Animation 0: after 1 s the character walks right from 180 left of LeftPoint to
		// CenterPoint.x + 200. SpeedBased turns the 300 into a speed of 300 units per second.
		case 0:
			float speedAnimate = 300;
			Transform packman = screen.FindChild("Packman");
			packman.GetComponent<tk2dSpriteAnimator>().Play();
			packman.transform.localPosition = new Vector3(leftPosition.x - 180, centerPosition.y + 220, 0);
			
			HOTween.To(packman, speedAnimate, new TweenParms().Prop("localPosition", centerPosition + new Vector3(200, 220, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Delay(1)
				.SpeedBased()
				.Ease(EaseType.Linear));
			
			// Places dots at CenterPoint.x - 200, -100, 0 and +100. _Update hides each one as the
			// character passes it, and reaching Point3 ends the walk.
			for(int i = 0; i < 4; i++)
			{
				Transform point = screen.FindChild("Point"+i);
				point.localPosition = new Vector3(centerPosition.x + 100 * (i-2), centerPosition.y + 220, 0);
			}
			
			screen.FindChild("Down").localPosition = centerPosition + new Vector3(0, 120, 0);
			break;
			
		// Animation 1: Block1 or Block2 drops from 300 above UpPoint onto the bobbing character
		// between 1 s and 2 s. It lands 210 or 250 above center depending on which block was
		// picked.
		case 1:
			screen.FindChild("Down").localPosition = centerPosition + new Vector3(0, 120, 0);
			
			Transform player = screen.FindChild("Packman");
			int randomBlock = UnityEngine.Random.Range(1, 3);
			Transform block = screen.FindChild("Block"+randomBlock);
			
			block.gameObject.SetActive(true);
			
			player.transform.localPosition = centerPosition + new Vector3(0, 145, 0);
			
			HOTween.To(player, 1, new TweenParms().Prop("localPosition", player.localPosition + new Vector3(0, -10, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Loops(-1, LoopType.Yoyo)
				.Ease(EaseType.EaseInOutSine));
			
			
			block.localPosition = new Vector3(centerPosition.x, upPosition.y + 300, 0);
			HOTween.To(block, 1, new TweenParms().Prop("localPosition", centerPosition + (randomBlock == 1 ? new Vector3(0, 210, 0) : new Vector3(0, 250, 0)))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Delay(1)
				.Ease(EaseType.EaseInCubic));
			
			// Rotating to identity on the same schedule provides the OnComplete that flags
			// _completeStep when the block lands.
			HOTween.To(block, 1, new TweenParms().Prop("localRotation", Quaternion.identity)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Delay(1)
				.OnComplete(delegate(TweenEvent x) 
				{
					_completeStep = true;
				})
				.Ease(EaseType.EaseInCubic));
			
			// The squash runs from 1.8 s to 2.0 s, finishing together with the landing.
			HOTween.To(player, 0.2f, new TweenParms().Prop("localScale", new Vector3(0.5f, 0.1f, 1))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Delay(1.8f)
				.Ease(EaseType.EaseInCubic));
			
			break;
			
		// Animation 2: the character walks to 30 left of center, and the callbacks chain a jump
		// into the block 420 above center and a fall.
		case 2:
			float speedAnimateB = 300;
			Transform packingB = screen.FindChild("Packman");
			packingB.GetComponent<tk2dSpriteAnimator>().Play();
			packingB.transform.localPosition = new Vector3(leftPosition.x - 180, centerPosition.y + 220, 0);
			
			HOTween.To(packingB, speedAnimateB, new TweenParms().Prop("localPosition", centerPosition + new Vector3(-30, 220, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Delay(1)
				.SpeedBased()
				.OnComplete(_Animate2_Packman_Complete1)
				.Ease(EaseType.Linear));
			
			screen.FindChild("Block").localPosition = centerPosition + new Vector3(0, 420, 0);
			screen.FindChild("Down").localPosition = centerPosition + new Vector3(0, 120, 0);
			
			break;
			
		case 3:
			// Animation 3 first destroys any Block children left under Animate3, so each run
			// starts with only freshly spawned blocks.
			Transform[] childs = _screen.FindChilds("Animate3/Block");
			foreach(Transform t in childs)
			{
				GameObject.Destroy(t.gameObject);
			}
			
			Transform servantB = screen.FindChild("Packman");
			Transform lane1 = screen.FindChild("Down");
			Transform lane2 = screen.FindChild("Up");
			
			servantB.GetComponent<tk2dSpriteAnimator>().Play("Race");
			lane1.localPosition = centerPosition + new Vector3(0, 120, 0);
			lane2.localPosition = centerPosition + new Vector3(0, 380, 0);
			
			// Each lane is a tiled strip sized to half of view width plus 480; _Update scrolls it
			// and snaps it back.
			float width = Ref.levelCamera.view.width + 480;
			lane1.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(width / 2, 20);
			lane2.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(width / 2, 20);
			
			servantB.localPosition = centerPosition + new Vector3(0, 250, 0);
			// The Life waits 64 units right of RightPoint until _Animate_Block_Put moves it into
			// play.
			screen.FindChild("Life").localPosition = rightPosition + new Vector3(32 + 32, 0, 0);
			
			// The first block appears after 1 s; _Animate_Block_Put reschedules itself from then
			// on.
			Invoke(_Animate_Block_Put, 1);
			
			break;
		}
	}
	
	/// <summary>
	/// Per-frame driver for the animation chosen by _indexAnimate. The sprite animators in cases 0
	/// and 2 are advanced by hand with deltaTime.
	/// </summary>
	protected override void _Update()
	{
		if(_screen != null)
		{
			switch(_indexAnimate)
			{
			case 0:
				Transform animate0 = _screen.FindChild("Animate0");
				Transform packman = animate0.FindChild("Packman");
				packman.GetComponent<tk2dSpriteAnimator>().UpdateAnimation(deltaTime);
				
				for(int i = 0; i < 4; i++)
				{
					Transform point = animate0.FindChild("Point"+i);
					// A dot disappears once the character's x passes its x. Passing Point3
					// (CenterPoint.x + 100) ends the walk.
					if(packman.localPosition.x > point.localPosition.x)
					{
						point.gameObject.SetActive(false);
						
						if(i == 3)
						{
							packman.GetComponent<tk2dSpriteAnimator>().Play("PackmanDie");
							// Setting -1 stops this branch from running again on later frames.
							_indexAnimate = -1;
							
							// Only the first tweener on the character is killed; in animation 0
							// that is the walk tween.
							Tweener[] tweener = HOTween.GetTweenersByTarget(packman, false).ToArray();
							
							if(tweener.Length > 0)
							{
								tweener.First().Kill();
							}
							
							HOTween.To(packman, 2, new TweenParms().Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, -100)))
								.UpdateType(UpdateType.TimeScaleIndependentUpdate)
								.Ease(EaseType.EaseInOutSine));
							
							HOTween.To(packman, 2, new TweenParms().Prop("localPosition", packman.localPosition + new Vector3(120, 0, 0))
								.UpdateType(UpdateType.TimeScaleIndependentUpdate)
								.Ease(EaseType.EaseInOutSine));
							
							// The delayed loop starts where the 2 s slide ends, 120 units right,
							// and bobs 5 units down and back.
							HOTween.To(packman, 2, new TweenParms().Prop("localPosition", packman.localPosition + new Vector3(120, -5, 0))
								.UpdateType(UpdateType.TimeScaleIndependentUpdate)
								.Loops(-1, LoopType.Yoyo)
								.Delay(2)
								.Ease(EaseType.EaseInOutSine));
							
							break;	
						}
					}
				}
				break;
				
			case 1:
				// The blood pools grow only after the block lands, at 10, 5 and 8 units per
				// second. Each stops on the first frame its height has reached 22, 16 or 10.
				if(_completeStep)
				{
					tk2dTiledSprite blood;
					
					//Blood0
					blood = _screen.FindChild("Animate1/Down/Blood0").GetComponent<tk2dTiledSprite>();
					if(blood.dimensions.y < 22)
					{
						blood.dimensions = new Vector2(blood.dimensions.x, blood.dimensions.y + 10 * deltaTime);
					}
					
					//Blood1
					blood = _screen.FindChild("Animate1/Down/Blood1").GetComponent<tk2dTiledSprite>();
					if(blood.dimensions.y < 16)
					{
						blood.dimensions = new Vector2(blood.dimensions.x, blood.dimensions.y + 5 * deltaTime);
					}
					
					//Blood2
					blood = _screen.FindChild("Animate1/Down/Blood2").GetComponent<tk2dTiledSprite>();
					if(blood.dimensions.y < 10)
					{
						blood.dimensions = new Vector2(blood.dimensions.x, blood.dimensions.y + 8 * deltaTime);
					}
				}
				break;
				
			case 2:
				Transform animate2 = _screen.FindChild("Animate2");
				Transform packing = animate2.FindChild("Packman");
				packing.GetComponent<tk2dSpriteAnimator>().UpdateAnimation(deltaTime);
				break;
				
			case 3:
				// Runs while the run is live. For example, after 2.5 s _speedFactor is 1.5, so the
				// world scrolls at 525 units per second.
				if(_speedFactor > 0)
				{
					_speedFactor = _speedFactor + deltaTime * 0.2f;
					
					// _distanceLife counts seconds of play; _Animate_Block_Put compares it with
					// DISTANCE_TO_LIFE.
					_distanceLife += deltaTime * 1; 
					
					float speed = 350 * _speedFactor;
					float speedPlayer = 500;
					
					Transform animate3 = _screen.FindChild("Animate3");
					Transform lane1 = animate3.FindChild("Down");
					Transform lane2 = animate3.FindChild("Up");
					
					Vector3 leftPosition = _screen.FindChild("LeftPoint").localPosition;
					Vector3 centerPosition = _screen.FindChild("CenterPoint").localPosition;
					
					Transform servant = animate3.FindChild("Packman");
					Transform[] blocks = animate3.FindChilds("Block");
					Transform life = animate3.FindChild("Life");
					
					//move road
					lane1.localPosition = lane1.localPosition - new Vector3(speed * deltaTime, 0, 0);
					lane2.localPosition = lane2.localPosition - new Vector3(speed * deltaTime, 0, 0);
					
					// Lane wrap: lane1 starts at CenterPoint.x. Once it has moved more than 160
					// left, both lanes move right by that distance, which puts lane1 back at
					// CenterPoint.x.
					float distance = centerPosition.x - lane1.localPosition.x;
					if (distance > 160) 
					{
						lane1.localPosition = lane1.localPosition + new Vector3(distance, 0, 0);
						lane2.localPosition = lane2.localPosition + new Vector3(distance, 0, 0);
					}
						
					//block collider
					Rect playerR = new Rect(servant.localPosition.x - 32, servant.localPosition.y - 24, 64, 48);
					
					// blocks is an array taken before the loop, so destroying a block inside it
					// does not change what is iterated. A hit does not stop the loop either, so
					// the remaining blocks still move this frame.
					foreach(Transform t in blocks)
					{
						t.localPosition = t.localPosition - new Vector3(speed * deltaTime, 0, 0);
						
						Rect blockR = new Rect(t.localPosition.x - 24, t.localPosition.y - 24, 48, 48);
						
						if(_Intersect(playerR, blockR))
						{
							// A hit ends the run: _speedFactor -1 stops this branch and
							// _Animate_Block_Put, and the pending spawn is cancelled.
							_speedFactor = -1;
							
							servant.GetComponent<tk2dSpriteAnimator>().Play("RaceDie");
							
							if(IsInvoke(_Animate_Block_Put))
							{
								CancelInvoke(_Animate_Block_Put);
							}
						}
						
						// Blocks are removed once they are 24 units past the LeftPoint x.
						if(t.localPosition.x < leftPosition.x - 24)
						{
							GameObject.Destroy(t.gameObject);
						}
					}
					
					
					// The Life scrolls with the blocks; touching it ends the run the other way,
					// through _GetLife.
					if(_isLifeSpawn)
					{
						life.localPosition = life.localPosition - new Vector3(speed * deltaTime, 0, 0);
						Rect lifeR = new Rect(life.localPosition.x - 24, life.localPosition.y - 24, 48, 48);
						
						if(_Intersect(playerR, lifeR))
						{
							_speedFactor = -1;
							_GetLife();
						}
					}
					
					
					//player controll
					if(touches.Length > 0)
					{
						// Any touch raises the character at 500 units per second; with no touch it
						// falls at the same rate.
						servant.localPosition = servant.localPosition + new Vector3(0, speedPlayer * deltaTime, 0);
					}
					else
					{
						servant.localPosition = servant.localPosition - new Vector3(0, speedPlayer * deltaTime, 0);
					}
					
					
					// The vertical limits sit 48 inside the lanes at 120 and 380 above center,
					// giving a range of center + 168 to center + 332.
					float down = centerPosition.y + 120 + 48;
					float up = centerPosition.y + 380 - 48; 
					
					servant.localPosition = servant.localPosition.SetY(Mathf.Clamp(servant.localPosition.y, down, up));
				}
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Over 1 s the Life grows to 3x, turns 180 degrees and rises 50 (relative), then bursts into
	/// pixels. _StartHide starts at the same 1 s mark.
	/// </summary>
	private void _GetLife()
	{
		Transform life = _screen.FindChild("Animate3/Life");
		
		HOTween.To(life, 1, new TweenParms().Prop("localScale", Vector3.one * 3)
			.Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, 180)))
			.Prop("localPosition", new Vector3(0, 50, 0), true)
			.Ease(EaseType.EaseOutBack)
			.AutoKill(true)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.OnComplete(_LifePixelDestroy));
		
		Invoke(_StartHide, 1);
	}
	
	/// <summary>
	/// Ends the overlay: the non-Animate elements fly away, Background is hidden, and a pixel cover
	/// is laid over the camera view and dropped away. The level objects and game music come back
	/// immediately.
	/// </summary>
	private void _StartHide()
	{
		Vector3 center = _screen.FindChild("CenterPoint").position;
		
		float flyDistance = Mathf.Max(Ref.levelCamera.view.width, Ref.levelCamera.view.height) + 500; 
		
		//fade play screen
		Transform addScreen = _screen.FindChild("Animate3");
		Transform[] childs = addScreen.GetChilds();
		// Combines Animate3's children with the overlay's direct children, dropping any whose name
		// begins with "Animate" (Remove(7) keeps the first seven characters). The animation
		// containers therefore stay in place while their contents and the buttons fly.
		childs = childs.ToList().Concat(_screen.GetChilds()).Where(x => x.gameObject.name.Length < 8 || x.gameObject.name.Remove(7) != "Animate").ToArray();
		childs = childs.Where(x => x.gameObject.name != "Background").ToArray();
		
		_screen.FindChild("Background").gameObject.SetActive(false);
		
		foreach(Transform t in childs)
		{
			// Each element flies outward along its direction from the screen center to a distance
			// of flyDistance. An element sitting exactly at the center normalizes to zero and goes
			// to the origin instead.
			Vector3 target = (t.position - center).normalized * flyDistance;
			
			// Kills running tweens first, such as the buttons' endless bob, so they do not fight
			// the fly-out.
			HOTween.Kill(t);
			
			HOTween.To(t, UnityEngine.Random.value + 1, new TweenParms().Prop("position", target)
				.AutoKill(true)
				.Ease(EaseType.EaseInSine)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate));
		}
		
		//fade play screen
		Rect view = Ref.levelCamera.view;
		float step = 128;

		Vector3 targetPixel = new Vector3(0, -flyDistance - step, 0);
		// Spawns one pixel per 128-unit cell from the view's origin. A 1024 by 768 view gives 8
		// columns and 6 rows, 48 pixels, each counted in _counterBackground.
		for(int k = 0; k < (view.width / step); k++)
		{
			for(int i = 0; i < (view.height / step); i++)
			{
				_counterBackground++;
				
				GameObject go = Ref.pool.Spawn(pixel.transform, new Vector3(k * step + view.x, i * step + view.y, 0), Quaternion.identity).gameObject;
				go.transform.localScale = Vector3.one * 4;
				// Sorting order 200 puts the cover above the overlay; the Life's burst pixels use
				// 210 to stay above it.
				go.GetComponent<tk2dBaseSprite>().SortingOrder = 200;
				go.GetComponent<tk2dBaseSprite>().color = Color.black;
				
				// Each cover cell fades from black to a random gray of at most 0.5.
				float color = UnityEngine.Random.value / 2;
				
				HOTween.To(go.GetComponent<tk2dBaseSprite>(), UnityEngine.Random.value + 1, new TweenParms().Prop("color", new Color(color, color, color))
					.AutoKill(true)
					.UpdateType(UpdateType.TimeScaleIndependentUpdate));
				
				// The move is relative, so every pixel drops by flyDistance + 128. Each row waits
				// 0.1 s longer than the row below it, which makes the cover fall away in bands.
				HOTween.To(go.transform, UnityEngine.Random.value + 1, new TweenParms().Prop("position", targetPixel, true)
					.Delay(0.5f + (float)i / 10)
					.AutoKill(true)
					.UpdateType(UpdateType.TimeScaleIndependentUpdate)
					.OnComplete(_DestroyI, go.transform));
			}
		}
		
		Reference.Get<LevelObjects>().Show();
		Ref.music.PlayGame();
	}
	
	/// <summary>
	/// Returns a cover pixel to the pool. This is the only place ReverseFailScreen is called, so it
	/// runs only if _StartHide spawned at least one pixel.
	/// </summary>
	private void _DestroyI(TweenEvent e)
	{
		_counterBackground--;
		
		Ref.pool.Despawn(e.parms[0] as Transform);
		
		if(_counterBackground <= 0)
		{
			Ref.level.ReverseFailScreen();
		}
	}
	
	/// <summary>
	/// Unity calls this on pause and on resume; it resets the base timing state, as Show does.
	/// </summary>
	public void OnApplicationPause(bool pauseStatus)
	{
		ClearDeltaTime();
	}
	
	/// <summary>
	/// Turns the Life sprite into pixel sprites through AppManager.DestroyPixel and animates them
	/// out from its world position. The pieces are drawn at order 210 and scaled 3 to 4, and the
	/// original sprite is hidden.
	/// </summary>
	private void _LifePixelDestroy()
	{
		Transform life = _screen.FindChild("Animate3/Life");
		
		List<tk2dSprite> list = AppManager.DestroyPixel(life.GetComponent<tk2dSprite>(), 1);
		LevelManager.AnimateDestroyByPixel(list, life.position, 3000, 1, true);
		
		if(list.Count > 0)
		{
			foreach(tk2dSprite s in list)
			{
				s.SortingOrder = 210;
				s.scale = Vector3.one * UnityEngine.Random.Range(3f, 4f);
			}
		}
		
		life.gameObject.SetActive(false);
		
		Ref.sound.PlaySfx("EnemyDie", 1);
	}
	
	/// <summary>
	/// Uses strict comparisons, so boxes that only share an edge do not intersect; for example,
	/// a.xMax equal to b.xMin gives false.
	/// </summary>
	private bool _Intersect(Rect a, Rect b)
	{
		bool left = a.xMin < b.xMax;
		bool right = a.xMax > b.xMin;
		bool bottom = a.yMin < b.yMax;
		bool top = a.yMax > b.yMin;
		
		return (left && right && bottom && top);
	}
	
	/// <summary>
	/// Places the next runner obstacle at RightPoint.x + 24, with a Y picked between the vertical
	/// limits and rounded to a multiple of 8 (213.7 becomes 216).
	/// </summary>
	private void _Animate_Block_Put()
	{
		if(_speedFactor > 0)
		{
			Transform animate3 = _screen.FindChild("Animate3");
			Vector3 centerPosition = _screen.FindChild("CenterPoint").localPosition;
			Vector3 rightPosition = _screen.FindChild("RightPoint").localPosition;
			
			float down = centerPosition.y + 120 + 48;
			float up = centerPosition.y + 380 - 48;
			
			Transform block = null;	
			
			// Before DISTANCE_TO_LIFE seconds, the new block is named "Block" so that _Update's
			// FindChilds("Block") picks it up.
			if(_distanceLife < DISTANCE_TO_LIFE)
			{
				block = (Instantiate(prefabBlock) as GameObject).transform;
				block.parent = animate3;
				block.gameObject.name = "Block";
			}
			else
			{
				// After that, the Life takes the spawn slot and a column of three blocks goes 96
				// units behind it. With limits c+168 to c+332, the column sits at about c+196,
				// c+251 and c+305.
				_isLifeSpawn = true;
				
				block = _screen.FindChild("Animate3/Life");
				
				for(int i = 0; i < 3; i++)
				{
					Transform extraBlock = (Instantiate(prefabBlock) as GameObject).transform;
					extraBlock.parent = animate3;
					extraBlock.gameObject.name = "Block";
					
					extraBlock.localPosition = new Vector3(rightPosition.x + 24 + 48 + 48, 
						Mathf.Lerp(down, up, (float)i / 3) + 28, 0);
				}
			}
			
			block.localPosition = new Vector3(rightPosition.x + 24, Mathf.Round(UnityEngine.Random.Range(down, up) / 8) * 8, 0);
			
			// The next spawn comes after 1/_speedFactor seconds, for example 0.8 s at factor 1.25.
			// Once the Life is out, spawning stops.
			if(!_isLifeSpawn)
			{
				Invoke(_Animate_Block_Put, 1 / _speedFactor);
			}
		}
	}
	
	/// <summary>
	/// Animation 2: after the walk, a 0.1 s hop of 30 right and 58 up carries the character into
	/// the block.
	/// </summary>
	private void _Animate2_Packman_Complete1(TweenEvent tween)
	{
		Transform animateScreen = _screen.FindChild("Animate2");
		Transform packman = animateScreen.FindChild("Packman");
		
		HOTween.To(packman, 0.1f, new TweenParms().Prop("localPosition", packman.localPosition + new Vector3(30, 58, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.OnComplete(_Animate2_Packman_Complete2)
			.Ease(EaseType.Linear));
	}
	
	/// <summary>
	/// The character dies under the block: it drops back 58 in 0.1 s, then tips over and slides 120
	/// right over 2 s. Meanwhile the block bumps up 20 at 0.08 s and returns to its captured
	/// position at 0.18 s.
	/// </summary>
	private void _Animate2_Packman_Complete2(TweenEvent tween)
	{
		Transform animateScreen = _screen.FindChild("Animate2");
		Transform packman = animateScreen.FindChild("Packman");
		Transform block = animateScreen.FindChild("Block");
		
		packman.GetComponent<tk2dSpriteAnimator>().Play("PackmanDie2");
		
		HOTween.To(packman, 0.1f, new TweenParms().Prop("localPosition", packman.localPosition + new Vector3(20, -58, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.Linear));
		
		HOTween.To(packman, 2, new TweenParms().Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, -100)))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Delay(0.1f)
			.Ease(EaseType.EaseInOutSine));
		
		HOTween.To(packman, 2, new TweenParms().Prop("localPosition", packman.localPosition + new Vector3(120, -58, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Delay(0.1f)
			.Ease(EaseType.EaseInOutSine));
		
		HOTween.To(block, 0.1f, new TweenParms().Prop("localPosition", block.localPosition + new Vector3(0, 20, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Delay(0.08f)
			.Ease(EaseType.Linear));
		
		HOTween.To(block, 0.1f, new TweenParms().Prop("localPosition", block.localPosition)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Delay(0.18f)
			.Ease(EaseType.Linear));
	}
}
