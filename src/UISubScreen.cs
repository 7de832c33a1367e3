/*
 * Builds a popup from the `screen` prefab under this object. It lays out the header, an optional
 * crystal counter and the buttons, then fades and scales the popup in with HOTween; hiding fades
 * it out and destroys the instance once the tween ends. Subclasses hook in through the protected
 * virtual methods. Each show stamps an increasing open id, so Escape is handled only by the most
 * recently opened visible screen. OnUpdate must be called every frame from outside; it ignores
 * Escape on the first call after a show.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UISubScreen : MonoBehaviourExtension {
	public GameObject screen;
	protected Transform _screen;
	protected Transform _screenForm;
	protected Transform _screenBackground;
	protected TextMesh _screenCrystalTotal;
	protected TextMesh _screenHead;

	/// <summary>
	/// Shared by all instances and incremented on each registration, so a later-opened screen
	/// always has a larger _idOpen.
	/// </summary>
	static private long _idOpenCounter;
	private long _idOpen;
	private bool _isGapFrame;

	private float _TIME_ANIM = 0.2f;

	public T Get<T>(string path) where T : Component{
		return transform.Find(path).GetComponent<T>();
	}

	public void RegisterToShow(){
		_idOpen = ++ _idOpenCounter;

		_isGapFrame = false;
	}

	public virtual void Show(){
		// Hide clears _screen at once, so a new instance can be built while the old one is still
		// fading out.
		if (_screen == null){
			RegisterToShow();

			_screen = (Instantiate(screen) as GameObject).transform;
			_screen.parent = transform;
			_screen.localRotation = Quaternion.identity;
			_screen.localPosition = Vector3.zero;

			_screenForm = _screen.FindChild("Form");
			_screenBackground = _screen.FindChild("Background");

			Transform head = _screenForm.FindChild("Head");
			_screenHead = head.GetComponent<TextMesh>();

			// Subclass content is added before layout, so the sizes measured below include it.
			_InitScreen();

			Vector3 headSize = _screenHead.Size();
			// Tracks the bottom of the content laid out so far; the buttons are placed 125 units
			// below it.
			float yPosition = head.localPosition.y - headSize.y;

			Transform totalCrystaCounter = _screenForm.FindChild("TotalCrystalCounter");
			if (totalCrystaCounter != null){
				Transform text = totalCrystaCounter.FindChild("Text");
				if (text != null){
					_screenCrystalTotal = text.GetComponent<TextMesh>();
				}

				OnChangeCrystal(null);
				Bounds counterBounds = totalCrystaCounter.GetSpriteBound();
				// Centres the counter horizontally and puts it 55 units under the header.
				totalCrystaCounter.localPosition = new Vector3(-counterBounds.size.x/2f, head.localPosition.y - headSize.y - 55);
													yPosition = totalCrystaCounter.localPosition.y - counterBounds.size.y + 65f;
			}

			Transform buttons = _screenForm.FindChild("Buttons");
			Transform[] buts = buttons.GetChilds();
			for (int i = 0;i < buts.Length;i ++){
				// Stacks the buttons downward in child order, 200 units apart.
				buts[i].localPosition = new Vector3(0, i*-200);
			}

			Transform buttonsPh 			= buttons.transform;
			buttonsPh.localPosition 		= buttonsPh.localPosition.SetY(yPosition - 125);

			Bounds bounds 					= _screenForm.GetSpriteBound();
			tk2dSlicedSprite background 		= _screenForm.FindChild("Background").GetComponent<tk2dSlicedSprite>();
			// Sets the height in units of 8: form bounds of 800 give 800/8+8 = 108. The clamp
			// keeps the result between 49.25 and 258.
			background.dimensions 		= new Vector2(background.dimensions.x, Mathf.Clamp(bounds.size.y, 330, 2000) / 8 + 8);
			// Raises the form by half the background height, e.g. 108*4 = 432.
			_screenForm.localPosition 		= new Vector3(0, background.dimensions.y * 4, 0);

			// Removed again in Hide and OnDestroy.
			Ref.mess.Listen(GameEvent.SET_CRYSTAL, OnChangeCrystal);

			_ShowAnim();
			_Show();
		}
	}

	public virtual void Hide(){
		if(Ref.mess != null){
			Ref.mess.Remove(GameEvent.SET_CRYSTAL, OnChangeCrystal);
		}

		// _HideAnim has already nulled _screen, so isShow is false inside _Hide.
		_HideAnim();
		_Hide();
	}

	public void ButtonClick(string id){
		if (isShow) _OnButtonClick(id);
	}

	public virtual bool isShow{
		get { return _screen != null; }
	}

	protected virtual void _Show(){}
	protected virtual void _Hide(){}
	protected virtual void _Update(){}
	protected virtual void _OnButtonClick(string id){}

	protected virtual void _InitScreen(){}

	protected virtual void _OnAndroidBackClick(){
		ButtonClick("Cancel");
	}

	void OnChangeCrystal(MessageEvent e){
		if (_screenCrystalTotal != null){
			_screenCrystalTotal.text = Labels.coinText;
		}
	}

	protected void _ShowAnim(){
		tk2dSprite[] sprs = _screenForm.GetComponentsInChildren<tk2dSprite>();
		TextMesh[] texts = _screenForm.GetComponentsInChildren<TextMesh>();
		
		tk2dSprite bg = _screenBackground.GetComponent<tk2dSprite>();
		Color cBg = bg.color;
		// The background starts transparent and returns to its own colour over the full time.
		// Sprites and texts fade in over half that time.
		bg.color = cBg.SetA(0);
		HOTween.To(bg, _TIME_ANIM, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", cBg).Ease(EaseType.EaseInSine));

		foreach (tk2dSprite sp in sprs){
			sp.color = Color.white.SetA(0);
			HOTween.To(sp, _TIME_ANIM/2, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", Color.white).Ease(EaseType.EaseInSine));
		}

		foreach (TextMesh text in texts){
			Color ct = text.color;
			text.color = ct.SetA(0);
			HOTween.To(text, _TIME_ANIM/2, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", ct).Ease(EaseType.EaseInSine));
		}

		_screenForm.localScale = Vector3.one * 0.5f;
		HOTween.To(_screenForm, _TIME_ANIM, new TweenParms().AutoKill(true).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one));
	}

	protected void _HideAnim(){
		if (_screen != null){
			tk2dSprite[] sprs = _screenForm.GetComponentsInChildren<tk2dSprite>();
			TextMesh[] texts = _screenForm.GetComponentsInChildren<TextMesh>();

			// The background and texts fade toward transparent black, while the sprites fade
			// toward transparent white.
			HOTween.To(_screenBackground.GetComponent<tk2dSprite>(), _TIME_ANIM, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", Color.black.SetA(0)).Ease(EaseType.EaseInSine));

			foreach (tk2dSprite sp in sprs){
				HOTween.To(sp, _TIME_ANIM, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", Color.white.SetA(0)).Ease(EaseType.EaseInSine));
			}

			foreach (TextMesh text in texts){
				HOTween.To(text, _TIME_ANIM, new TweenParms().UpdateType(UpdateType.TimeScaleIndependentUpdate).Prop("color", Color.black.SetA(0)).Ease(EaseType.EaseInSine));
			}

			HOTween.To(_screenForm, _TIME_ANIM, new TweenParms().AutoKill(true).
			           Ease(EaseType.EaseInBack).UpdateType(UpdateType.TimeScaleIndependentUpdate).OnComplete(_Destroy, _screen).Prop("localScale", Vector3.one * 0.5f));

			_screen = null;
		}
	}

	protected void _Destroy(TweenEvent e){
		// Holds the screen Transform given to OnComplete in _HideAnim.
		Transform t = e.parms[0] as Transform;
		if (t != null) Destroy(t.gameObject);
	}

	protected virtual void OnDestroy(){
		if(Ref.mess != null){
			Ref.mess.Remove(GameEvent.SET_CRYSTAL, OnChangeCrystal);
		}
	}

	public void OnUpdate(){
		_Update();
		if (_screen != null){
			if (Input.GetKeyDown(KeyCode.Escape) && _isGapFrame){
				UISubScreen[] subsc = Reference.Gets<UISubScreen>();

				// Picks the visible screen with the highest open id; only that screen answers
				// Escape.
				long max = -1;
				UISubScreen maxScreen = null;
				foreach (UISubScreen subs in subsc){
					if (subs.isShow && subs._idOpen > max){
						max = subs._idOpen;
						maxScreen = subs;
					}
				}

				if (maxScreen != null && maxScreen == this){
					GapInvoke(_OnAndroidBackClick);
				}

			}
			// Set after the check, so the frame that opened the screen never counts.
			_isGapFrame = true;
		}
	}
}
