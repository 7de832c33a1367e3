/*
 * Drives the in-level HUD: touch-line visuals, the level-complete progress bar, the score and its
 * pending bonus, active bonus icons, and the play, pause, win and fail states. Level events
 * subscribed in OnAwake feed the touch handlers, which keep one TouchDetail per touch id in
 * _touchLines. Every score change grows a floating bonus counter, and SendScoreBonus later flies
 * it into the score. Fail and win set _isHide, which blocks Play and Pause until ReverseFailScreen
 * clears it. OnAwake must run before OnUpdate and the score setters, because it resolves every HUD
 * reference they use.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;

public class GameScreen : UIScreen 
{
  public const float TIME_INVOKE_FAIL_SCREEN = 1.5f;
  

  public GameObject touchPoint;
  public GameObject touchLine;
  public GameObject touchCirlce;
  public GameObject bonusScore;
  public GameObject pixel32;

  float _completeBarVelocity;

  tk2dUIProgressBar _completeBar;
	UIState _uiState;

	TextMesh _scoreText;
	public static readonly float TIMER_TO_SEND_SCORE_BONUS = 1;
	float SMOOTH_COMPLETE_TIME = 0.5f;
	
	Transform _scoreIcon;
	Tweener _scoreIconTweener;
	
	Transform _leftRollContainer;
	Vector3 _leftRollContainerStartPosition;

	/// <summary>
	/// Keyed by touch id. An entry exists from the start event until the finish or break event
	/// removes it.
	/// </summary>
	Dictionary<int, TouchDetail> _touchLines = new Dictionary<int, TouchDetail>();
	
	TextMesh _scoreBonusText;
	tk2dSprite _scoreStar;
	bool _isGetScoreStar;
	Transform _bonusContainer;
	/// <summary>
	/// Holds the pending bonus in hundredths. The whole points shown and later added are this value
	/// divided by 100.
	/// </summary>
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _scoreBonus;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _score;
	
	List<BonusDetail> _bonus = new List<BonusDetail>();
	
	Vector3 _scoreBonusTextDelta = new Vector3(-40,-60,0);

	/// <summary>
	/// Counts bonus fly-in tweens that have not yet completed. isAllBonusAdd checks that it is
	/// zero.
	/// </summary>
	int _scoreBonusToAdd;

	/// <summary>
	/// Set while the win or fail sub-screen owns the level. Play and Pause do nothing while it is
	/// set.
	/// </summary>
	bool _isHide;
	
	BeginSubScreen _beginSubScreen;
#region Init

	private void OnAwake()
	{
		Ref.level.event_StartLine += _StartLine_Event;
		Ref.level.event_MoveLine += _MoveLine_Event;
		Ref.level.event_FinishLine += _FinishLine_Event;
		Ref.level.event_BreakLine += _BreakLine_Event;

		_bonusContainer = Get<Transform>("AllState/UpRightContainer/BonusContainer");
		_completeBar = Get<tk2dUIProgressBar>("AllState/UpRightContainer/BlockLevel/ProgressBar");
		_completeBar.Value = 0;
		_uiState = Get<UIState>();
		_scoreIcon = Get<Transform>("AllState/UpRightContainer/ScoreCounter/Icon");
		
		_scoreText = Get<TextMesh>("AllState/UpRightContainer/ScoreCounter/Text");
		

		_leftRollContainer = Get<Transform>("AllState/UpLeftContainer/LeftContainer");
		_leftRollContainerStartPosition = _leftRollContainer.localPosition;
		// Starts the left panel 200 units left of its rest position. _HideShowLeftPanel later
		// slides it relative to the stored start.
		_leftRollContainer.transform.localPosition -= new Vector3(200,0,0); 
		_leftRollContainer.FindChild("SoundCheck").GetComponent<tk2dUIToggleButton>().IsOn = Ref.audioManager[AudioOption.GLOBAL].active;

		_scoreStar = Get<tk2dSprite>("AllState/UpRightContainer/ScoreStar");

		// A paused, reusable pulse: it scales the score icon to 1.3 over 0.2s, then plays back.
		// _SetScore replays it only while it is paused.
		_scoreIconTweener = 
			HOTween.To(_scoreIcon, 0.2f, new TweenParms()
		           .Prop("localScale", Vector3.one * 1.3f)
		           .AutoKill(false)
		           .Pause()
		           .OnComplete((x) => x.tween.PlayBackwards()));
		
		
		_completeBar.clippedSpriteBar.color = Ref.level.levelColor;

		// Seeded from storage so a star already earned on this level is not celebrated again in
		// OnUpdate.
		_isGetScoreStar = Ref.storage.GetStar(Ref.level.currentLevel,2);
		
		_beginSubScreen = GetSubScreen<BeginSubScreen>();
	}
	
	private void OnStart()
	{
		GetSubScreen<BeginSubScreen>().Show();
		Ref.mess.Send(GameEvent.START_LEVEL);
		// While the shop is open, the GridLevel object is deactivated and restored on hide.
		Ref.mess.Listen(GameEvent.SHOP_SHOW, _ShopShow);
		Ref.mess.Listen(GameEvent.SHOP_HIDE, _ShopHide);
	}
	
	void _ShopShow(MessageEvent e)
	{
		Reference.Get<GridLevel>().gameObject.SetActive(false);
	}
	
	void _ShopHide(MessageEvent e)
	{
		Reference.Get<GridLevel>().gameObject.SetActive(true);
	}
#endregion
	
#region Update

	void OnUpdate()
	{
		// Eases the bar toward the level's completion over about 0.5s. SmoothDamp only approaches
		// its target, so values above 0.98 are snapped to 1 to let the bar visibly fill.
		_completeBar.Value = Mathf.SmoothDamp(_completeBar.Value, Ref.level.complete01, ref _completeBarVelocity, SMOOTH_COMPLETE_TIME);
		if(_completeBar.Value  > 0.98f)
			_completeBar.Value = 1f;
		
		foreach(var bonus in _bonus)
		{
			// Only timed bonuses update their countdown fill.
			var lBonus = Ref.level.GetActiveBonus(bonus.id);
			if(lBonus.isTime)
			{
				bonus.fill = lBonus.complete01;
			}
		}
		// Fires once per level, the first frame the score reaches the star threshold.
		if(!_isGetScoreStar && score >= Ref.level.needScoreToStar)
		{
			_isGetScoreStar = true;
			_scoreStar.gameObject.SetActive(true);
			// The sprite is reset to identity before its pixels are taken, then turned 90 degrees
			// and shrunk for the pop-in.
			_scoreStar.transform.localRotation = Quaternion.identity;
			LevelManager.AnimateDestroyByPixel(
				AppManager.DestroyPixel(_scoreStar, 2), _scoreStar.transform.position, 3000, 1, true);
			_scoreStar.transform.localRotation = Quaternion.Euler(new Vector3(0,0,90));
			_scoreStar.scale = Vector3.one * 0.01f;
			// Two yoyo loops grow the star to 1.5 and back, then hide it. The separate rotation
			// tween turns it a relative -360 degrees over 2s.
			HOTween.To(_scoreStar, 1, new TweenParms()
			           .Loops(2, LoopType.Yoyo)
			           .AutoKill(true)
			           .UpdateType(UpdateType.TimeScaleIndependentUpdate)
			           .Ease(EaseType.EaseInOutSine)
			           .OnComplete(()=>_scoreStar.gameObject.SetActive(false))
			           .Prop("scale", Vector3.one * 1.5f));
			
			HOTween.To(_scoreStar.transform, 2, new TweenParms()
			           .AutoKill(true)
			           .UpdateType(UpdateType.TimeScaleIndependentUpdate)
			           .Ease(EaseType.EaseInOutSine)
			           .Prop("localRotation", new Vector3(0,0,-360),true));
		}
	}
	
	void _AnimateTouchCircle(Vector3 pos, Color color)
	{
		// The circle grows to twice its size and fades over 0.5s. The GameObject is passed as a
		// tween parameter so OnComplete can destroy it.
		var lSprite = (Instantiate(touchCirlce, pos, Quaternion.identity) as GameObject).GetComponent<tk2dBaseSprite>();
		lSprite.color = color;
		HOTween.To(lSprite, 0.5f, new TweenParms()
		           .Prop("scale", Vector3.one * 2)
		           .Prop("color", lSprite.color.ZeroA())
		           .UpdateType(UpdateType.TimeScaleIndependentUpdate)
		           .AutoKill(true)
		           .OnComplete(x => Destroy(x.parms[0] as GameObject), lSprite.gameObject));
	}
#endregion

#region Touch events

	void _StartLine_Event(int id, Vector2 start)
	{
		var lColor = Ref.level.selectColorLine;
		var lDetail = new TouchDetail();
		lDetail.Init(touchPoint, touchLine, lColor);
		// A zero-length line at first, so the line sprite's height clamps to 0 until the first
		// move.
		lDetail.Move(start,start);
		_touchLines.Add(id, lDetail);
		_AnimateTouchCircle(start, lColor);
	}
	
	void _MoveLine_Event(int id, Vector2 move)
	{	
		TouchDetail lTouch;
		if(_touchLines.TryGetValue(id, out lTouch))
		{
			lTouch.Move(move);
		}
	}
	
	/// <summary>
	/// Destroys the three sprites and drops the entry. Ids that are not tracked are ignored.
	/// </summary>
	void _FinishLine_Event(int id, Vector2 end)
	{	
		TouchDetail lTouch;
		if(_touchLines.TryGetValue(id, out lTouch))
		{
			lTouch.Clear();
			_touchLines.Remove(id);
		}
	}
	
	void _BreakLine_Event(int id, Vector2 end)
	{	
		TouchDetail lTouch;
		if(_touchLines.TryGetValue(id, out lTouch))
		{
			var lline = lTouch.spriteEnd.transform.position - lTouch.spriteStart.transform.position;
			// One particle per 16 units of line. For a 100-unit line, lcount is 6 with about 16.7
			// units between particles, and the last one lands on the end point. Lines shorter than
			// 16 units spawn no particles.
			int lcount = (int)(lline.magnitude / 16);
			var lspace = (lline) / lcount;

			_AnimateTouchCircle(lTouch.spriteStart.transform.position, Color.red);
			_AnimateTouchCircle(lTouch.spriteEnd.transform.position, Color.red);

			Vector3 lpos = lTouch.spriteStart.transform.position;
			var lprefab = pixel32.transform;
			var lcolor = Ref.level.selectColorLine;
			
			for(int i = 0; i < lcount ; i ++)
			{
				lpos += lspace;
				var ps = (Ref.pool.Spawn(lprefab,lpos, Quaternion.identity)).GetComponent<tk2dBaseSprite>();
				// Each particle is either the line colour or red, at random. It drifts up to 50
				// units and fades over 1 to 2 seconds.
				ps.color = (Random.value > 0.5)? lcolor : Color.red;
				ps.scale = Vector3.one * 0.5f;
				ps.SortingOrder = 30;

				HOTween.To(ps.transform, Random.value + 1, new TweenParms()
				           .Prop("position", lpos + 
				                 new Vector3(Random.Range(-50,50),
				                             Random.Range(-50,50),0))
						   .AutoKill(true)
						   .UpdateType(UpdateType.TimeScaleIndependentUpdate));

				// Once faded out, the particle stops moving and goes back to the pool.
				HOTween.To(ps, Random.value + 1, new TweenParms()
						   .Prop("color", ps.color.ZeroA())
						   .AutoKill(true)
						   .UpdateType(UpdateType.TimeScaleIndependentUpdate)
						   .OnComplete(() => { HOTween.Kill(ps.transform); Ref.pool.Despawn(ps.transform); }));
			}
		}
		// Runs after the effect, because the effect reads the sprite positions that this call
		// destroys.
		_FinishLine_Event(id, end);
	}
	
	public void FailScreen()
	{
		// Delayed 1.5s so the break effect can play before the level pauses and the fail
		// sub-screen appears.
		Invoke(() =>
		{
			_isHide = true;
			Ref.level.Pause();
			GetSubScreen<FailSubScreen>().Show();
		}, TIME_INVOKE_FAIL_SCREEN);
	}

	/// <summary>
	/// Undoes FailScreen: it clears _isHide, resumes the level and hides the sub-screen.
	/// </summary>
	public void ReverseFailScreen()
	{
		_isHide = false;
		Ref.level.Play();
		GetSubScreen<FailSubScreen>().Hide();
	}

	/// <summary>
	/// Breaks the progress bar into 4-unit pixel sprites and animates them, then hides the real
	/// bar. Pixel tweens use FixedUpdate timing.
	/// </summary>
	public void PreWinScreen()
	{
		var lBack = _completeBar.transform.FindChild("Background").GetComponent<tk2dBaseSprite>();
		var lSprite = _completeBar.transform.FindChild("Background/Bar").GetComponent<tk2dBaseSprite>();

		var lBackPixels = AppManager.DestroyPixel(lBack, 4);
		var lPixels = AppManager.DestroyPixel(lSprite, 4);
		
		foreach(var pixel in lPixels)
		{
			pixel.color = pixel.color * Ref.level.levelColor;
			pixel.SortingOrder = 110;
			pixel.scale = Vector3.one * 2;

			// Bar pixels are pushed 300 units away from a point 4 units below the bar sprite's
			// position, tinted with the level colour.
			var lDir = (lSprite.transform.position - pixel.transform.position + new Vector3(0,-4,0)).normalized;

			var lTime = Random.value + 2;

			HOTween.To(pixel.transform, lTime, new TweenParms()
					   .Prop("position", pixel.transform.position - lDir * 300)
					   .AutoKill(true)
					   .UpdateType(UpdateType.FixedUpdate)
					   .Ease(EaseType.EaseInQuad));
			
			HOTween.To(pixel, lTime, new TweenParms()
					   .Prop("color", pixel.color.ZeroA())
					   .AutoKill(true)
					   .UpdateType(UpdateType.FixedUpdate)
					   .Ease(EaseType.EaseInQuad));
		}


		foreach(var pixel in lBackPixels)
		{
			var lTime = Random.value + 2;
			pixel.scale = Vector3.one * 2; 
			
			HOTween.To(pixel.transform, lTime, new TweenParms()
					   .Prop("position", pixel.transform.position + 
					         new Vector3(Random.Range(-50,50),Random.Range(-50,50),0))
					   .AutoKill(true)
					   .UpdateType(UpdateType.FixedUpdate)
					   .Ease(EaseType.EaseInQuad));
			
			HOTween.To(pixel, lTime, new TweenParms()
					   .Prop("color", pixel.color.ZeroA())
					   .AutoKill(true)
					   .UpdateType(UpdateType.FixedUpdate)
					   .Ease(EaseType.EaseInQuad));
		}

		_completeBar.gameObject.SetActive(false);
	}
	
	public void WinScreen()
	{
		Ref.sound.PlaySfx("Winner");
		_isHide = true;
		Ref.level.Pause();


		GetSubScreen<WinSubScreen>().Show();

		var lPlayButton = Get<Transform>("PlayState/UpLeftContainer/PlayButton");

		// The play button slides 200 units left if it is found.
		if(lPlayButton != null)
		HOTween.To(lPlayButton, 0.5f, new TweenParms()
				   .Prop("localPosition", lPlayButton.localPosition - new Vector3(200,0,0))
		           .UpdateType(UpdateType.TimeScaleIndependentUpdate));
	}

#endregion


	
#region Play/Pause Button

	public void OnPlayButtonClick(tk2dUIItem button)
	{
		if(!isLock)
			Play();
	}
	
	public void OnPauseButtonClick(tk2dUIItem button)
	{
		if(!isLock)
			Pause();
	}
	
	/// <summary>
	/// Shows the play state, resumes the level and music, and slides the left panel out. Pause does
	/// the reverse.
	/// </summary>
	public void Play()
	{
		if(!_isHide)
		{
			_uiState.state = "PlayState";		
			Ref.level.Play();
			_HideShowLeftPanel(false);
			Ref.music.PlayGame();
		}
	}

	public void Pause()
	{
		if(!_isHide)
		{
			_uiState.state = "PauseState";
			Ref.level.Pause();
			_HideShowLeftPanel(true);
			Ref.music.Stop();
		}
	}
	
	public string GetState()
	{
		return _uiState.state;
	}

	public bool isSubScreen()
	{
		// True while any of the four sub-screens is showing.
		return GetSubScreen<BeginSubScreen>().isShow ||
			GetSubScreen<LoadingSubScreen>().isShow ||
			GetSubScreen<WinSubScreen>().isShow ||
			GetSubScreen<FailSubScreen>().isShow;
	}
#endregion

	
	
#region Score

	public int score
	{
		get { return _score.GetEncrypted(); }
		set
		{
			// The change check uses the unclamped value. The score is then capped to 0..9999, the
			// range of the four-digit display.
			if(_score != value)
			{
				value = Mathf.Clamp(value, 0, 9999);
	
				_SetScore(value);
	
				// A new bonus run starts from 100. Each loop adds ceil(log base 1.3 of the bonus),
				// so 100 becomes 118, then 137. With scoreMul 2, one score change applies both
				// steps.
				if(_scoreBonus.GetEncrypted() == 0)
					_scoreBonus.SetEncrypted(100);
				
				for(int i = 0; i < Ref.level.scoreMul; i ++)
					scoreBonus += Mathf.CeilToInt(Mathf.Log(scoreBonus, 1.3f));
	
				if(_scoreBonusText != null)
				{   
					// SendScoreBonus is scheduled through ReInvoke with a 1-second timer. This
					// happens only when the bonus text exists, that is, once a bonus has been
					// added.
					ReInvoke(SendScoreBonus, TIMER_TO_SEND_SCORE_BONUS);
				}
			}
		}
	}

	/// <summary>
	/// Writes the score without touching the bonus. _SendScoreBonus_Complete uses it so that bonus
	/// points do not start a new bonus.
	/// </summary>
	void _SetScore(int value)
	{
		_score.SetEncrypted(value);
		_scoreText.text = value.ToString("0000");

		if(_scoreIconTweener.isPaused)
		{
			_scoreIconTweener.PlayForward();
		}
	}
	
	public int scoreBonus 
	{
		get { return _scoreBonus.GetEncrypted(); }
		set
		{
			if(_scoreBonus != value)
			{
				// Capped at 99999, or 999 whole points, matching the three-digit text.
				value = Mathf.Clamp(value, 0, 99999);
				
				_scoreBonus.SetEncrypted(value);

				if(_scoreBonusText == null)
				{
					// Spawned on the first bonus change of a run. It starts transparent, offset by
					// _scoreBonusTextDelta from the score text, and fades in over 0.5s.
					_scoreBonusText = Ref.pool.Spawn(bonusScore.transform, _scoreText.transform.position, Quaternion.identity).
						GetComponent<TextMesh>();
					
					_scoreBonusText.transform.parent = transform.FindChild("AllState");

					_scoreBonusText.transform.localPosition += _scoreBonusTextDelta;
					_scoreBonusText.transform.localRotation = Quaternion.identity;
					_scoreBonusText.color = new Color(1,1,1,0);
					HOTween.To(_scoreBonusText, 0.5f, new TweenParms()
					           .Prop("color", Color.white));
				}

				var lBonus = value / 100;

				// Whole points are value/100. The text stays empty until the bonus exceeds 1
				// point, so 137 shows nothing and 250 shows "+002".
				_scoreBonusText.text = (lBonus > 1)? lBonus.ToString("+000") : string.Empty;
			}
		}
	}

	/// <summary>
	/// Flies the bonus text onto the score over 1s while it fades. The current bonus value and the
	/// text are passed to the completion handler, so both fields can be reset at once for the next
	/// run.
	/// </summary>
	public void SendScoreBonus()
	{
		HOTween.To(_scoreBonusText.transform, 1, new TweenParms()
		           .Prop("position", _scoreText.transform.position)
		           .AutoKill(true)
		           .OnComplete(_SendScoreBonus_Complete, scoreBonus,_scoreBonusText));
		
		
		HOTween.To(_scoreBonusText, 1, new TweenParms()
		           .Prop("color", new Color(1,1,1,0))
		           .AutoKill(true)
		           .Ease(EaseType.EaseInQuint));
		
		_scoreBonusText = null;
		_scoreBonus.SetEncrypted(0);
		
		// Cleared by _SendScoreBonus_Complete, which keeps isAllBonusAdd false while the points
		// are in flight.
		_scoreBonusToAdd++;
	}

#endregion

#region Bonus

	public void AddActiveBonus(string id, GameObject prefab, Vector2 from, bool isTimeShow, bool isStart)
	{		
		// The icon is instantiated under the bonus container.
		var lBonusDetail = new BonusDetail(id, prefab, _bonusContainer, isTimeShow);
		_bonus.Add(lBonusDetail);
		
		lBonusDetail.icon.transform.position = from;
		lBonusDetail.icon.transform.localScale = Vector3.one * (isStart? 1 : 0.5f);
		// The icon flies from its spawn point to the slot for the new count over 1.5s. It starts
		// at half scale unless isStart is set, then pulses to 1.4 after it arrives.
		HOTween.To(lBonusDetail.icon.transform, TIME_INVOKE_FAIL_SCREEN, new TweenParms()
		           .Prop("localPosition", GetBonusPlace(_bonus.Count))
		           .Prop("localScale",Vector3.one)
		           .AutoKill(true)
		           .UpdateType(UpdateType.TimeScaleIndependentUpdate)
		           .Ease(EaseType.EaseInOutSine));
		
		
		HOTween.To(lBonusDetail.icon.transform, 0.5f, new TweenParms()
		           .Prop("localScale",Vector3.one * 1.4f)
		           .Loops(2,LoopType.Yoyo)
		           .Delay(TIME_INVOKE_FAIL_SCREEN)
		           .AutoKill(true)
		           .UpdateType(UpdateType.TimeScaleIndependentUpdate)
		           .Ease(EaseType.EaseInOutSine));

	}
	
	public void RemoveActiveBonus(string id)
	{		
		// The id must be present, because First throws otherwise. Only the first matching entry is
		// removed.
		var lBonus = _bonus.First(x => x.id == id);
		_bonus.RemoveAt(_bonus.FindIndex(x => x.id == id));

		var ldelta = new Vector3(0,1,0) * 41;

		// The front sprite bursts into 2-unit pixels 41 units above the icon before the Bonus
		// component's OnDie runs.
		var lpixels = AppManager.DestroyPixel(lBonus.frontSprite.GetComponent<tk2dSprite>(), 2);
		LevelManager.AnimateDestroyByPixel(lpixels, lBonus.icon.transform.position + ldelta, 5000,1,true);
		lBonus.icon.GetComponent<Bonus>().OnDie();

		// The remaining icons slide into consecutive slots to close the gap.
		_RefreshActiveBonus();
	}

	void _RefreshActiveBonus()
	{
		for(int i = 0; i < _bonus.Count; i++)
		{
			HOTween.To(_bonus[i].icon.transform, TIME_INVOKE_FAIL_SCREEN, new TweenParms()
			           .Prop("localPosition", GetBonusPlace(i + 1))
			           .AutoKill(true)
			           .UpdateType(UpdateType.TimeScaleIndependentUpdate)
			           .Ease(EaseType.EaseInOutSine));
		}
	}
	
	public List<BonusDetail> GetBonus()
	{
		return _bonus;
	}
	
	/// <summary>
	/// Slots run leftward from 1: slot 1 sits at the origin and slot 3 at (-204, 0).
	/// </summary>
	public Vector3 GetBonusPlace(int number)
	{
		return new Vector2(-102,0) * (number - 1);
	}
#endregion

#region Utils
	
	void _SendScoreBonus_Complete(TweenEvent tween)
	{		
		// The bonus passed at send time is converted to whole points, so a sent value of 250 adds
		// 2. Values below 100 add nothing.
		int lscoreBonus = ((int)tween.parms[0]) / 100;
		
		if(lscoreBonus >= 1)
		{
			_SetScore(score + lscoreBonus);
		}
		
		// The text is returned to the pool even when no points were added.
		Ref.pool.Despawn((tween.parms[1] as Component).transform);
		_scoreBonusToAdd--;
	}

	/// <summary>
	/// isShow slides the panel 100 units from the left into its start position. Otherwise it slides
	/// from the start 100 units left.
	/// </summary>
	void _HideShowLeftPanel(bool isShow)
	{	
		var ldelta = new Vector3(100,0,0);
		
		Vector3 lFrom, lTo;
		if(isShow)
		{
			lFrom = _leftRollContainerStartPosition - ldelta; 
			lTo =  _leftRollContainerStartPosition;
		}
		else
		{
			lFrom = _leftRollContainerStartPosition;
			lTo = _leftRollContainerStartPosition - ldelta;
		}

		_leftRollContainer.localPosition = lFrom;
		
		HOTween.To(_leftRollContainer, 0.4f, new TweenParms()
		           .Prop("localPosition", lTo)
		           .UpdateType(UpdateType.TimeScaleIndependentUpdate)
		           .AutoKill(true));
	}
#endregion
	/// <summary>
	/// Holds the three sprites that draw one touch line: two end points and a tiled segment between
	/// them.
	/// </summary>
	public class TouchDetail
	{
		public static readonly float LINE_SPACE = 40;
		
		public GameObject spriteStart;
		public GameObject spriteLine;
		public GameObject spriteEnd;
		
		/// <summary>
		/// Instantiates its own copies, which Clear destroys.
		/// </summary>
		public void Init(GameObject spritePointPrefab, GameObject spriteLinePrefab, Color color)
		{
			spriteStart = Instantiate(spritePointPrefab) as GameObject;
			spriteLine	= Instantiate(spriteLinePrefab) as GameObject;
			spriteEnd	= Instantiate(spritePointPrefab) as GameObject;
			
			spriteStart.GetComponent<tk2dBaseSprite>().color = color;
			spriteLine.GetComponent<tk2dBaseSprite>().color = color;
			spriteEnd.GetComponent<tk2dBaseSprite>().color = color;
		}
		
		public void Move(Vector2 start, Vector2 end)
		{
			spriteStart.transform.position = start;
			spriteEnd.transform.position = end;
			
			var line =  (start - end);
			// The segment starts 40 units from start toward end and is 80 units shorter than the
			// line. From (0,0) to (100,0) it sits at (40,0) with height 20, and for lines under 80
			// units its height clamps to 0.
			spriteLine.transform.position = start + line.normalized * -LINE_SPACE;
			
			var sprite = spriteLine.GetComponent<tk2dTiledSprite>();
			sprite.dimensions = new Vector2(sprite.dimensions.x, Mathf.Clamp(line.magnitude - LINE_SPACE * 2, 0, Mathf.Infinity));
			
			sprite.transform.localRotation = Quaternion.Euler (new Vector3(0,0,line.Angle2D())); 
		}
		
		/// <summary>
		/// Keeps the current start point.
		/// </summary>
		public void Move(Vector2 end)
		{
			Move(spriteStart.transform.position, end);
		}	
		
		public Vector2 start
		{
			get { return (spriteStart.transform.position).To2(); }
		}
		
		public Vector2 end
		{
			get { return spriteEnd.transform.position.To2(); }
		}
		
		public void Clear()
		{
			if(spriteStart != null) Destroy(spriteStart);
			if(spriteEnd != null) Destroy(spriteEnd);
			if(spriteLine != null) Destroy(spriteLine);
		}
	}

	/// <summary>
	/// One active bonus icon. The Back animator's frames serve as a countdown whose visibility
	/// isTimeShow sets.
	/// </summary>
	public class BonusDetail
	{
		public string id;
		public GameObject icon;
		public tk2dSprite frontSprite;
		public tk2dSpriteAnimator backSprite;

		public BonusDetail(string id, GameObject icon, Transform parent, bool isTimeShow)
		{
			this.id = id;
			this.icon = Instantiate(icon) as GameObject;
			this.icon.transform.parent = parent;
			this.icon.transform.localRotation = Quaternion.identity;

			frontSprite = this.icon.transform.FindChild("Front").GetComponent<tk2dSprite>();
			backSprite = this.icon.transform.FindChild("Back").GetComponent<tk2dSpriteAnimator>();
			backSprite.SetFrame(0);
			backSprite.gameObject.SetActive(isTimeShow);
		}

		public float fill
		{
			// The frame index runs opposite to fill. With 8 frames, a fill of 0.25 sets frame
			// floor(8 × 0.75) = 6, which reads back as 1 − 6/8 = 0.25.
			get { return 1f - (float)backSprite.CurrentFrame / backSprite.CurrentClip.frames.Length; }
			set { backSprite.SetFrame(Mathf.FloorToInt(backSprite.CurrentClip.frames.Length * (1f - value))); }
		}
	}

	public bool isAllBonusAdd
	{
		get
		{
			// True once no bonus tween is pending and no bonus run is open.
			return _scoreBonusToAdd == 0 && _scoreBonusText == null;
		}
	}

	public Transform scoreTranform
	{
		get { return _scoreIcon; }
	}

	public float completeBar01
	{
		get { return _completeBar.Value; }
	}
	
	public bool isBeginScreenShow
	{
		get { return _beginSubScreen.isShow; }
	}
	
		
	public void OnSoundButtonClick(tk2dUIToggleButton button)
	{
		Ref.audioManager[AudioOption.GLOBAL].active = button.IsOn;
		Ref.audioManager.Save();
	}
	
	public void OnBackButtonClick()
	{
        ShowLoading();
		AppManager.LoadMenu();
	}

	public void OnRestartButtonClick()
	{
		ShowLoading();
		// The reload achievement counts only when no pixel was cut and the selected line is not
		// BLUE.
		if(!Ref.gridLevel.isCutSomePixel && Ref.level.selectLine != Labels.TypeLine.BLUE)
		{
			Ref.achi.IncrementAchievement(AchievementsManager.AchievementType.RELOAD_LEVEL_WITHOUT_CUT_PIXELS, 1);
		}
		AppManager.RestartScene();
	}

	public void OnLockNextButtonClick()
	{
		GetSubScreen<BuyBarrierSubScreen>().Show();
	}

	public void OnNextButtonClick()
	{	
		ShowLoading();
		AppManager.TryLoadNextGame();
	}

	public void OnNextBuyButtonClick()
	{
		GetSubScreen<BuyLocationSubScreen>().Show(Ref.level.currentLocation + 1);
	}
	
    public void ShowLoading()
	{
		// The loading sub-screen is looked up through Reference rather than this instance.
		Reference.Get<GameScreen>().GetSubScreen<LoadingSubScreen>().Show();
	}

	public void LoadFirstLevelAtLocation(int location)
	{
		GetSubScreen<LoadingSubScreen>().Show();
		// Converts a location to its first level number, so location 3 loads level 2 ×
		// levelPerLocation + 1.
		AppManager.LoadGame((location - 1) * Labels.levelPerLocation + 1);
	}

}
