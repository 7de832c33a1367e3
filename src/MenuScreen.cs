/*
 * Runs the main menu. After a head animation and a first touch or a timeout, it shows a horizontal
 * scroller holding either the location planes or the level planes of one location. It snaps that
 * scroller to whole entries and tints a grid of floating background tiles to match the focused
 * entry. OnAwake caches transforms and subscribes to message events, and OnStart lays out the
 * counters and builds the tile grid. _ShowLocation/_ShowLevels spawn planes into one shared scroll
 * container, while _HideLocation/_HideLevels animate them out; _isOpenLocation tells every handler
 * which list is live. OnUpdate recolors, snaps, handles rotation and checks a long press on the
 * sound button.
 */
using ChartboostSDK;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Linq;
using UnityEngine;

public class MenuScreen : UIScreen
{
    /// <summary>
    /// Local x distance between location planes, also used to turn the scroll Value into a
    /// fractional location number.
    /// </summary>
    private const float LOCATION_PLACE_SPACE = 600f;

    /// <summary>
    /// Seconds a first launch waits before opening the location list without a touch.
    /// </summary>
    private const float TIME_HEAD_SHOW = 6f;

    /// <summary>
    /// Local x distance between level planes, also used to turn the scroll Value into a fractional
    /// level number.
    /// </summary>
    private const float LEVEL_PLACE_SPACE = 320f;

    /// <summary>
    /// Bound for each tile's color offset: integer Random.Range excludes the top, so offsets fall
    /// in -6..5, with 0 then replaced by 1.
    /// </summary>
    private const int RANGE_COLOR_BACKGROUND = 6;

    /// <summary>
    /// Seconds the sound button must be held before the credits message opens.
    /// </summary>
    private const float TIME_SOUND_PRESSED_CREDITS = 1f;

    /// <summary>
    /// Seconds between attempts to place an in-play ad.
    /// </summary>
    private const float TIME_REQUEST_ADS = 2f;

    /// <summary>
    /// Prototype tile: its sprite bounds times scale give the grid cell size, and the pool spawns
    /// one copy per grid cell.
    /// </summary>
    public GameObject pixel;

    public GameObject levelPlace;

    public GameObject levelPlaceLock;

    public GameObject locationPlace;

    public GameObject levelSecretAchievement;

    public float scale = 6;

    /// <summary>
    /// Spawned level planes in slot order; entry i sits at x = i * LEVEL_PLACE_SPACE, which
    /// _SetLevelPlane relies on.
    /// </summary>
    private System.Collections.Generic.List<Transform> _levelPlaces = new System.Collections.Generic.List<Transform>();

    /// <summary>
    /// Spawned location planes in slot order; entry i sits at x = i * LOCATION_PLACE_SPACE.
    /// </summary>
    private System.Collections.Generic.List<Transform> _locationPlaces = new System.Collections.Generic.List<Transform>();

    /// <summary>
    /// Background tile grid indexed [column, row]. Item2 is the tile's nonzero color offset, used
    /// both to shift its color index and as its lerp speed.
    /// </summary>
    private Tuple<tk2dBaseSprite, int>[,] _backgrounds;

    private int _delta;

    /// <summary>
    /// Size of one background cell: pixel sprite bounds times scale.
    /// </summary>
    private Vector3 _size;

    private float _scrollLastValue;

    private Transform _trHead;

    private Transform _trTotalScore;

    private Transform _trTotalCrystal;

    private TextMesh _trTotalCrystalText;

    private Transform _backgroundAnim;

    private Transform _allStateCenterPoint;

    private Transform _allStateUpPoint;

    /// <summary>
    /// Set by the first _TouchScreen call; after that, _TouchScreen does nothing.
    /// </summary>
    private bool _isTouchScreen;

    private GameObject _rotateScreen;

    private tk2dUIScrollableArea _scrollableArea;

    /// <summary>
    /// Flipped by each _SetBackgroundColor call, so alternate frames recolor the first and second
    /// halves of the rows.
    /// </summary>
    private bool _backgroundLevelTempBackgroundSwitch;

    /// <summary>
    /// True from scroller release until the next press; OnUpdate snaps to the nearest entry only
    /// while it is set.
    /// </summary>
    private bool _isSnapScrollArea;

    private tk2dUIToggleButton _soundCheck;

    private tk2dUIItem _shareSocialButton;

    private tk2dUIItem _leaderboardButton;

    private tk2dUIItem _achievementButton;

    private tk2dUIItem _backLevelButton;

    private tk2dUIItem _crystalButton;

    /// <summary>
    /// True while the location list is shown, false while a level list is shown.
    /// </summary>
    private bool _isOpenLocation;

    private MenuManager _menu;

    /// <summary>
    /// Last orientation seen from PortailScreen; a mismatch in OnUpdate triggers
    /// _SetPositionBackground, which stores the new value.
    /// </summary>
    private bool _isLandscape;

    private Transform _secretPlaneInst;

    private float _soundDownTime;

    private bool _isSoundPressed;

    /// <summary>
    /// Container of the most recent plain-lock level plane; _AdsUpdate puts its banner there.
    /// </summary>
    private Transform _levelLastLock;

    /// <summary>
    /// Cleared by _ShowLevels and set once a banner is applied, so each level list gets at most one
    /// ad and retries stop.
    /// </summary>
    private bool _isShowAds;

    /// <summary>
    /// Records the press time for the long-press check in OnUpdate: down at 10.0 s and still held
    /// at 11.1 s opens the message. Like the other handlers, it is ignored while the screen is
    /// locked.
    /// </summary>
    public void OnSoundButtonDown(tk2dUIItem button)
    {
        if (!this.isLock)
        {
            this._soundDownTime = Time.timeSinceLevelLoad;
            this._isSoundPressed = true;
        }
    }

    /// <summary>
    /// Releasing before TIME_SOUND_PRESSED_CREDITS has passed ends the long-press check without
    /// showing the message.
    /// </summary>
    public void OnSoundButtonUp(tk2dUIItem button)
    {
        if (!this.isLock)
        {
            this._isSoundPressed = false;
        }
    }

    /// <summary>
    /// The toggle state is written straight into the global audio option and saved at once.
    /// </summary>
    public void OnSoundButtonClick(tk2dUIToggleButton button)
    {
        if (!this.isLock)
        {
            Ref.audioManager[AudioOption.GLOBAL].active = button.IsOn;
            Ref.audioManager.Save();
        }
    }

