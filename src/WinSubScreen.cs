/*
 * Runs the win panel for the level just played. Show locks the game screen and saves which stars
 * were stored before this run. It then tweens in the background, the buttons and three containers,
 * picks which next-level button variant to show, and animates stars that were earned in this run.
 * After that, _TimeScore moves the run's score into the level and total counters in chunks. Each
 * chunk flies as a pixel, and its arrival goes through the score setters, which can award the
 * score star. Each button's arrival starts a chain: _Step0_Complete emits grey pixels and lifts
 * the button, then _Step1_Complete makes it bob without end. All tweens ignore time scale, so they
 * play while the game is paused.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class WinSubScreen : UISubScreen {
	/// <summary>
	/// Star flags as stored before this run, filled in Show. Comparing them with Ref.level.GetStar
	/// finds stars earned in this run. Index 2 also turns true once the local score reaches the
	/// star threshold, which stops that star being awarded twice.
	/// </summary>
	private bool[] _stars = new bool[LevelManager.STAR_MAX];
	
	public GameObject pixelScore;
	public GameObject pixel;
	
	private tk2dBaseSprite _background;
	
	private Transform _container;
	
	private Transform _trTotalScoreCounter;
	private Transform _trLocalScoreCounter;
	
	private TextMesh _totalScoreText;
	private TextMesh _localScoreText;
	
	private int _localScore;
	private int _totalLevelScore;
	
	/// <summary>
	/// _saveScore is the stored best score for the level; _deltaScore is the run's score minus that
	/// value and is shown as the +/- text at the end.
	/// </summary>
	private int _saveScore;
	private int _deltaScore;
	private tk2dUIProgressBar _progressStar;
	
	private tk2dSprite _scoreStar;
	
	/// <summary>
	/// Set when the next button is shown; _Step0_Complete then emits pixels at two points instead
	/// of one central point.
	/// </summary>
	private bool _isButton3 = false;
	
	/// <summary>
	/// Caches the lookups that Show and the score setters depend on, so it has to run before either
	/// of them.
	/// </summary>
	private void OnAwake() {
		_container = transform.FindChild("Container");
		_background = _container.FindChild("Background").GetComponent<tk2dBaseSprite>();
		_progressStar = _container.FindChild("AlignContainer3/StarScore").GetComponent<tk2dUIProgressBar>();
		_scoreStar = _container.FindChild("AlignContainer3/StarScore/Star").GetComponent<tk2dSprite>();
	}
	
	public override bool isShow {
		get {
			return _container.gameObject.activeSelf;
		}
	}
	
	public override void Hide() {
		Reference.Get<GameScreen>().isLock = false;
		_container.gameObject.SetActive(false);
	}
	
	public override void Show() {
		Reference.Get<GameScreen>().isLock = true;
		
		_container.gameObject.SetActive(true);
		
		for (int i = 0; i < LevelManager.STAR_MAX; i++) {
			_stars[i] = Ref.storage.GetStar(Ref.level.currentLevel, i);
		}
		
		_saveScore = Ref.storage.GetLevelScore(Ref.level.currentLevel);
		// Read before _TimeScore starts lowering the game screen's score, so the delta reflects
		// the whole run.
		_deltaScore = Reference.Get<GameScreen>().score - _saveScore;
		
		float time = 1.5f;
		
		_background.color = new Color(0, 0, 0, 0);
		HOTween.To(_background, 
			time, new TweenParms().Prop("color", new Color(0, 0, 0, 1)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseOutCubic));
		
		// posX spaces the buttons. The next button starts at pointDown + (320, -320) and ends at
		// pointCenter + (160, -350); the back button mirrors it at -160.
		float posX = 80;
		
		Transform trNextButton = _container.FindChild("NextButton");
		Transform trBackMenuButton = _container.FindChild("BackMenu1Button");
		Transform trRestartButton = _container.FindChild("RestartLevel1Button");
		
		Transform trAlignContainer = _container.FindChild("AlignContainer");
		Transform trAlignContainer2 = _container.FindChild("AlignContainer2");
		Transform trAlignContainer3 = _container.FindChild("AlignContainer3");
		

		_trLocalScoreCounter = trAlignContainer2.FindChild("ScoreCounter");
		_localScoreText = _trLocalScoreCounter.FindChild("Text").GetComponent<TextMesh>();
		
		_trTotalScoreCounter = trAlignContainer.FindChild("TotalScoreCounter");
		_totalScoreText = _trTotalScoreCounter.FindChild("Text").GetComponent<TextMesh>();

		
		Vector3 pointCenter = _container.FindChild("CenterPoint").localPosition;
		Vector3 pointDown = _container.FindChild("DownPoint").localPosition;
		Vector3 pointUp = _container.FindChild("UpPoint").localPosition;
		
		// ---------------- NEXT --------------------
		
		if (AppManager.isCanLoadNextGame()) {
			// The last number passed to _Step0_Complete sets the sideways drift of the later lift:
			// 1 moves right 30, -1 moves left 30, 0 moves straight up.
			trNextButton.transform.localPosition = pointDown + new Vector3(posX, -posX, 0) * 4f;
			HOTween.To(trNextButton.transform, time, new TweenParms()
				.Prop("localPosition", pointCenter + new Vector3(posX * 2, 0, 0) + new Vector3(0, -350, 0))
				.OnComplete(_Step0_Complete, new object[] { trNextButton.transform, 1f })
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Ease(EaseType.EaseInCubic));
			
			// StarCount for barrier
			int newCountStars = 0;
			for (int i = 0; i < LevelManager.STAR_MAX; i++) {
				if (!_stars[i] && Ref.level.GetStar(i)) {
					newCountStars += 1;
				}
			}
			int needLevel = Ref.level.currentLevel + 1;
			// The lock variant is chosen when the level closes a barrier, is not the end of a
			// location, and the stars up to the next level plus this run's new stars are fewer
			// than the barrier needs, while costUnlockLevelCompleteBarrier is below the current
			// level.
			if (Labels.IsEndBarrier(Ref.level.currentLevel) && !Labels.IsEndLocation(Ref.level.currentLevel) &&
				Ref.storage.GetTotalStarOneToLevel(needLevel) + newCountStars < Labels.GetBarrierNeedStar(needLevel) &&
				Ref.storage.costUnlockLevelCompleteBarrier < Ref.level.currentLevel){
				
				trNextButton.FindChild("Unlock1Button").gameObject.SetActive(false);
				trNextButton.FindChild("BuyMore1Button").gameObject.SetActive(false);
				
				// ScoreCounter
				Transform trScoreCounter = trNextButton.FindChild("Lock1Button/ScoreCounter");
				trScoreCounter.FindChild("Text").GetComponent<TextMesh>().text = 
					Ref.storage.GetTotalStarOneToLevel(needLevel) + newCountStars + "/" + Labels.GetBarrierNeedStar(needLevel);
				trScoreCounter.localPosition = 
					trScoreCounter.localPosition.SetX(-Utils.GetSpriteBound(trScoreCounter).size.x / 2);
				
				// CrystalCounter
				TextMesh textMesh = trScoreCounter.FindChild("CrystalCounter/Text").GetComponent<TextMesh>();
				textMesh.text = Labels.ITEM_COST_UNLOCK_BARRIER.ToString();
				
				// The lock variant is taller, so the background lines are shifted and the
				// background is stretched to y scale 28 and moved down 90.
				this.Get<UIStretchTiledWinner>("Container/BackgroundLine1").offset -= 90f;
				this.Get<UIStretchTiledWinner>("Container/BackgroundLine2").offset += 5f;
				
				_background.scale = _background.scale.SetY(28);
				_background.transform.localPosition += new Vector3(0, -90, 0);
			}
			else if (Labels.IsLevelBuy(needLevel)) {
				// A level that passes IsLevelBuy keeps only Unlock1Button; the remaining case
				// keeps only BuyMore1Button.
				trNextButton.FindChild("Lock1Button").gameObject.SetActive(false);
				trNextButton.FindChild("BuyMore1Button").gameObject.SetActive(false);
			}
			else {
				trNextButton.FindChild("Unlock1Button").gameObject.SetActive(false);
				trNextButton.FindChild("Lock1Button").gameObject.SetActive(false);
			}
			_isButton3 = true;
		} else {
			trNextButton.gameObject.SetActive(false);
		}
		
		
		// ------------- BACK --------------- 
		Vector3 offset = Vector3.zero;
		if (!AppManager.isCanLoadNextGame()) {
			// With no next button, back and restart move right by 80, so they end at -80 and +80
			// around the centre instead of -160 and 0.
			offset = new Vector3(posX, 0, 0);
		}
		trBackMenuButton.transform.localPosition = pointDown + new Vector3(-posX, -posX, 0) * 4f + offset;
		HOTween.To(trBackMenuButton.transform, time, new TweenParms()
			.Prop("localPosition", pointCenter - new Vector3(posX * 2, 0, 0) + new Vector3(0, -350, 0) + offset)
			.OnComplete(_Step0_Complete, new object[] { trBackMenuButton.transform, -1f })
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseInCubic));
		
		// ------------ REPLAY --------------
		trRestartButton.transform.localPosition = pointDown + new Vector3(0, -posX, 0) * 4f + offset;
		HOTween.To(trRestartButton.transform, time, new TweenParms()
			.Prop("localPosition", pointCenter + new Vector3(0, 0, 0) + new Vector3(0, -350, 0) + offset)
			.OnComplete(_Step0_Complete, new object[] { trRestartButton.transform, 0f })
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseInCubic));
			
		// ------------------- AlignContainer ---------------
		trAlignContainer.transform.localPosition = pointUp;
		// The total-score container drops from UpPoint to 50 below the centre in 0.75 s; the
		// level-score container reaches 70 above the centre in 1.05 s.
		HOTween.To(trAlignContainer.transform, time/2, new TweenParms()
			.Prop("localPosition", pointCenter + new Vector3(0, 0, 0) + new Vector3(0, -50, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseOutBack));
		
		// ------------ AlignContainer2 -------------
		trAlignContainer2.transform.localPosition = pointUp;
		HOTween.To(trAlignContainer2.transform, time * 0.7f, new TweenParms()
			.Prop("localPosition", pointCenter + new Vector3(0, 0, 0) + new Vector3(0, 70, 0))
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseOutBack));
		
		// ------ AlignContainer3 --------------
		trAlignContainer3.localPosition = pointCenter + new Vector3(0, 110, 0);
		// Stars already stored appear at once; a stored score star also fills the progress bar.
		trAlignContainer3.FindChild("StarStand/Sprite").gameObject.SetActive(_stars[0]);
		trAlignContainer3.FindChild("StarMove/Sprite").gameObject.SetActive(_stars[1]);
		if (_stars[2]) {
			_progressStar.Value = 1;
			_scoreStar.gameObject.SetActive(true);
		}
	
		// ----------------------
		for (int i = 0; i < 2; i++) {
			if (!_stars[i] && Ref.level.GetStar(i)) {
				Transform item = null;
				if (i == 0) {
					item = trAlignContainer3.FindChild("StarStand/Sprite");
				}
				if (i == 1) {
					item = trAlignContainer3.FindChild("StarMove/Sprite");
				}
				item.gameObject.SetActive(true);
				tk2dBaseSprite sprite = item.GetComponent<tk2dBaseSprite>();
				item.transform.localScale = Vector3.one * 10;
				HOTween.To(item, 0.8f, new TweenParms().Prop("localScale", Vector3.one)
				.Delay(time + i).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInSine));
				
				sprite.color = sprite.color.SetA(0);
				HOTween.To(sprite, 0.8f, new TweenParms().Prop("color", sprite.color.SetA(1)).OnComplete(_Start_Complete, new object[] { sprite })
				.Delay(time + i).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInCirc));
			}
		}
		
		// From tweens start these three stands at UpPoint's world position and move them back to
		// where they were placed.
		HOTween.From(trAlignContainer3.FindChild("StarStand"), time * 1f, new TweenParms()
			.Prop("position", _container.FindChild("UpPoint").position)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseOutBack));
		
		HOTween.From(trAlignContainer3.FindChild("StarMove"), time * 1f, new TweenParms()
			.Prop("position", _container.FindChild("UpPoint").position)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseOutBack));
		
		HOTween.From(trAlignContainer3.FindChild("StarScore"), time * 0.5f, new TweenParms()
			.Prop("position", _container.FindChild("UpPoint").position)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.Ease(EaseType.EaseOutBack));
		
		// --------- Score ----------
		totalLevelScore = Ref.storage.totalScore;
		localLevelScore = Ref.storage.GetLevelScore(Ref.level.currentLevel);
		
		Invoke(_TimeScore, time * 0.7f);
		
	}

	
	/// <summary>
	/// Turns the star sprite into the pixel sprites returned by AppManager.DestroyPixel and
	/// animates them with LevelManager.AnimateDestroyByPixel, using a point 30 units below the
	/// star. Sorting order 201 draws these pixels over the panel.
	/// </summary>
	private void _Start_Complete(TweenEvent tweener) {
		tk2dBaseSprite sprite = (tweener.parms[0] as tk2dBaseSprite);
		List<tk2dSprite> sprites = AppManager.DestroyPixel(sprite, 1);
		
		Vector3 offset = new Vector3(0, -1, 0) * 30f;
		LevelManager.AnimateDestroyByPixel(sprites, sprite.transform.position + offset, 3000, 1, true);
		sprites.ForEach(x => x.SortingOrder = 201);
		
		Ref.sound.PlaySfx("PutStarWinner", 1);
	}
	
	private void _Step0_Complete(TweenEvent tweener) {
		float time = 0.8f;
		Transform t = tweener.parms[0] as Transform;
		float k = (float) tweener.parms[1];
		// The pixels are emitted at the final button row, 350 below the centre. This does not
		// depend on which button finished.
		Vector3 pointCenter = _container.FindChild("CenterPoint").localPosition;
		if (_isButton3) {
			_Emit(pointCenter + new Vector3(-80, -350, 0), transform);
			_Emit(pointCenter + new Vector3(80, -350, 0), transform);
		} else {
			_Emit(pointCenter + new Vector3(0, -350, 0), transform);
		}
		
		HOTween.To(t, time, new TweenParms()
			.Prop("localPosition", t.localPosition + new Vector3(30*k, 100, 0))
			.OnComplete(_Step1_Complete, new object[] { t })
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)				
			.Ease(EaseType.EaseOutSine));
	}
	
	private void _Step1_Complete(TweenEvent tweener) {
		Transform t = tweener.parms[0] as Transform;
		// Each button bobs 10 units up and back with its own random period of 1 to 2 seconds, so
		// the buttons drift out of step.
		HOTween.To(t, Random.value + 1, new TweenParms()
				.Prop("localPosition", t.localPosition + new Vector3(0, 10, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Loops(-1, LoopType.Yoyo)
				.Ease(EaseType.EaseInOutSine));
	}
	
	/// <summary>
	/// Spawns three grey pixels that drift up or down by 100 to 700 units and fade to clear over
	/// 1.1 to 2.2 seconds, then are destroyed.
	/// </summary>
	private void _Emit(Vector3 position, Transform parent) {
		Color colorBegin = Color.gray;
		Color colorFinal = Color.gray.ZeroA();
		colorFinal.a = 0;
		
		int count = 3;
		
		// NUMBER PIXEL
		Vector3 positionBegin = position;
		
		for (int i = 0; i < count; i++) {
			GameObject target = Instantiate(pixel) as GameObject;
			target.transform.parent = parent;
			// Random.Range with int arguments gives a vertical jitter from -40 to 39.
			target.transform.localPosition = positionBegin + new Vector3(0, Random.Range(-40, 40), 0);
			
			float time = (Random.value + 1) * 1.1f;
			
			float yDirection = Random.value > 0.5f ? 1 : -1;
			
			HOTween.To(target.transform, time, new TweenParms().Prop("localPosition", 
				target.transform.localPosition + new Vector3(Random.Range(-50f, 50f), Random.Range(100f, 700f) * yDirection, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseOutSine));
			
			tk2dBaseSprite s = target.GetComponent<tk2dBaseSprite>();
			s.color = colorBegin;
			s.scale = Vector3.one * 2;

			HOTween.To(s, time, new TweenParms().Prop("color", colorFinal)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseOutSine)
				.OnComplete(() => Destroy(target)));
		}
	}
	
	/// <summary>
	/// Moves up to 300 points per call out of the game screen's score and reschedules itself every
	/// 0.2 s while that score is still above _saveScore. With score 750 and _saveScore 100, the
	/// chunks are 300, 300 and 50. The next call finds no gap and shows the delta text.
	/// </summary>
	private void _TimeScore() {
		if (Reference.Get<GameScreen>().score > _saveScore) {
			Invoke(_TimeScore, 0.2f);
		}
		
		Vector3 posBegin = Reference.Get<GameScreen>().scoreTranform.position;
		Vector3 posEnd = _trLocalScoreCounter.FindChild("Icon").position;
		Transform t = _GetScorePixel(posBegin);
		
		float time = 0.8f;
		
		int countAdd = 300;
		
		if (Reference.Get<GameScreen>().score - _saveScore < countAdd) {
			countAdd = Reference.Get<GameScreen>().score - _saveScore;
		}
		
		if (countAdd > 0) {
			// The points leave the game score at once but are added to the counters only when the
			// pixel lands in _Pixel_Complete.
			Reference.Get<GameScreen>().score -= countAdd;
			HOTween.To(t, time, new TweenParms().Prop("position", posEnd) 
				.OnComplete(_Pixel_Complete, new object[] { t, countAdd })
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.Ease(EaseType.EaseInOutSine));
		} else {
			// No points fly, so the score pixel is not needed.
			Destroy(t.gameObject);
			// pos is the top-right screen corner in world space. The delta text slides in from
			// that x to its own position over one second while it fades to full alpha.
			Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height)).ZeroZ();
			
			TextMesh text = _trLocalScoreCounter.FindChild("AddText").GetComponent<TextMesh>();
			// A delta of -20 shows "-20" with SpriteLess. A delta of 0 shows "+0" with neither
			// icon.
			text.text = (_deltaScore < 0 ? "-" : "+") + Mathf.Abs(_deltaScore);
			Transform tIcon = text.transform.FindChild("TextIcon");
			
			// The icon is placed 35 units past the end of the text, so it follows the text's
			// width.
			tIcon.localPosition = tIcon.localPosition.SetX(text.Size().x + 35f);
			tIcon.FindChild("SpriteLess").gameObject.SetActive(_deltaScore < 0);
			tIcon.FindChild("SpriteMore").gameObject.SetActive(_deltaScore > 0);
						
			HOTween.From(text.transform, 1.0f, new TweenParms().Prop("localPosition", text.transform.localPosition.SetX(pos.x))
			  .UpdateType(UpdateType.TimeScaleIndependentUpdate)
			  .Ease(EaseType.EaseInOutBack));
			
			HOTween.To(text, 1.0f, new TweenParms().Prop("color", text.color.SetA(1))
			  .UpdateType(UpdateType.TimeScaleIndependentUpdate)
			  .Ease(EaseType.EaseInOutSine));
		}
	}
	
	private Transform _GetScorePixel(Vector3 start) {
		Transform t = (Instantiate(pixelScore, start, Quaternion.identity) as GameObject).transform;
		// Sorting order 204 draws the flying score pixel over the star pixels at 201.
		t.GetComponent<tk2dBaseSprite>().SortingOrder = 204;
		return t;
	}
	
	private void _Pixel_Complete(TweenEvent tweener) {
		Transform t = tweener.parms[0] as Transform;
		Destroy(t.gameObject);
		
		int v = (int) tweener.parms[1];
		// Both counters grow by the chunk through their setters. This is how the local counter can
		// cross the star threshold during the transfer.
		localLevelScore += v;
		totalLevelScore += v;
		
		// A short yoyo of two loops scales the counter up to 1.1 and back on each arrival.
		HOTween.To(_trLocalScoreCounter, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 1.1f)
		.UpdateType(UpdateType.TimeScaleIndependentUpdate).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseOutSine));
		Ref.sound.PlaySfx("GetScoreWinner", 1);
	}
	
	protected override void _OnButtonClick(string id) {
		// Ids not listed here are ignored.
		switch (id) {
		case "BackMenu1": Reference.Get<GameScreen>().OnBackButtonClick(); break;
		case "Unlock1": Reference.Get<GameScreen>().OnNextButtonClick(); break;
		case "Lock1": Reference.Get<GameScreen>().OnLockNextButtonClick(); break;
		case "BuyMore1": Reference.Get<GameScreen>().OnNextBuyButtonClick(); break;
		case "RestartLevel1": Reference.Get<GameScreen>().OnRestartButtonClick(); break;
		}
	}
	
	public int localLevelScore {
		set {
			_localScore = value;
			_localScoreText.text = _localScore.ToString("0000");
			if (!_stars[2]) {
				// The bar shows the fraction of the threshold reached, for example 450 of 900
				// gives 0.5. On reaching the threshold, the score star is shown, pulses to scale 3
				// and back, and then bursts through _Start_Complete.
				_progressStar.Value = (float) _localScore / Ref.level.needScoreToStar;
				if (_localScore >= Ref.level.needScoreToStar) {
					_stars[2] = true;
					_scoreStar.gameObject.SetActive(true);
					HOTween.To(_scoreStar.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one * 3)
						.Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutSine)
						.OnComplete(_Start_Complete, new object[] { _scoreStar })
						.UpdateType(UpdateType.TimeScaleIndependentUpdate));
				}
			}
		}
		get {
			return _localScore;
		}
	}
	
	public int totalLevelScore {
		set {
			_totalLevelScore = value;
			// The total is zero-padded to six digits, and its parent is moved left by half the
			// text width so the number stays centred as it grows.
			_totalScoreText.text = _totalLevelScore.ToString("000000");
			_totalScoreText.transform.parent.localPosition = new Vector3(-_totalScoreText.Size().x/2, 0, 0);
		}
		get {
			return _totalLevelScore;
		}
	}
}
