/*
 * Plays the level-intro sequence: two tiles showing the level's two digits fly in from opposite
 * screen corners, slide past each other, then fly out while the background fades, after which the
 * app is notified and the screen hides. Show locks the game screen and polls every 0.1 s until no
 * level is loading; then _Start begins the tween chain _Step0_Complete, _Step1_Complete, _MoveOut
 * and _Step2_Complete. When currentLevel is above 2 it also lays out start-bonus slots and bought
 * colour lines. If a bonus is ready or three or more lines are bought, the tiles wait in the
 * middle until Play or Escape sets _isPlayPressed and _Update sends them out. Bonuses selected by
 * then are applied and saved as the tiles leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class BeginSubScreen : UISubScreen {
	public float timeShow = 1;
	/// <summary>
	/// Prefab cloned 20 times per burst in _Emit; each clone is destroyed when its fade finishes.
	/// </summary>
	public GameObject pixel;

	/// <summary>
	/// World-unit offset used to place tiles beyond the screen corners and to space and shift them
	/// in the middle.
	/// </summary>
	float _size = 160;
	/// <summary>
	/// Digit text of each tile; the parent transform of each entry is the tile that gets moved,
	/// scaled and faded.
	/// </summary>
	TextMesh[] _numbers = new TextMesh[2];
	/// <summary>
	/// One entry per "_Bonus" child found in _TryShowBonus; stays empty when currentLevel is 2 or
	/// less, which makes _TryHideBonus a no-op.
	/// </summary>
	List<BonusVisual> _visualBonus = new List<BonusVisual>();
	tk2dBaseSprite _background;

	/// <summary>
	/// Set by OnPlayButtonClick; together with _countCompleteNumbers reaching 2 it lets _Update
	/// move the waiting tiles out.
	/// </summary>
	bool _isPlayPressed;
	/// <summary>
	/// Decided once in _Start; true means the tiles stop in the middle and the bonus loop in
	/// _RefreshBonusAll keeps rescheduling itself.
	/// </summary>
	bool _isOpenBonus;
	/// <summary>
	/// Guards _Step2_Complete, which is reached twice because each of the two _MoveOut calls starts
	/// its own background fade.
	/// </summary>
	bool _isSingleMessageHide;
	/// <summary>
	/// Guards the one-time bonus and line hiding and the BEGIN_SCREEN_START_HIDE message, since
	/// _MoveOut runs once per tile.
	/// </summary>
	bool _isSingleStartHide;
	/// <summary>
	/// Counts tiles that finished _Step1_Complete while bonuses are open; _Update resets it to 0
	/// after moving both out.
	/// </summary>
	int _countCompleteNumbers;
	/// <summary>
	/// True while the reload button is shown and some bonus still recharges; _Update slides the
	/// button away once all are ready.
	/// </summary>
	bool _isOpenFreeBonusButton;
	/// <summary>
	/// True only on the tutorial bonus level until the first touch restores the faded digits and
	/// play button.
	/// </summary>
	bool _isFirstShowBonus;
	/// <summary>
	/// Horizontal spacing between bonus slots; also the x that colour lines slide to when hidden.
	/// </summary>
	const float BONUS_WIDTH = 220;
	/// <summary>
	/// Resting y of the bonus row; slots start at -BONUS_BORDER and rise to it, and a selected slot
	/// sits 100 above it.
	/// </summary>
	const float BONUS_BORDER = 143;

	void OnAwake() {
		// Formats as two digits, so level 7 gives "07"; each character goes into one of the two
		// tiles.
		string digits = Labels.GetLevelInLocation(Ref.level.currentLevel).ToString("00");
		Color color = Ref.level.levelColor;

		_background = transform.FindChild("Background").GetComponent<tk2dBaseSprite>();

		for(int i = 0; i < digits.Length; i++) {
			transform.FindChild("Number" + i + "/Front").GetComponent<tk2dBaseSprite>().color = color;
		}

		for(int i = 0; i < digits.Length; i++) {
			_numbers[i] = transform.FindChild("Number" + i + "/Text").GetComponent<TextMesh>();
		}

		for(int i = 0; i < digits.Length; i++) {
			_numbers[i].text = digits[i].ToString();
		}

		// Tints the loading icon front with the level colour; _Start fades it out.
		this.Get<tk2dSprite>("CenterPoint/LoadingIco/LoadingFront").color = color;
	}

	public override void Show() {
		Reference.Get<GameScreen>().isLock = true;
		gameObject.SetActive(true);

		// Tiles stay hidden until _Start has positioned them off screen, so they never appear at
		// their scene positions.
		_numbers[0].transform.parent.gameObject.SetActive(false);
		_numbers[1].transform.parent.gameObject.SetActive(false);

		Invoke(_GapStart, 0.1f);
	}

	void _GapStart() {
		// Re-polls every 0.1 s while a level is loading, so the camera and level data read in
		// _Start are those of the new level.
		if(Application.isLoadingLevel) {
			Invoke(_GapStart, 0.1f);
		} else {
			_Start();
		}
	}

	void _Start() {
		// Bottom-left and top-right screen corners in world space, with z cleared so tile
		// positions stay on z = 0.
		Vector3 point1 = Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).ZeroZ();
		Vector3 point2 = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height)).ZeroZ();
		Vector3 centerPoint = (point1 + point2) / 2;
		Vector3 middlePoint = centerPoint;

		_numbers[0].transform.parent.gameObject.SetActive(true);
		_numbers[1].transform.parent.gameObject.SetActive(true);

		// Tile 0 starts _size beyond the bottom-left corner and tile 1 beyond the top-right, so
		// both enter from outside the view.
		_numbers[0].transform.parent.position = point1 + new Vector3(-_size, -_size);
		_numbers[1].transform.parent.position = point2 + new Vector3(_size, _size);

		float timeShow1 = 0.6f;

		tk2dSprite centerSprite = this.Get<tk2dSprite>("CenterPoint/LoadingIco/Loading");
		// The loading icon layers fade out in half the fly-in time, 0.3 s, and are then
		// deactivated by _HideByEndAnimation.
		HOTween.To(centerSprite, timeShow1/2, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInOutSine).OnComplete(_HideByEndAnimation, centerSprite.gameObject));
		tk2dSprite centerSpriteFront = this.Get<tk2dSprite>("CenterPoint/LoadingIco/LoadingFront");
		HOTween.To(centerSpriteFront, timeShow1/2, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInOutSine).OnComplete(_HideByEndAnimation, centerSpriteFront.gameObject));

		// Tiles meet beside each other with a vertical offset: with _size 160 tile 0 stops at
		// center minus (160, 80) and tile 1 at center plus (160, 80); the index passed on tells
		// _Step0_Complete which tile finished.
		HOTween.To(_numbers[0].transform.parent, timeShow1, new TweenParms().Prop("position", middlePoint - new Vector3(_size, _size / 2)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInCubic).OnComplete(_Step0_Complete, 0));
		HOTween.To(_numbers[1].transform.parent, timeShow1, new TweenParms().Prop("position", middlePoint + new Vector3(_size, _size / 2)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInCubic).OnComplete(_Step0_Complete, 1));

		if(Ref.level.currentLevel > 2) {
			// Bonuses count as open when any stored bonus has finished recharging or at least
			// three colour lines are bought; this must be set before _TryShowBonus reads it.
			_isOpenBonus = _IsNeedOpenBonus() || Ref.iap.GetBuyColorLines().Length >= 3;
			_TryShowBonus();
			_TryShowColorLines();
		}
	}

	/// <summary>
	/// Generic OnComplete handler that deactivates the GameObject passed as the tween's first
	/// parameter.
	/// </summary>
	void _HideByEndAnimation(TweenEvent e) {
		(e.parms[0] as GameObject).SetActive(false);
	}

	/// <summary>
	/// Sprays 20 fading particles from a point 144 units right of the given position, scattered
	/// from -40 to 39 units vertically.
	/// </summary>
	void _Emit(Vector3 position) {
		Color from = Ref.level.levelColor;
		Color to = Ref.level.levelColor;
		to.a = 0;


		int emitCount = 20;
		Vector3 startPoint = position + new Vector3(_size - 16, 0);
		for(int i = 0; i < emitCount; i++) {
			GameObject pixe = Instantiate(pixel, startPoint + new Vector3(0, UnityEngine.Random.Range(-40, 40)), Quaternion.identity) as GameObject;

			// Each particle lives between 1.1 and 2.2 s; the same duration drives its movement and
			// its fade, so it is destroyed when it stops moving.
			float times = (UnityEngine.Random.value + 1) * 1.1f;
			// One sign is used for both axes, so each particle drifts up-right or down-left,
			// 50–100 units sideways and 100–700 units vertically.
			float factor = UnityEngine.Random.value > 0.5f ? 1 : -1;
			HOTween.To(pixe.transform, times, new TweenParms().Prop("localPosition", pixe.transform.localPosition + new Vector3(factor * UnityEngine.Random.Range(50f, 100f), UnityEngine.Random.Range(100f, 700f) * factor)).UpdateType(UpdateType.TimeScaleIndependentUpdate).AutoKill(true).Ease(EaseType.EaseOutSine));

			tk2dBaseSprite sprite = pixe.GetComponent<tk2dBaseSprite>();
			sprite.color = from;
			HOTween.To(sprite, times, new TweenParms().Prop("color", to).UpdateType(UpdateType.TimeScaleIndependentUpdate).AutoKill(true).OnComplete(x => {
				UnityEngine.Object.Destroy((x.parms[0] as Component).gameObject);
			}, sprite).Ease(EaseType.EaseOutSine));
		}
	}

	/// <summary>
	/// Runs once per tile after the fly-in: the tiles slide past each other vertically and shrink
	/// to 0.8 over 1.6 s.
	/// </summary>
	void _Step0_Complete(TweenEvent tweener) {
		float timeShow1 = 1.6f;
		int index = (int)tweener.parms[0];
		Transform tile = _numbers[index].transform.parent;
		// Tile 0 moves up by _size and tile 1 down, so from (-160, -80) and (160, 80) around the
		// center they end at (-160, 80) and (160, -80).
		HOTween.To(tile, timeShow1, new TweenParms().Prop("localPosition", tile.localPosition - new Vector3(0, index == 0 ? -_size : _size)).UpdateType(UpdateType.TimeScaleIndependentUpdate).OnComplete(_Step1_Complete, index).Ease(EaseType.EaseOutCubic));
		HOTween.To(tile, timeShow1, new TweenParms().Prop("localScale", Vector3.one * 0.8f).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseOutCubic));

		// Only tile 0 emits, so one particle burst comes out per intro.
		if(index == 0) {
			_Emit(tile.position);
		}

		Ref.sound.PlaySfx("LevelPlaneBoom", 0.5f);
	}

	/// <summary>
	/// Without open bonuses each tile leaves right away; otherwise it is counted and waits for
	/// _Update to see Play pressed and both tiles done.
	/// </summary>
	void _Step1_Complete(TweenEvent tweener) {
		int index = (int)tweener.parms[0];
		if(!_isOpenBonus) {
			_MoveOut(index);
		} else {
			_countCompleteNumbers++;
		}
	}

	/// <summary>
	/// Sends one tile off screen and fades the background; called once per tile, so the one-time
	/// work below needs the flag.
	/// </summary>
	void _MoveOut(int index) {
		Vector3 point1 = Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).ZeroZ();
		Vector3 point2 = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height)).ZeroZ();
		Vector3 size = point2 - point1;

		float timeShow2 = 0.4f;

		Transform tr = _numbers[index].transform.parent;
		// Half the larger screen side in world units; for a 1080 by 1920 unit view this is 960,
		// enough to clear the screen along the diagonal.
		float maxLength = Mathf.Max(size.x, size.y) / 2;
		// Tile 0 moves by (-maxLength, +maxLength) to the upper left and tile 1 by (+maxLength,
		// -maxLength) to the lower right.
		HOTween.To(tr, timeShow2, new TweenParms().Prop("localPosition", tr.localPosition - new Vector3(index == 0 ? maxLength : -maxLength, index == 0 ? -maxLength : maxLength)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseOutCubic));
		HOTween.To(_background, timeShow2, new TweenParms().Prop("color", new Color(0, 0, 0, 0)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseOutCubic).OnComplete(_Step2_Complete));

		if(!_isSingleStartHide) {
			_isSingleStartHide = true;
			// Hiding bonuses here is where selected bonuses are applied, so it happens before
			// _Step2_Complete hides the screen.
			_TryHideBonus();
			_TryHideColorLines();
			Ref.mess.Send(GameEvent.BEGIN_SCREEN_START_HIDE);
		}
	}

	void _Step2_Complete(TweenEvent tweener) {
		if(!_isSingleMessageHide) {
			_isSingleMessageHide = true;
			// The app is told the intro finished before Hide sends BEGIN_SCREEN_HIDE.
			Ref.app.OnCompleteShowLevelScreen();
			Hide();
		}
	}

	public override void Hide() {
		Reference.Get<GameScreen>().isLock = false;
		gameObject.SetActive(false);
		// The message channel may be null here, so the hide message is only sent when it exists.
		if(Ref.mess != null) {
			Ref.mess.Send(GameEvent.BEGIN_SCREEN_HIDE);
		}
	}

	/// <summary>
	/// With three or more bought lines shows a picker; with two it selects the one that is not
	/// GRAY; with one it selects that one; with none it leaves the selection unchanged.
	/// </summary>
	void _TryShowColorLines() {
		var colorLines = Ref.iap.GetBuyColorLines();
		if(colorLines.Length >= 3) {
			var colorLineIds = Ref.iap.GetColorLineIds();

			Transform root = transform.FindChild("RightPoint/SelectLine");
			root.gameObject.SetActive(true);
			root.localPosition = new Vector3(-45, Ref.levelCamera.view.height / 2 - 25);

			Transform[] selectLines = root.GetChilds();
			const float border = 130;

			// First needs Ref.level.selectLine to appear in the id list and its name to match a
			// child, or it throws.
			var selectedType = colorLineIds.First(p => p.Item2 == Ref.level.selectLine);
			var selectedLine = selectLines.First(p => p.gameObject.name == selectedType.Item1);

			int index = 0;
			for(int i = 0; i < selectLines.Length; i++) {
				bool exsists = colorLines.Any(p => p.Item1 == selectLines[i].gameObject.name);
				if(exsists) {
					// Bought lines stack 130 apart and slide in from 230 to the right, each 0.2 s
					// after the previous; the third one starts at (230, -260) and arrives at (0,
					// -260) after a 0.4 s delay.
					selectLines[i].localPosition = new Vector3(border + 100, -index * border);
					HOTween.To(selectLines[i], 1, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(0, -index * border)).Ease(EaseType.EaseOutBack).Delay(index * 0.2f).AutoKill(true));

					// The current line's inner container is shifted to (-60, -30), the same offset
					// OnSelectLineButtonClick gives a picked line.
					if(selectedLine == selectLines[i]) {
						Transform child = selectLines[i].GetChild(0);
						HOTween.Kill(child);
						HOTween.To(child, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(-60, -30)).Ease(EaseType.EaseInOutSine).AutoKill(true));
					}

					index++;
				} else {
					// Lines not bought are deactivated, which also keeps them out of
					// _TryHideColorLines.
					selectLines[i].gameObject.SetActive(false);
				}
			}
		} else if(colorLines.Length == 2) {
			Ref.level.selectLine = colorLines.First(p => !(p.Item2 == Labels.TypeLine.GRAY)).Item2;
		} else if(colorLines.Length == 1) {
			Ref.level.selectLine = colorLines[0].Item2;
		}
	}

	/// <summary>
	/// Skips when the picker was never shown; otherwise each visible line slides to x =
	/// BONUS_WIDTH, staggered by 0.05 s.
	/// </summary>
	void _TryHideColorLines() {
		Transform root = transform.FindChild("RightPoint/SelectLine");
		if(root.gameObject.activeSelf) {
			Transform[] actives = root.GetChilds().Where(p => p.gameObject.activeSelf).ToArray();

			const float border = BONUS_WIDTH;

			for(int index = 0; index < actives.Length; index++) {
				HOTween.Kill(actives[index]);
				HOTween.To(actives[index], 0.2f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(border, actives[index].localPosition.y)).Ease(EaseType.EaseOutBack).Delay(index * 0.05f).AutoKill(true));
			}
		}
	}

	/// <summary>
	/// Builds a BonusVisual for each child whose name ends in "_Bonus" and slides the row up into
	/// place; then shows or hides the play and reload buttons depending on _isOpenBonus.
	/// </summary>
	void _TryShowBonus() {
		Transform root = transform.FindChild("DownPoint/SelectBonus");
		root.gameObject.SetActive(true);
		// Child names must be at least six characters long for Substring to work; the
		// six-character suffix is stripped to get the bonus id.
		Transform[] childs = root.GetChilds().Where(p => p.name.Substring(p.name.Length - 6) == "_Bonus").ToArray();
		var startTimeBonusDetail = Ref.storage.GetTimeBonus();

		for(int i = 0; i < childs.Length; i++) {
			string id = childs[i].name.Remove(childs[i].name.Length - 6);
			// Both label and storage data must contain this id, since First throws otherwise.
			_visualBonus.Add(new BonusVisual(id, childs[i], Labels.startBonus.First(p => p.id == id), startTimeBonusDetail.First(p => p.id == id)));

			const float timeAppear = 0.2f;
			// Centers the row on x = 0: with three slots delta is -1, 0, 1, giving x of -220, 0
			// and 220; with four it is -1.5 to 1.5.
			float delta = i - (childs.Length / 2f - 0.5f);
			childs[i].localPosition = new Vector3(delta * BONUS_WIDTH, BONUS_BORDER, 0);
			// From tweens start 286 lower, at -BONUS_BORDER, and rise to the row, each slot 0.2 s
			// after the previous.
			HOTween.From(childs[i], 1, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", childs[i].localPosition.SetY(childs[i].localPosition.y - 286)).Ease(EaseType.EaseOutBack).Delay(i * timeAppear).AutoKill(true));
		}

		Transform playButton = root.FindChild("PlayButton");
		Transform reloadButton = root.FindChild("ReloadButton");

		if(_isOpenBonus) {
			// On the tutorial bonus level descriptions are shown and the digits and portrait play
			// button are dimmed, so the bonuses stand out until the first touch.
			_isFirstShowBonus = (Ref.level.currentLevel == Labels.levelTutorialBonus);

			for(int i = 0; i < _visualBonus.Count; i++) {
				_visualBonus[i].Description(_isFirstShowBonus);
			}
			if(_isFirstShowBonus) {
				for(int i = 0; i < _numbers.Length; i++) {
					var actives = _numbers[i].transform.parent.GetComponentsInChildren<tk2dSprite>();
					for(int k = 0; k < actives.Length; k++) {
						HOTween.To(actives[k], 1, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", actives[k].color.SetA(0.1f)).Delay(0.5f).AutoKill(true));
					}
				}

				if(!Reference.Get<PortailScreen>().isLandscapeView) {
					tk2dSprite sprite = playButton.GetComponent<tk2dSprite>();
					HOTween.To(sprite, 1, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", sprite.color.SetA(0.2f)).Delay(0.5f).AutoKill(true));
				}
			}

			// While some bonus still recharges the reload button stays, its icon bobbing 10 units
			// up and down forever; _Update removes it once all are ready.
			if(!_IsAllOpenBonus()) {
				reloadButton.GetChild(0).localPosition = new Vector3(0, -10, 0);
				HOTween.To(reloadButton.GetChild(0), 1.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(0, 10, 0)).Loops(-1, LoopType.Yoyo).Ease(EaseType.EaseInOutSine).AutoKill(true));

				_isOpenFreeBonusButton = true;
			} else {
				reloadButton.gameObject.SetActive(false);
			}

			if(Reference.Get<PortailScreen>().isLandscapeView) {
				// первое появление
				playButton.localPosition = new Vector3(Ref.levelCamera.view.width / 2 - 80, 80);
				HOTween.From(playButton, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", playButton.localPosition.SetX(playButton.localPosition.x + 300)).Ease(EaseType.EaseOutSine).Delay(0.2f).AutoKill(true));
				// первое появление
				reloadButton.localPosition = new Vector3(-Ref.levelCamera.view.width / 2 + 80, 80);
				HOTween.From(reloadButton, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", reloadButton.localPosition.SetX(reloadButton.localPosition.x - 300)).Ease(EaseType.EaseOutSine).Delay(0.2f).AutoKill(true));
			} else {
				Rect view = Ref.levelCamera.view;
				Vector3 center = new Vector3(view.x + view.width / 2, view.y + view.height / 2);
				// первое появление
				playButton.position = center + new Vector3(-115, -250);
				playButton.GetComponent<tk2dSprite>().scale = new UnityEngine.Vector3(3.2f, 3.2f, 1);
				HOTween.From(playButton, 1, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("position", playButton.position + new Vector3(-view.width / 2, -1000)).Ease(EaseType.EaseInSine).OnComplete(_AnimPlayButton_State0, playButton).Delay(0.2f).AutoKill(true));

				if(!_IsAllOpenBonus()) {
					// первое появление
					reloadButton.localPosition = new Vector3(-Ref.levelCamera.view.width / 2 + 80, Ref.levelCamera.view.height - 80);
					HOTween.From(reloadButton, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", reloadButton.localPosition.SetX(reloadButton.localPosition.x - 300)).Ease(EaseType.EaseOutSine).Delay(0.2f).AutoKill(true));

					_isOpenFreeBonusButton = true;
				} else {
					reloadButton.gameObject.SetActive(false);
				}
			}
		} else {
			playButton.gameObject.SetActive(false);
			reloadButton.gameObject.SetActive(false);

			for(int i = 0; i < _visualBonus.Count; i++) {
				_visualBonus[i].Description(false);
			}
		}

		// Starts the countdown refresh, which repeats every 0.5 s while bonuses are open.
		_RefreshBonusAll();

	}

	/// <summary>
	/// True when no bonus needs more than 1 second of recharge; an empty list also gives true.
	/// </summary>
	bool _IsAllOpenBonus() {
		if(_visualBonus != null) {
			for(int i = 0; i < _visualBonus.Count; i++) {
				if(_visualBonus[i].timeToRecharge > 1) {
					return false;
				}
			}
		}
		return true;
	}

	void _AnimPlayButton_State0(TweenEvent par) {
		Rect view = Ref.levelCamera.view;
		Vector3 center = new Vector3(view.x + view.width / 2, view.y + view.height / 2);

		Transform playButton = (par.parms[0] as Transform);
		HOTween.To(playButton, 1, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("position", center + new Vector3(-160, -250)).Ease(EaseType.EaseOutCubic).AutoKill(true));
	}

	/// <summary>
	/// Applies each selected bonus and slides the others down to -BONUS_BORDER; storage is saved
	/// only if at least one bonus was applied.
	/// </summary>
	void _TryHideBonus() {
		if(_visualBonus.Count > 0) {
			// Reset first so the flag ends true only when some bonus in this pass was selected.
			Ref.level.isUseStartBonus = false;
			for(int i = 0; i < _visualBonus.Count; i++) {
				_visualBonus[i].HideDescription();

				if(_visualBonus[i].isSelect) {
					_HideBonusAndAdd(_visualBonus[i]);
					Ref.level.isUseStartBonus = true;
				} else {
					const float timeAppear = 0.2f;

					HOTween.Kill(_visualBonus[i].root);
					HOTween.To(_visualBonus[i].root, timeAppear, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", _visualBonus[i].root.localPosition.SetY(-BONUS_BORDER)).Delay(i * 0.05f).Ease(EaseType.EaseInSine).AutoKill(true));
				}
			}

			if(Ref.level.isUseStartBonus) {
				Ref.storage.Save();
			}
		}
	}

	/// <summary>
	/// Activates the bonus in the level at the button's world position, marks it used, then shrinks
	/// the slot to 0.4 while its sprites and texts fade over 0.2 to 0.4 s.
	/// </summary>
	void _HideBonusAndAdd(BonusVisual visualBonus) {
		Transform bonus = visualBonus.root;
		// Children are collected before the button is deactivated; GetComponentsInChildren skips
		// inactive objects by default.
		tk2dSprite[] active = bonus.GetComponentsInChildren<tk2dSprite>();
		TextMesh[] texts = bonus.GetComponentsInChildren<TextMesh>();
		Transform button = bonus.FindChild("Button");

		// apply bonus
		Ref.level.AddActiveBonus(visualBonus.id, (Vector2)button.position, true);
		Ref.startTimeBonus.UseBonus(visualBonus.id);

		button.gameObject.SetActive(false);

		const float timeAppear = 0.4f;
		const float timeFade = 0.2f;

		HOTween.Kill(bonus);
		HOTween.To(bonus, timeAppear, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localScale", Vector3.one * 0.4f).Ease(EaseType.EaseInSine));
		for(int i = 0; i < active.Length; i++) {
			HOTween.To(active[i], (UnityEngine.Random.value + 1) * timeFade, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", Color.white.SetA(0)).Ease(EaseType.EaseInSine));
		}

		for(int i = 0; i < texts.Length; i++) {
			HOTween.To(texts[i], (UnityEngine.Random.value + 1) * timeFade, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", Color.white.SetA(0)).Ease(EaseType.EaseInSine));
		}
	}

	/// <summary>
	/// Per-slot view state: the slot's transform and its parts, the label and stored recharge data,
	/// the selection flag and whether the description is showing.
	/// </summary>
	class BonusVisual {
		public bool isSelect;

		public string id;
		public Transform root;
		public TextMesh text;

		public StorageProperty.StartLevelTimeBonusDetail storageBonusDetail;
		public Labels.StartLevelBonusDetail labelBonusDetail;

		public GameObject backgroundClose;
		public GameObject backgroundOpen;
		public GameObject[] anims;

		public GameObject desc;
		bool _isDescShow;

		public BonusVisual(string id, Transform root, Labels.StartLevelBonusDetail labelBonusDetail, StorageProperty.StartLevelTimeBonusDetail storageBonusDetail) {
			this.id = id;
			this.root = root;
			this.text = root.FindChild("BackgroundClose/Time").GetComponent<TextMesh>();
			this.labelBonusDetail = labelBonusDetail;
			this.storageBonusDetail = storageBonusDetail;
			this.backgroundClose = root.FindChild("BackgroundClose").gameObject;
			this.backgroundOpen = root.FindChild("BackgroundOpen").gameObject;
			this.anims = root.FindChilds("Anim").Select(p => p.gameObject).ToArray();
			this.desc = root.FindChild("Desc").gameObject;

			this.isSelect = false;
		}

		/// <summary>
		/// Seconds left until ready: recharge factor minus stored elapsed seconds; for 600 and 590
		/// this gives 10. The rest of the class treats 1 or less as ready.
		/// </summary>
		public double timeToRecharge {
			get {
				return labelBonusDetail.timeRechargeFactor - storageBonusDetail.secondsTimeDelta;
			}
		}

		public void HideDescription() {
			// Fades only a description that Description(true) showed, so repeated calls start no
			// new fades.
			if(desc.activeSelf && _isDescShow) {
				_isDescShow = false;

				tk2dSprite descSprite = desc.GetComponent<tk2dSprite>();
				TextMesh descText = desc.transform.Find("Desc").GetComponent<TextMesh>();

				HOTween.Kill(descSprite);
				HOTween.To(descSprite, 0.3f, new TweenParms().Prop("color", Color.white.SetA(0)).UpdateType(UpdateType.TimeScaleIndependentUpdate).AutoKill(true));

				HOTween.Kill(descText);
				HOTween.To(descText, 0.3f, new TweenParms().Prop("color", Color.white.SetA(0)).UpdateType(UpdateType.TimeScaleIndependentUpdate).AutoKill(true));
			}
		}

		/// <summary>
		/// The description starts fully transparent and fades to white over 2 s; with false it is
		/// simply deactivated.
		/// </summary>
		public void Description(bool isActive) {
			desc.SetActive(isActive);
			_isDescShow = isActive;
			if(isActive) {
				tk2dSprite descSprite = desc.GetComponent<tk2dSprite>();
				TextMesh descText = desc.transform.Find("Desc").GetComponent<TextMesh>();

				descSprite.color = Color.white.SetA(0);
				descText.color = Color.white.SetA(0);

				HOTween.To(descSprite, 2, new TweenParms().Prop("color", Color.white).UpdateType(UpdateType.TimeScaleIndependentUpdate).AutoKill(true));
				HOTween.To(descText, 2, new TweenParms().Prop("color", Color.white).UpdateType(UpdateType.TimeScaleIndependentUpdate).AutoKill(true));
			}
		}
	}

	void OnDisable() {
		// Stops pending Invoke calls on this component, such as the loading poll and the bonus
		// refresh loop, when it is deactivated.
		CancelInvoke();
	}

	protected override void _Update() {
		// Escape skips bonus choice: all selections are cleared and Play is pressed, unless the
		// recharge screen is open.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(!Reference.Get<RechargeSubScreen>().isShow) {
				for(int i = 0; i < _visualBonus.Count; i++) {
					_visualBonus[i].isSelect = false;
				}
				OnPlayButtonClick(null);
			}
		}

		// Both tiles must have finished _Step1_Complete; resetting the count stops _MoveOut from
		// running again on later frames.
		if(_isPlayPressed && _countCompleteNumbers == 2) {
			for(int i = 0; i < _numbers.Length; i++) {
				_MoveOut(i);
			}
			_countCompleteNumbers = 0;
		}

		// Once every bonus is ready the reload button slides 300 units left, and the flag ensures
		// this happens only once.
		if(_isOpenFreeBonusButton && _IsAllOpenBonus()) {
			_isOpenFreeBonusButton = false;
			Transform reloadButton = transform.FindChild("DownPoint/SelectBonus/ReloadButton");
			HOTween.To(reloadButton, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", reloadButton.localPosition + new Vector3(-300, 0, 0)).Ease(EaseType.EaseOutSine).AutoKill(true));
		}

		if(_isFirstShowBonus) {
			// The first touch ends the tutorial dimming: descriptions fade out and digits and play
			// button return to full alpha.
			if(touches.Any(p => p.phase == TouchPhase.Began) && Ref.level.currentLevel == Labels.levelTutorialBonus) {
				for(int i = 0; i < _visualBonus.Count; i++) {
					_visualBonus[i].HideDescription();
				}
				for(int i = 0; i < _numbers.Length; i++) {
					foreach(tk2dSprite digit in _numbers[i].transform.parent.GetComponentsInChildren<tk2dSprite>()) {
						HOTween.To(digit, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", digit.color.SetA(1)).AutoKill(true));
					}
				}

				if(!Reference.Get<PortailScreen>().isLandscapeView) {
					Transform playButton = transform.FindChild("DownPoint/SelectBonus/PlayButton");
					tk2dSprite sprite = playButton.GetComponent<tk2dSprite>();
					HOTween.To(sprite, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", sprite.color.SetA(1)).AutoKill(true));
				}

				_isFirstShowBonus = false;
			}
		}
	}

	/// <summary>
	/// Re-reads stored recharge data so timeToRecharge and the next refresh use current values;
	/// each slot id must exist in storage.
	/// </summary>
	public void RefreshDataBonus() {
		var startTimeBonusDetail = Ref.storage.GetTimeBonus();
		foreach(var visualBonus in _visualBonus) {
			visualBonus.storageBonusDetail = startTimeBonusDetail.First(p => p.id == visualBonus.id);
		}
	}

	/// <summary>
	/// Slot name minus "_Bonus" gives the id; the pressed background is shown only for a ready
	/// bonus.
	/// </summary>
	public void OnSelectBonusButtonDown(tk2dUIItem button) {
		string slotName = button.transform.parent.gameObject.name;
		string id = slotName.Remove(slotName.Length - 6);
		BonusVisual visualBonus = _visualBonus.First(p => p.id == id);

		if(visualBonus.timeToRecharge <= 1) {
			GameObject backgroundDown = button.transform.parent.FindChild("BackgroundDown").gameObject;
			backgroundDown.SetActive(true);
		}
	}

	public void OnSelectBonusButtoUp(tk2dUIItem button) {
		string slotName = button.transform.parent.gameObject.name;
		string id = slotName.Remove(slotName.Length - 6);
		BonusVisual visualBonus = _visualBonus.First(p => p.id == id);
		if(visualBonus.timeToRecharge <= 1) {
			GameObject backgroundDown = button.transform.parent.FindChild("BackgroundDown").gameObject;
			backgroundDown.SetActive(false);
		}
	}

	/// <summary>
	/// A ready bonus toggles its selection; selected slots rise 100 above the row and deselected
	/// ones return to BONUS_BORDER.
	/// </summary>
	public void OnSelectBonusButtonClick(tk2dUIItem button) {
		string slotName = button.transform.parent.gameObject.name;
		string id = slotName.Remove(slotName.Length - 6);
		Transform tr = button.transform.parent;
		BonusVisual visualBonus = _visualBonus.First(p => p.id == id);
		if(visualBonus.timeToRecharge <= 1) {
			HOTween.Kill(tr);
			visualBonus.isSelect = !visualBonus.isSelect;
			HOTween.To(tr, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", tr.localPosition.SetY(BONUS_BORDER + (visualBonus.isSelect ? 100 : 0))).Ease(EaseType.EaseInOutSine).AutoKill(true));
		}
	}

	/// <summary>
	/// The button's parent is the line's container and the container's parent is the line row,
	/// whose name maps to the line type.
	/// </summary>
	public void OnSelectLineButtonClick(tk2dUIItem button) {
		Transform container = button.transform.parent;

		string selectedName = container.parent.gameObject.name;

		// This query is lazy, so it is evaluated in the loop below, after the selection has
		// changed.
		var otherSelect = transform.FindChild("RightPoint/SelectLine").GetChilds().Select(p => p.GetChild(0)).Where(p => p != container);
		Ref.level.selectLine = Ref.iap.GetColorLineIds().First(p => p.Item1 == selectedName).Item2;

		foreach(var selectLine in otherSelect) {
			HOTween.Kill(selectLine);
			HOTween.To(selectLine, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", Vector3.zero).Ease(EaseType.EaseInOutSine).AutoKill(true));
		}

		HOTween.Kill(container);
		HOTween.To(container, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(-60, -30)).Ease(EaseType.EaseInOutSine).AutoKill(true));
	}

	public void OnSelectLineButtonUp(tk2dUIItem button) {
	}

	public void OnSelectLineButtonDown(tk2dUIItem button) {
	}

	public void OnReloadBonusButtonClick(tk2dUIItem button) {
		Reference.Get<RechargeSubScreen>().Show();
	}

	/// <summary>
	/// Setting _isPlayPressed is what lets _Update release waiting tiles; buttons animate away only
	/// when bonuses were open.
	/// </summary>
	public void OnPlayButtonClick(tk2dUIItem button) {
		_isPlayPressed = true;

		if(_isOpenBonus) {
			Transform root = transform.FindChild("DownPoint/SelectBonus");
			Transform playButton = root.FindChild("PlayButton");
			Transform reloadButton = root.FindChild("ReloadButton");

			if(Reference.Get<PortailScreen>().isLandscapeView) {
				HOTween.To(playButton, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(Ref.levelCamera.view.width / 2 + 300, 80)).Ease(EaseType.EaseOutSine).AutoKill(true));
				HOTween.To(reloadButton, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(-Ref.levelCamera.view.width / 2 - 300, 80)).Ease(EaseType.EaseOutSine).AutoKill(true));
			} else {
				// play button
				HOTween.To(playButton, 0.3f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localScale", Vector3.one * 0.4f).Ease(EaseType.EaseInSine));
				tk2dSprite sprite = playButton.GetComponent<tk2dSprite>();
				HOTween.Kill(sprite);
				HOTween.To(sprite, 0.3f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", Color.white.SetA(0)).Ease(EaseType.EaseInSine));
				// reload button
				HOTween.To(reloadButton, 0.5f, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("localPosition", new Vector3(-Ref.levelCamera.view.width / 2 - 300, Ref.levelCamera.view.height - 80)).Ease(EaseType.EaseOutSine).AutoKill(true));
			}
		}
	}

	/// <summary>
	/// Same readiness test as BonusVisual.timeToRecharge, but read straight from storage before any
	/// slot exists; empty storage gives false.
	/// </summary>
	bool _IsNeedOpenBonus() {
		var startTimeBonusDetail = Ref.storage.GetTimeBonus();
		foreach(var bonus in startTimeBonusDetail) {
			double timeToRecharge = Labels.startBonus.First(p => p.id == bonus.id).timeRechargeFactor - bonus.secondsTimeDelta;
			if(timeToRecharge <= 1) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Refreshes every slot, then reschedules itself every 0.5 s while bonuses are open, so
	/// countdowns keep ticking.
	/// </summary>
	void _RefreshBonusAll() {
		for(int i = 0; i < _visualBonus.Count; i++) {
			_RefreshBonus(_visualBonus[i]);
		}

		if(_isOpenBonus) {
			Invoke(_RefreshBonusAll, 0.5f);
		}
	}

	/// <summary>
	/// A recharging slot shows the closed background with a minutes:seconds countdown; a ready one
	/// shows the open background and its animations.
	/// </summary>
	void _RefreshBonus(BonusVisual bonusVisual) {
		double timeToRecharge = bonusVisual.timeToRecharge;
		if(timeToRecharge > 1) {
			bonusVisual.backgroundClose.SetActive(true);
			bonusVisual.backgroundOpen.SetActive(false);
			for(int i = 0; i < bonusVisual.anims.Length; i++) {
				bonusVisual.anims[i].SetActive(false);
			}

			// Seconds are truncated and hours dropped: 125.7 shows "02:05", and 3725 also shows
			// "02:05".
			TimeSpan ts = new TimeSpan(0, 0, (int)timeToRecharge);
			bonusVisual.text.text = ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
		} else {
			for(int i = 0; i < bonusVisual.anims.Length; i++) {
				bonusVisual.anims[i].SetActive(true);
			}
			bonusVisual.backgroundClose.SetActive(false);
			bonusVisual.backgroundOpen.SetActive(true);
		}
	}

	public override bool isShow {
		get {
			return gameObject.activeSelf;
		}
	}
}