    public void OnShareButtonClick(tk2dUIItem button)
    {
        if (!this.isLock)
        {
            SocialShareManager.ShareMedia(Ref.storage.totalScore);
        }
    }

    public void OnLeaderboardButtonClick(tk2dUIItem button)
    {
        if (!this.isLock)
        {
            Ref.social.ShowLeaderboardUI();
        }
    }

    public void OnAchievemtButtonClick(tk2dUIItem button)
    {
        if (!this.isLock)
        {
            Ref.social.ShowAchievementsUI();
        }
    }

    private void OnAwake()
    {
        // Resolves the child transforms used throughout, then subscribes to resize, crystal,
        // purchase and shop events.
        Reference.Get<UISnapScreen>().Refresh();
        this._backgroundAnim = this.transform.FindChild("AllState/BackgroundAnim");
        this._scrollableArea = this.transform.FindChild("AllState/CenterPoint/LevelContainer").GetComponent<tk2dUIScrollableArea>();
        this._allStateCenterPoint = this.transform.FindChild("AllState/CenterPoint");
        this._allStateUpPoint = this.transform.FindChild("AllState/UpPoint");
        this._menu = Ref.menu;
        this.UseTouchEventExtension();
        Ref.mess.Listen(GameEvent.PRE_PRE_SCREEN_RESIZE, new System.Action<MessageEvent>(this.OnPreScreenResize));
        Ref.mess.Listen(GameEvent.SCREEN_RESIZE, new System.Action<MessageEvent>(this.OnScreenResize));
        Ref.mess.Listen(GameEvent.SET_CRYSTAL, new System.Action<MessageEvent>(this.OnChangeCrystal));
        Ref.mess.Listen(GameEvent.BUY_BARRIER, new System.Action<MessageEvent>(this.OnBuyBarrier));
        Ref.mess.Listen(GameEvent.BUY_LOCATION, new System.Action<MessageEvent>(this.OnBuyLocation));
        Ref.mess.Listen(GameEvent.SHOP_SHOW, new System.Action<MessageEvent>(this._ShopShow));
        Ref.mess.Listen(GameEvent.SHOP_HIDE, new System.Action<MessageEvent>(this._ShopHide));
    }

    /// <summary>
    /// Hides the background, the scroller and the top counters while the shop is open; _ShopHide
    /// turns all three back on.
    /// </summary>
    private void _ShopShow(MessageEvent e)
    {
        this._backgroundAnim.gameObject.SetActive(false);
        this._allStateCenterPoint.gameObject.SetActive(false);
        this._allStateUpPoint.gameObject.SetActive(false);
    }

    private void _ShopHide(MessageEvent e)
    {
        this._backgroundAnim.gameObject.SetActive(true);
        this._allStateCenterPoint.gameObject.SetActive(true);
        this._allStateUpPoint.gameObject.SetActive(true);
    }

    private void OnStart()
    {
        // Runs before the clamp below, since a pending barrier unlock can raise levelComplete.
        this._CheckUnlockLevelAfterBeforeBarrier();
        this._isLandscape = Reference.Get<PortailScreen>().isLandscapeView;
        // A value of zero or less means no level is focused yet, so the last completed level is
        // used; the clamp then keeps it within 1..levelComplete.
        if (LevelManager.staticCurrentLevel <= 0)
        {
            LevelManager.staticCurrentLevel = Ref.storage.levelComplete;
        }
        LevelManager.staticCurrentLevel = Mathf.Clamp(LevelManager.staticCurrentLevel, 1, Ref.storage.levelComplete);
        Rect view = Ref.levelCamera.view;
        this._size = this.pixel.GetComponent<tk2dBaseSprite>().GetBounds().size * this.scale;
        this._trHead = this.transform.FindChild("AllState/CenterPoint/Head");
        this._trTotalScore = this.transform.FindChild("AllState/UpPoint/TotalScoreCounter");
        TextMesh textMesh = this._trTotalScore.FindChild("Text").GetComponent<TextMesh>();
        // Zero-padded to six digits, for example 4210 becomes "004210".
        textMesh.text = Ref.storage.totalScore.ToString("000000");
        Vector3 scoreSize = textMesh.Size();
        Vector3 vector = textMesh.transform.localPosition;
        vector += new Vector3(141f, 0f, 0f);
        this._trTotalCrystal = this.transform.FindChild("AllState/UpPoint/TotalCrystalCounter");
        this._trTotalCrystalText = this._trTotalCrystal.FindChild("Text").GetComponent<TextMesh>();
        this._trTotalCrystalText.text = Labels.coinText;
        // Places score and crystal counters as a pair. With a score width of 300 and a crystal
        // width of 200, score x = -150 - 100 - 50 = -300, and crystal x = -300 + 300 + 100 = 100.
        this._trTotalScore.transform.localPosition = this._trTotalScore.transform.localPosition.SetX(-scoreSize.x / 2f - Utils.GetSpriteBound(this._trTotalCrystal).size.x / 2f - 50f);
        this._trTotalCrystal.localPosition = new Vector3(this._trTotalScore.localPosition.x + scoreSize.x + 100f, 200f, 0f);
        this._CreateBackground();
        // A From tween: the head starts above the visible area (half the larger view side plus 50)
        // and drops to its placed position after 0.5 s, then starts bobbing.
        HOTween.From(this._trHead, 1f, new TweenParms().Prop("localPosition", new Vector3(0f, Mathf.Max(view.width, view.height) / 2f + 50f, 0f)).Ease(EaseType.EaseOutSine).Delay(0.5f).OnComplete(new TweenDelegate.TweenCallbackWParms(this._AnimCompleteHead), new object[] { this._trHead }));
        this._crystalButton = this.Get<tk2dUIItem>("AllState/DownLeftContainer/CrystalButton");
        this._backLevelButton = this.Get<tk2dUIItem>("AllState/DownLeftContainer/State1/BackButton");
        this._soundCheck = this.Get<tk2dUIToggleButton>("AllState/DownLeftContainer/State0/SoundCheck");
        this._soundCheck.IsOn = Ref.audioManager[AudioOption.GLOBAL].active;
        Transform downRightButtons = this.transform.FindChild("AllState/DownRightContainer/State0");
        this._shareSocialButton = downRightButtons.FindChild("ShareSocialButton").GetComponent<tk2dUIItem>();
        this._leaderboardButton = downRightButtons.FindChild("LeaderboardButton").GetComponent<tk2dUIItem>();
        this._achievementButton = downRightButtons.FindChild("AchievementButton").GetComponent<tk2dUIItem>();
        // Leaderboard and achievement buttons are shown only when Labels.IsGooglePlayServices is
        // true.
        this._leaderboardButton.gameObject.SetActive(Labels.IsGooglePlayServices());
        this._achievementButton.gameObject.SetActive(Labels.IsGooglePlayServices());
        // On first launch, the location list opens after TIME_HEAD_SHOW unless a touch opens it
        // sooner; a later call then does nothing because _isTouchScreen is set. Other entries go
        // straight to the current location's levels.
        if (AppManager.isFirstStart)
        {
            AppManager.isFirstStart = false;
            this.Invoke(delegate
            {
                this._TouchScreen(true);
            }, TIME_HEAD_SHOW);
        }
        else
        {
            this._TouchScreen(false);
        }
        base.GapInvoke(delegate
        {
            Ref.mess.Send(GameEvent.START_MENU);
        });
        // First ad attempt; _AdsUpdate keeps rescheduling itself until a banner is shown.
        this.Invoke(new Action(this._AdsUpdate), TIME_REQUEST_ADS);
    }

    private void OnBuyLocation(MessageEvent e)
    {
        // Rebuilds the location list so the bought location's plane is created afresh; nothing
        // happens while a level list is shown.
        if (this._isOpenLocation)
        {
            this._HideLocation();
            this._ShowLocation();
        }
    }

    private void _CreateBackground()
    {
        // Spawns a grid of tinted tiles filling the view plus two extra cells per axis; it also
        // despawns any earlier grid. Column k goes to x = (k - 1.5 + r) * cell width and row l to
        // y = (-l - 1.5 + r) * cell height, with r in 0..1, so the grid starts about one and a
        // half cells outside the top-left corner.
        CenterPoint centerPoint = this.transform.FindChild("AllState/BackgroundAnim/CenterPoint").GetComponent<CenterPoint>();
        centerPoint.Refresh();
        Vector3 flyFrom = centerPoint.transform.localPosition - this._size;
        Rect view = Ref.levelCamera.view;
        IntVector2 gridSize = new IntVector2(view.width / this._size.x + 2f, view.height / this._size.y + 2f);
        SpawnPool pool = Ref.pool;
        Transform original = this.pixel.transform;
        // Tweens are killed before despawning, so no tween keeps moving a tile the pool hands out
        // again.
        if (this._backgrounds != null)
        {
            for (int i = 0; i < this._backgrounds.GetLength(0); i++)
            {
                for (int j = 0; j < this._backgrounds.GetLength(1); j++)
                {
                    Transform tile = this._backgrounds[i, j].Item1.transform;
                    HOTween.Kill(tile);
                    pool.Despawn(tile);
                }
            }
        }
        this._backgrounds = new Tuple<tk2dBaseSprite, int>[gridSize.x, gridSize.y];
        for (int k = 0; k < this._backgrounds.GetLength(0); k++)
        {
            for (int l = 0; l < this._backgrounds.GetLength(1); l++)
            {
                tk2dBaseSprite sprite = pool.Spawn(original).GetComponent<tk2dBaseSprite>();
                Transform tile = sprite.transform;
                tile.parent = this._backgroundAnim;
                tile.localPosition = new Vector3((k - 1.5f + UnityEngine.Random.value) * this._size.x, (-l - 1.5f + UnityEngine.Random.value) * this._size.y, 0f);
                sprite.scale = Vector3.one * this.scale;
                // Zero is replaced by 1 because _SetBackgroundColor multiplies the lerp step by
                // the offset's size, and 0 would leave the tile's color frozen.
                int offset = UnityEngine.Random.Range(-RANGE_COLOR_BACKGROUND, RANGE_COLOR_BACKGROUND);
                this._backgrounds[k, l] = new Tuple<tk2dBaseSprite, int>(sprite, (offset != 0) ? offset : 1);
                // When the location list will be shown (first launch or list open), the base color
                // index is GetSpectorColorMax minus four per location; otherwise it is the focused
                // level.
                int spectorIndex = (!AppManager.isFirstStart && !this._isOpenLocation) ? LevelManager.staticCurrentLevel : (this._menu.GetSpectorColorMax() - LevelManager.staticCurrentLocation * 4);
                sprite.color = this._menu.GetSpectorColor(spectorIndex + this._backgrounds[k, l].Item2).SetA(0.3f);
                // Each tile starts one cell offset from the anchor and eases back to its spawned
                // spot over 1–2 s with a random delay, then begins bobbing.
                HOTween.From(tile, UnityEngine.Random.value + 1f, new TweenParms().Prop("localPosition", flyFrom).Ease(EaseType.EaseOutBack).Delay(0.1f + UnityEngine.Random.value * 0.3f).OnComplete(new TweenDelegate.TweenCallbackWParms(this._AnimComplete), new object[] { tile }));
            }
        }
    }

    private void _AnimComplete(TweenEvent tween)
    {
        // The tile is passed as the first tween parameter and unwrapped here.
        this._AnimCompleteTr(tween.parms[0] as Transform);
    }

    private void _AnimCompleteTr(Transform trInst)
    {
        // Starts an endless yoyo between the tile's current position and a vertical offset of
        // -15..14 units, lasting 1–2 s per leg.
        HOTween.To(trInst, UnityEngine.Random.value + 1f, new TweenParms().Prop("localPosition", trInst.localPosition + new Vector3(0f, UnityEngine.Random.Range(-15, 15), 0f)).Ease(EaseType.EaseInOutSine).OnComplete(new TweenDelegate.TweenCallbackWParms(this._AnimComplete), new object[0]).Loops(-1, LoopType.Yoyo));
    }

    private void _AnimCompleteHead(TweenEvent tween)
    {
        Transform head = tween.parms[0] as Transform;
        // The head bobs 20 units up and back every 2 s, without end.
        HOTween.To(head, 2f, new TweenParms().Prop("localPosition", head.localPosition + new Vector3(0f, 20f, 0f)).Ease(EaseType.EaseInOutSine).OnComplete(new TweenDelegate.TweenCallbackWParms(this._AnimComplete), new object[0]).Loops(-1, LoopType.Yoyo));
    }

    private void OnBuyBarrier(MessageEvent e)
    {
        // Rebuilds the level list after a barrier purchase. The barrier check runs between hide
        // and show, so the newly opened level is counted; nothing happens while the location list
        // is open.
        if (!this._isOpenLocation)
        {
            this._HideLevels();
            this._CheckUnlockLevelAfterBeforeBarrier();
            this._ShowLevels(LevelManager.staticCurrentLocation);
        }
    }

    private void _CheckUnlockLevelAfterBeforeBarrier()
    {
        // Advances levelComplete by one when the last completed level ends a barrier, the next
        // level is open, and the marker points at that same level. For example, levelComplete 10
        // with marker 10 becomes levelComplete 11 with marker 0, so it happens once.
        if (Labels.IsEndBarrier(Ref.storage.levelComplete) && Labels.IsLevelOpen(Ref.storage.levelComplete + 1, 0) && Ref.storage.nextLevelCompleteBarrier == Ref.storage.levelComplete)
        {
            Ref.storage.nextLevelCompleteBarrier = 0;
            Ref.storage.levelComplete++;
        }
    }

    private void OnChangeCrystal(MessageEvent e)
    {
        this._trTotalCrystalText.text = Labels.coinText;
    }

    private void OnPreScreenResize(MessageEvent e)
    {
        // Shows the rotate overlay. Any pending hide is cancelled and rescheduled, so the overlay
        // stays until 0.5 s after the last resize event.
        this.transform.FindChild("AllState/RotateSubScreen").gameObject.SetActive(true);
        if (this.IsInvoke(new System.Action(this._HideRotateSubScreen)))
        {
            this.CancelInvoke(new System.Action(this._HideRotateSubScreen));
        }
        this.Invoke(new System.Action(this._HideRotateSubScreen), 0.5f);
    }

    private void OnScreenResize(MessageEvent e)
    {
        // Refits the barrier plane to the new orientation.
        this._SetLevelPortail();
    }

    private void _HideRotateSubScreen()
    {
        this.transform.FindChild("AllState/RotateSubScreen").gameObject.SetActive(false);
    }

    private void _SetPositionBackground()
    {
        // Repositions the existing tiles after a rotation without respawning them, since the
        // grid's dimensions were fixed at creation. If the screen's long side matches the grid's
        // long dimension, the original layout is used. Otherwise row and column indices and cell
        // width and height are swapped, so the grid still covers the rotated view. Equal width and
        // height falls to the swapped branch.
        this._isLandscape = Reference.Get<PortailScreen>().isLandscapeView;
        CenterPoint centerPoint = this.transform.FindChild("AllState/BackgroundAnim/CenterPoint").GetComponent<CenterPoint>();
        centerPoint.Refresh();
        if ((Screen.width > Screen.height && this._backgrounds.GetLength(0) > this._backgrounds.GetLength(1)) || (Screen.width < Screen.height && this._backgrounds.GetLength(0) < this._backgrounds.GetLength(1)))
        {
            for (int i = 0; i < this._backgrounds.GetLength(0); i++)
            {
                for (int j = 0; j < this._backgrounds.GetLength(1); j++)
                {
                    Transform tile = this._backgrounds[i, j].Item1.transform;
                    tile.localPosition = new Vector3((i - 1.5f + UnityEngine.Random.value) * this._size.x, (-j - 1.5f + UnityEngine.Random.value) * this._size.y, 0f);
                    // The old bob tween is killed and a new one starts from the new position,
                    // otherwise the tile would yoyo around its old spot.
                    HOTween.Kill(tile);
                    this._AnimCompleteTr(tile);
                }
            }
        }
        else
        {
            for (int k = 0; k < this._backgrounds.GetLength(0); k++)
            {
                for (int l = 0; l < this._backgrounds.GetLength(1); l++)
                {
                    Transform tile = this._backgrounds[k, l].Item1.transform;
                    tile.localPosition = new Vector3((l - 1.5f + UnityEngine.Random.value) * this._size.y, (-k - 1.5f + UnityEngine.Random.value) * this._size.x, 0f);
                    HOTween.Kill(tile);
                    this._AnimCompleteTr(tile);
                }
            }
        }
    }

    protected override MonoBehaviourInput.ReturnTouchState OnTouch_Began(Touch t)
    {
        // Any touch does the first-touch transition, opening the location list; later touches just
        // pass through to the base handler.
        this._TouchScreen(true);
        return base.OnTouch_Began(t);
    }

    private void _TouchScreen(bool isShowLocation)
    {
        // Runs only once. The head moves under UpPoint and slides to y -140, the counters drop to
        // y -280 with staggered delays, and then either list opens; -1 means the current
        // location's levels.
        if (!this._isTouchScreen)
        {
            this._isTouchScreen = true;
            HOTween.Kill(this._trHead);
            this._trHead.parent = this.transform.FindChild("AllState/UpPoint");
            HOTween.To(this._trHead, 1f, new TweenParms().Prop("localPosition", new Vector3(0f, -140f, 0f)).Ease(EaseType.EaseOutSine).Delay(0.05f).OnComplete(new TweenDelegate.TweenCallbackWParms(this._AnimCompleteHead), new object[] { this._trHead }));
            HOTween.To(this._trTotalScore, 1f, new TweenParms().Prop("localPosition", new Vector3(this._trTotalScore.localPosition.x, -280f, 0f)).Ease(EaseType.EaseOutSine).Delay(0.5f));
            HOTween.To(this._trTotalCrystal, 1f, new TweenParms().Prop("localPosition", new Vector3(this._trTotalCrystal.localPosition.x, -280f, 0f)).Ease(EaseType.EaseOutSine).Delay(0.6f));
            if (isShowLocation)
            {
                this._ShowLocation();
            }
            else
            {
                this._ShowLevels(-1);
            }
        }
    }

    private void _SetStateButton(bool isShow)
    {
        // Slides the corner buttons between the location state (isShow true) and the level state.
        // Y is measured from 0: sound goes to 115 in the location state and -715 in the level
        // state, back goes the opposite way, and the others always go to 115.
        float shift = 415f;
        float soundY = -300f + ((!isShow) ? (-shift) : shift);
        float backY = -300f + ((!isShow) ? shift : (-shift));
        float buttonsY = -300f + shift;
        HOTween.To(this._soundCheck.transform, 1f, new TweenParms().Prop("localPosition", this._soundCheck.transform.localPosition.SetY(0f) + new Vector3(0f, soundY, 0f)).Ease(EaseType.EaseOutBack).Delay(0.4f));
        HOTween.To(this._shareSocialButton.transform, 1f, new TweenParms().Prop("localPosition", this._shareSocialButton.transform.localPosition.SetY(0f) + new Vector3(0f, buttonsY, 0f)).Ease(EaseType.EaseOutBack).Delay(0.8f));
        HOTween.To(this._leaderboardButton.transform, 1f, new TweenParms().Prop("localPosition", this._leaderboardButton.transform.localPosition.SetY(0f) + new Vector3(0f, buttonsY, 0f)).Ease(EaseType.EaseOutBack).Delay(0.7f));
        HOTween.To(this._achievementButton.transform, 1f, new TweenParms().Prop("localPosition", this._achievementButton.transform.localPosition.SetY(0f) + new Vector3(0f, buttonsY, 0f)).Ease(EaseType.EaseOutBack).Delay(0.6f));
        HOTween.To(this._crystalButton.transform, 1f, new TweenParms().Prop("localPosition", this._crystalButton.transform.localPosition.SetY(0f) + new Vector3(0f, buttonsY, 0f)).Ease(EaseType.EaseOutBack).Delay(0.6f));
        HOTween.To(this._backLevelButton.transform, 1f, new TweenParms().Prop("localPosition", this._backLevelButton.transform.localPosition.SetY(0f) + new Vector3(0f, backY, 0f)).Ease(EaseType.EaseOutBack).Delay(0.4f));
    }

    public void OnCoinButtonClick(tk2dUIItem button)
    {
        if (!base.isLock)
        {
            // Opens the shop; the SHOP_SHOW event then hides the menu body.
            Reference.Get<ShopSubScreen>().Show();
        }
    }

    public void OnBackButtonClick(tk2dUIItem button)
    {
        // Also called with null when Escape is pressed. Before the first touch it acts as that
        // touch. Once any sub screen is open it does nothing; from a level list it returns to
        // locations, and from the location list it opens the quit dialog.
        if (!this.isLock)
        {
            if (this._isTouchScreen)
            {
                UISubScreen[] subScreens = Reference.Gets<UISubScreen>();
                if (!subScreens.Any((UISubScreen p) => p.isShow))
                {
                    if (!this._isOpenLocation)
                    {
                        this._HideLevels();
                        this._ShowLocation();
                    }
                    else
                    {
                        this.GetSubScreen<QuitSubScreen>().Show();
                    }
                }
            }
            else
            {
                this._TouchScreen(true);
            }
        }
    }

    private void _ShowLocation()
    {
        // Builds one plane per location 1..locationMax at x = (i - 1) * 600; each flies in from
        // below the view, starting at the current location's x.
        this._SetStateButton(true);
        this._isOpenLocation = true;
        Transform scrollContainer = this.Get("AllState/CenterPoint/LevelContainer/ScrollContainer").transform;
        Rect view = Ref.levelCamera.view;
        float height = view.height;
        int count = 0;
        int location = this._GetLocation();
        for (int i = 1; i <= Labels.locationMax; i++)
        {
            Transform plane = Ref.pool.Spawn(this.locationPlace.transform);
            plane.parent = scrollContainer;
            plane.localPosition = new Vector3(count * LOCATION_PLACE_SPACE, 0f, 0f);
            plane.localRotation = Quaternion.identity;
            UILocationPlane locationPlane = plane.GetComponent<UILocationPlane>();
            locationPlane.nLocation = i;
            locationPlane.click += new System.Action<int>(this._MenuScreenLocation_OnClick);
            this._locationPlaces.Add(plane);
            HOTween.From(plane, UnityEngine.Random.value + 1f, new TweenParms().Prop("localPosition", new Vector3((location - 1) * LOCATION_PLACE_SPACE, -height / 2f - 230f, 0f)).Delay(0.1f).Ease(EaseType.EaseOutBack));
            count++;
        }
        // For example, 5 locations give ContentLength 2400, so location 3 scrolls to Value 1200 /
        // 2400 = 0.5.
        this._scrollableArea.ContentLength = (count - 1) * LOCATION_PLACE_SPACE;
        this._SetRoundLocation(this._GetLocation());
        // Applies the focus scaling at once, before any scroll event arrives.
        this._OnLevelScroll(null);
    }

    private int _GetLocation()
    {
        return LevelManager.staticCurrentLocation;
    }

    private void _HideLevels()
    {
        // Planes inside the view shrink to 0.4 and fade over 0.2–0.4 s, then are despawned when
        // the shrink ends; planes outside are despawned at once. Each plane is moved under
        // CenterPoint so the container can be refilled while the old planes animate out.
        Rect view = Ref.levelCamera.view;
        Transform parent = this.transform.FindChild("AllState/CenterPoint");
        foreach (Transform current in this._levelPlaces)
        {
            if (view.Contains(current.position))
            {
                HOTween.Kill(current);
                current.parent = parent;
                tk2dSprite[] sprites = current.GetComponentsInChildren<tk2dSprite>();
                TextMesh[] texts = current.GetComponentsInChildren<TextMesh>();
                HOTween.To(current, 0.4f, new TweenParms().Prop("localScale", Vector3.one * 0.4f).OnComplete(delegate(TweenEvent x)
                {
                    Ref.pool.Despawn(x.parms[0] as Transform);
                }, new object[] { current }).Ease(EaseType.EaseInSine));
                for (int i = 0; i < sprites.Length; i++)
                {
                    tk2dSprite sprite = sprites[i];
                    HOTween.To(sprite, (UnityEngine.Random.value + 1f) * 0.2f, new TweenParms().Prop("color", Color.white.SetA(0f)).Ease(EaseType.EaseInSine));
                }
                for (int j = 0; j < texts.Length; j++)
                {
                    TextMesh text = texts[j];
                    HOTween.To(text, (UnityEngine.Random.value + 1f) * 0.2f, new TweenParms().Prop("color", Color.white.SetA(0f)).Ease(EaseType.EaseInSine));
                }
            }
            else
            {
                Ref.pool.Despawn(current);
            }
        }
        this._levelPlaces.Clear();
        // The secret plane exists only for location 1 and is despawned with the list.
        if (this._secretPlaneInst != null)
        {
            Ref.pool.Despawn(this._secretPlaneInst);
            this._secretPlaneInst = null;
        }
    }

    private void _ShowLevels(int location)
    {
        // Resets the ad flag so the new list can show a banner in its own last lock.
        this._isShowAds = false;
        bool isLocationPicked = false;
        // A picked location focuses its last level, clamped to levelComplete: with 20 levels per
        // location, location 2 gives 40, or 27 if levelComplete is 27. The value -1 keeps the
        // current location and focus.
        if (location != -1)
        {
            LevelManager.staticCurrentLevel = Mathf.Clamp(location * Labels.levelPerLocation, 1, Ref.storage.levelComplete);
            isLocationPicked = true;
        }
        else
        {
            location = LevelManager.staticCurrentLocation;
        }
        this._SetStateButton(false);
        this._isOpenLocation = false;
        Transform scrollContainer = this.Get("AllState/CenterPoint/LevelContainer/ScrollContainer").transform;
        int levelComplete = Ref.storage.levelComplete;
        Rect view = Ref.levelCamera.view;
        float height = view.height;
        int levelsBefore = (location - 1) * Labels.levelPerLocation;
        // Shows completed levels plus the first uncompleted one. With levelComplete 27 in location
        // 2: levelsBefore 20, count min(8, 20) = 8, so levels 21..28, where 28 is locked.
        int count = Mathf.Min(levelComplete + 1 - levelsBefore, Labels.levelPerLocation);
        bool hasLockedPlane = false;
        if (location == 1)
        {
            // Location 1 gets an extra plane one view width left of the first level.
            Transform secretPlane = Ref.pool.Spawn(this.levelSecretAchievement.transform);
            secretPlane.parent = scrollContainer;
            secretPlane.localPosition = new Vector3(-Ref.levelCamera.view.width, 0f, 0f);
            secretPlane.localRotation = Quaternion.identity;
            this._secretPlaneInst = secretPlane;
        }
        for (int i = 1; i <= count; i++)
        {
            if (i + levelsBefore <= Labels.levelMax)
            {
                bool isCompleted = i + levelsBefore <= levelComplete;
                GameObject prefab = (!isCompleted) ? this.levelPlaceLock : this.levelPlace;
                Transform plane = Ref.pool.Spawn(prefab.transform);
                plane.parent = scrollContainer;
                plane.localPosition = new Vector3((i - 1) * LEVEL_PLACE_SPACE, 0f, 0f);
                plane.localRotation = Quaternion.identity;
                this._levelPlaces.Add(plane);
                // Resets scale, since _HideLevels shrank pooled planes to 0.4.
                plane.localScale = Vector3.one;
                if (isCompleted)
                {
                    UILevelPlane levelPlane = plane.GetComponent<UILevelPlane>();
                    if (levelPlane != null)
                    {
                        levelPlane.level = i + levelsBefore;
                        levelPlane.click += new System.Action<int>(this._MenuScreenLevel_OnClick);
                    }
                }
                else
                {
                    tk2dSprite[] sprites = plane.GetComponentsInChildren<tk2dSprite>();
                    TextMesh[] texts = plane.GetComponentsInChildren<TextMesh>();
                    for (int j = 0; j < sprites.Length; j++)
                    {
                        tk2dSprite sprite = sprites[j];
                        // Locked planes' sprites and texts are reset to opaque white, since
                        // _HideLevels faded them to alpha 0.
                        sprite.color = Color.white;
                    }
                    for (int k = 0; k < texts.Length; k++)
                    {
                        TextMesh textMesh = texts[k];
                        textMesh.color = Color.white;
                    }
                    Transform container = plane.FindChild("Container");
                    hasLockedPlane = true;
                    // Picks the star-barrier variant, showing stars collected over stars needed
                    // and the crystal cost; otherwise a plain lock tinted by level slot, which is
                    // remembered for the ad.
                    if (Labels.IsEndBarrier(i - 1) && !Labels.IsLevelOpen(i + levelsBefore, 0) && i + levelsBefore != Ref.storage.costUnlockLevelCompleteBarrier + 1)
                    {
                        container.FindChild("Lock").gameObject.SetActive(false);
                        container.FindChild("LockStar").gameObject.SetActive(true);
                        Transform starCounter = container.FindChild("LockStar/ScoreCounter");
                        starCounter.FindChild("Text").GetComponent<TextMesh>().text = Ref.storage.GetTotalStarOneToLevel(i + levelsBefore).ToString() + "/" + Labels.GetBarrierNeedStar(i + levelsBefore);
                        starCounter.localPosition = starCounter.localPosition.SetX(-Utils.GetSpriteBound(starCounter).size.x / 2f);
                        TextMesh costText = starCounter.FindChild("CrystalCounter/Text").GetComponent<TextMesh>();
                        costText.text = Labels.ITEM_COST_UNLOCK_BARRIER.ToString();
                        // At this point the list's last plane is this one, so it is fitted to the
                        // current orientation.
                        this._SetLevelPortail();
                        // A pooled plane may already hold the handler, so it is taken off first.
                        tk2dUIItem lockStarItem = plane.FindChild("Container/LockStar").GetComponent<tk2dUIItem>();
                        lockStarItem.OnClickUIItem -= new System.Action<tk2dUIItem>(this._BarrierUnlock_OnClick);
                        lockStarItem.OnClickUIItem += new System.Action<tk2dUIItem>(this._BarrierUnlock_OnClick);
                    }
                    else
                    {
                        container.FindChild("Lock").gameObject.SetActive(true);
                        container.FindChild("LockStar").gameObject.SetActive(false);
                        container.FindChild("Lock/WithoutAd/Frontground").GetComponent<tk2dBaseSprite>().color = this._menu.GetSpectorColor(i);
                        this._levelLastLock = container;
                    }
                }
                // A From tween: each plane rises from below the view with up to 320 units of
                // random x jitter.
                HOTween.From(plane, UnityEngine.Random.value + 1f, new TweenParms().Prop("localPosition", new Vector3(plane.localPosition.x + UnityEngine.Random.Range(-320f, 320f), -height / 2f - 230f, 0f)).Delay(0.1f).Ease(EaseType.EaseOutBack));
            }
        }
        this._scrollableArea.ContentLength = (count - 1) * LEVEL_PLACE_SPACE;
        if (isLocationPicked)
        {
            // A picked location focuses the last plane, or the one before it when the last is
            // locked; otherwise the focus level's number within its location.
            this._SetRoundLevel((!hasLockedPlane) ? count : (count - 1));
        }
        else
        {
            this._SetRoundLevel(Labels.GetLevelInLocation(LevelManager.staticCurrentLevel));
        }
        this._OnLevelScroll(null);
        this._AdsUpdate();
    }

    private void _SetLevelPortail()
    {
        // Fits the last level plane's star barrier to the orientation: landscape uses background
        // scale 0.7 and counter y -230, portrait uses 1 and -310. It does nothing with the
        // location list open or when that plane has no LockStar.
        if (!this._isOpenLocation && this._levelPlaces != null && this._levelPlaces.Count > 0)
        {
            Transform lockStar = _levelPlaces.Last<Transform>().FindChild("Container/LockStar");
            if (lockStar != null)
            {
                Transform scoreCounter = lockStar.FindChild("ScoreCounter");
                bool isLandscape = Reference.Get<PortailScreen>().isLandscape;
                lockStar.FindChild("Background").localScale = ((!isLandscape) ? Vector3.one : (Vector3.one * 0.7f));
                scoreCounter.localPosition = ((!isLandscape) ? scoreCounter.localPosition.SetY(-310f) : scoreCounter.localPosition.SetY(-230f));
            }
        }
    }

    private void OnUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.OnBackButtonClick(null);
        }
        if (this._isOpenLocation)
        {
            // Maps the location position to a color index: position 2.5 gives (2.5 - 1) * 8 = 12.
            this._SetBackgroundColor((this._GetRoundLocation() - 1f) * 8f);
        }
        else
        {
            this._SetBackgroundColor(this._GetRoundLevel());
        }
        // After release, once the swipe velocity is nearly zero, the scroller eases to the nearest
        // entry: level 4.6 rounds to 5, giving target 4 * 320 / ContentLength. It tweens only if
        // off by more than 0.001 and not already tweening, so at most one snap runs.
        if (this._isSnapScrollArea && Mathf.Abs(this._scrollableArea.swipeCurrVelocity) < 0.1f)
        {
            float snapValue = 0f;
            if (this._isOpenLocation)
            {
                int location = Mathf.RoundToInt(this._GetRoundLocation());
                snapValue = (location - 1) * LOCATION_PLACE_SPACE / this._scrollableArea.ContentLength;
            }
            else
            {
                int level = Mathf.RoundToInt(this._GetRoundLevel());
                snapValue = (level - 1) * LEVEL_PLACE_SPACE / this._scrollableArea.ContentLength;
            }
            if (Mathf.Abs(this._scrollableArea.Value - snapValue) > 0.001f && !HOTween.IsTweening(this._scrollableArea))
            {
                HOTween.To(this._scrollableArea, 0.3f, new TweenParms().Prop("Value", snapValue).AutoKill(true));
            }
        }
        if (this._isLandscape != Reference.Get<PortailScreen>().isLandscapeView)
        {
            this._SetPositionBackground();
        }
        // The long press opens the message once, because the flag is cleared here.
        if (this._isSoundPressed && Time.timeSinceLevelLoad - this._soundDownTime > TIME_SOUND_PRESSED_CREDITS)
        {
            Reference.Get<MessageSubScreen>().Show("soundsContributed", null);
            this._isSoundPressed = false;
        }
    }

    private void _AdsUpdate()
    {
        // Swaps the last plain lock's placeholder for a Chartboost in-play banner. This needs a
        // level list, a lock plane, no ad-removal purchase, an ad manager and an available in-play
        // ad.
        if (!this._isOpenLocation && this._levelLastLock != null && !this._isShowAds && !Ref.iap.isRemoveAds && Ref.ads != null)
        {
            CBInPlay inPlay = Ref.ads.getInPlay;
            if (inPlay != null)
            {
                this._levelLastLock.FindChild("Lock/WithoutAd").gameObject.SetActive(false);
                ChartboostBanner banner = this._levelLastLock.FindChild("Lock/AdInPlay").GetComponent<ChartboostBanner>();
                banner.gameObject.SetActive(true);
                banner.ApplyInPlay(inPlay);
                this._isShowAds = true;
            }
        }
        // Until a banner is shown, it retries every TIME_REQUEST_ADS seconds; the IsInvoke check
        // keeps retries from stacking.
        if (!this._isShowAds && !this.IsInvoke(new System.Action(this._AdsUpdate)))
        {
            this.Invoke(new System.Action(this._AdsUpdate), TIME_REQUEST_ADS);
        }
    }

    private void _MenuScreenLocation_OnClick(int location)
    {
        // An owned location opens its level list; otherwise the purchase screen for it opens.
        if (!this.isLock && this._isOpenLocation)
        {
            if (Ref.iap.IsItemBuyLocation(location))
            {
                this._HideLocation();
                this._ShowLevels(location);
            }
            else
            {
                Reference.Get<BuyLocationSubScreen>().Show(location);
            }
        }
    }

    private void _HideLocation()
    {
        // Stops each plane's animations via a "Stop" broadcast and by disabling blinkers. It
        // shrinks each plane over 1 s, fades its parts over 0.5–1 s, and destroys its GameObject
        // when the shrink ends. The list is cleared at once so a new one can be built.
        Transform parent = this.transform.FindChild("AllState/CenterPoint");
        foreach (Transform current in this._locationPlaces)
        {
            HOTween.Kill(current);
            current.BroadcastMessage("Stop", SendMessageOptions.DontRequireReceiver);
            current.parent = parent;
            tk2dSprite[] sprites = current.GetComponentsInChildren<tk2dSprite>();
            TextMesh[] texts = current.GetComponentsInChildren<TextMesh>();
            SpriteBlinkBlink[] blinkers = current.GetComponentsInChildren<SpriteBlinkBlink>();
            for (int i = 0; i < blinkers.Length; i++)
            {
                SpriteBlinkBlink spriteBlinkBlink = blinkers[i];
                spriteBlinkBlink.enabled = false;
            }
            HOTween.To(current, 1f, new TweenParms().Prop("localScale", Vector3.one * 0.4f).OnComplete(delegate(TweenEvent x)
            {
                UnityEngine.Object.Destroy(x.parms[0] as GameObject);
            }, new object[] { current.gameObject }).Ease(EaseType.EaseInSine));
            for (int j = 0; j < sprites.Length; j++)
            {
                tk2dSprite sprite = sprites[j];
                HOTween.To(sprite, (UnityEngine.Random.value + 1f) * 0.5f, new TweenParms().Prop("color", Color.white.SetA(0f)).Ease(EaseType.EaseInSine));
            }
            for (int k = 0; k < texts.Length; k++)
            {
                TextMesh text = texts[k];
                HOTween.To(text, (UnityEngine.Random.value + 1f) * 0.5f, new TweenParms().Prop("color", Color.white.SetA(0f)).Ease(EaseType.EaseInSine));
            }
        }
        this._locationPlaces.Clear();
    }

    private void _BarrierUnlock_OnClick(tk2dUIItem item)
    {
        // Opens the barrier purchase screen from the star-lock plane.
        Reference.Get<BuyBarrierSubScreen>().Show();
    }

    private void _MenuScreenLevel_OnClick(int level)
    {
        // Loads the clicked level only while a level list is shown and Labels.IsLevelBuy allows
        // it.
        if (!this.isLock && !this._isOpenLocation && Labels.IsLevelBuy(level))
        {
            this.GetSubScreen<LoadingSubScreen>().Show(level);
            AppManager.LoadGame(level);
        }
    }

    private void _OnLevelScroll(tk2dUIScrollableArea item)
    {
        // Rescales whichever list is live around the current scroll position.
        if (this._isOpenLocation)
        {
            this._SetLocationPlane(this._GetRoundLocation());
        }
        else
        {
            this._SetLevelPlane(this._GetRoundLevel());
        }
    }

    private void _OnLevelScrollDown(tk2dUIItem item)
    {
        if (!this.isLock)
        {
            // A new press stops snapping and kills any running snap tween, so the drag isn't
            // fought.
            this._isSnapScrollArea = false;
            HOTween.Kill(this._scrollableArea);
        }
    }

    private void _OnLevelScrollRelease(tk2dUIItem item)
    {
        if (!this.isLock)
        {
            this._isSnapScrollArea = true;
        }
    }

    private void _SetLevelPlane(float level)
    {
        // Scale = 0.8 / clamp(distance from focus, 0.8, 2), so nearby planes get 1.0 and far ones
        // 0.4. At level 3.5, plane 2 is 0.5 away and gets 1.0, while plane 4 is 1.5 away and gets
        // 0.533.
        for (int i = 0; i < this._levelPlaces.Count; i++)
        {
            float d = 0.8f / Mathf.Clamp(Mathf.Abs((float)i - level + 1f), 0.8f, 2f);
            this._levelPlaces[i].localScale = Vector3.one * d;
        }
    }

    private void _SetLocationPlane(float location)
    {
        // Same focus scaling as _SetLevelPlane, using the location spacing.
        for (int i = 0; i < this._locationPlaces.Count; i++)
        {
            float d = 0.8f / Mathf.Clamp(Mathf.Abs((float)i - location + 1f), 0.8f, 2f);
            this._locationPlaces[i].localScale = Vector3.one * d;
        }
    }

    private void _SetRoundLocation(int location)
    {
        // Inverse of _GetRoundLocation: location n maps to Value (n - 1) * 600 / ContentLength.
        this._scrollableArea.Value = (location - 1) * LOCATION_PLACE_SPACE / this._scrollableArea.ContentLength;
    }

    private void _SetRoundLevel(int level)
    {
        // Inverse of _GetRoundLevel: level n maps to Value (n - 1) * 320 / ContentLength.
        this._scrollableArea.Value = (level - 1) * LEVEL_PLACE_SPACE / this._scrollableArea.ContentLength;
    }

    private float _GetRoundLevel()
    {
        // Fractional 1-based level under the scroller, clamped to 0..levelComplete + 1. With Value
        // 0.5 and ContentLength 2240: 1120 / 320 + 1 = 4.5.
        return Mathf.Clamp(this._scrollableArea.Value * this._scrollableArea.ContentLength / LEVEL_PLACE_SPACE + 1f, 0f, (float)(Ref.storage.levelComplete + 1));
    }

    private float _GetRoundLocation()
    {
        // Fractional 1-based location under the scroller, clamped to 0..locationMax + 1.
        return Mathf.Clamp(this._scrollableArea.Value * this._scrollableArea.ContentLength / LOCATION_PLACE_SPACE + 1f, 0f, (float)(Labels.locationMax + 1));
    }

    private void _SetBackgroundColor(float level)
    {
        // Eases each tile toward the color of its offset from the rounded focus, at a rate of 0.5
        // * deltaTime * |offset|; alpha stays 0.3. At 60 fps an offset of -6 moves 0.05 of the way
        // per update. Only half the rows are updated per call.
        float step = 0.5f * Time.deltaTime;
        int focusLevel = Mathf.RoundToInt(level);
        this._backgroundLevelTempBackgroundSwitch = !this._backgroundLevelTempBackgroundSwitch;
        int rowFrom = this._backgroundLevelTempBackgroundSwitch ? 0 : (this._backgrounds.GetLength(1) / 2);
        int rowTo = this._backgroundLevelTempBackgroundSwitch ? (this._backgrounds.GetLength(1) / 2) : this._backgrounds.GetLength(1);
        for (int i = 0; i < this._backgrounds.GetLength(0); i++)
        {
            for (int j = rowFrom; j < rowTo; j++)
            {
                Color color = this._backgrounds[i, j].Item1.color;
                Color targetColor = this._menu.GetSpectorColor(focusLevel + this._backgrounds[i, j].Item2).SetA(0.3f);
                float d = step * Mathf.Abs((float)this._backgrounds[i, j].Item2);
                this._backgrounds[i, j].Item1.color = new Color(Mathf.Lerp(color.r, targetColor.r, d), Mathf.Lerp(color.g, targetColor.g, d), Mathf.Lerp(color.b, targetColor.b, d), 0.3f);
            }
        }
    }

    public void LoadFirstLevelAtLocation(int location)
    {
        // First level of a location: location 3 with 20 levels per location gives 41.
        int firstLevel = (location - 1) * Labels.levelPerLocation + 1;
        this.GetSubScreen<LoadingSubScreen>().Show(firstLevel);
        AppManager.LoadGame(firstLevel);
    }
}
