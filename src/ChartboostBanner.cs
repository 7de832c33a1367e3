/*
 * Shows a Chartboost in-play ad as an icon with an optional text label and passes taps on to the
 * ad. In the game scene a tap counts only if it is short and lands on an empty grid cell with
 * fewer than two filled neighbours, so play input is not read as an ad click. Outside the game any
 * click counts.
 */
using UnityEngine;
using System.Linq;

public class ChartboostBanner : MonoBehaviour {
	
	public float textureSize = 160f;
	public int sortingOrder = 2000;
	
	private float _timeClickStart;
	private float TIME_TO_CLICK = 0.4f;
	
	private Transform _trIcon;
	private Transform _trText;
	
	private tk2dSpriteFromTexture _icon;
	private TextMesh _text;
	
	private ChartboostSDK.CBInPlay _inPlay;
	
	/// <summary>
	/// Skips setup if the icon setter already ran _Init.
	/// </summary>
	void Awake() {
		if(_icon == null) {

			_Init();
		}
	}
	
	/// <summary>
	/// An "Icon" child is required; a "Text" child is optional.
	/// </summary>
	private void _Init() {
		_trIcon = transform.FindChild("Icon");
		_trText = transform.FindChild("Text");
		
		_icon = _trIcon.GetComponent<tk2dSpriteFromTexture>();
		if(_trText != null) {
			_text = _trText.GetComponent<TextMesh>();
		}
		
		if(_text != null) {
			_text.renderer.sortingOrder = sortingOrder;
		}
		
		_icon.spriteCollectionSize = tk2dSpriteCollectionSize.PixelsPerMeter(1f);
	}
	
	public void OnClick(tk2dUIItem item) {
		if(Labels.IsGame()) {
			// Example: down at 10.0 s and click at 10.3 s gives 0.3 < 0.4, so the tap passes.
			if(Time.timeSinceLevelLoad - _timeClickStart < TIME_TO_CLICK) {
				GridLevel.GridPixel pixel = Ref.gridLevel.GetPixelByGlobal(item.Touch.position);
				
				if(!pixel.isExists) {
					var neighbours = Ref.gridLevel.GetNear(pixel.pos);
					var count = neighbours.Sum(p => Ref.gridLevel.GetPixel(p).isExists?1:0);
					if(count < 2) {
						if(_inPlay != null) {
							if(Ref.sound != null) {
								Ref.sound.PlaySfx("ButtonClick");
							}
							_inPlay.click();
						}
					}
				}
			}
		} else {
			if(_inPlay != null) {
				if(Ref.sound != null) {
					Ref.sound.PlaySfx("ButtonClick");
				}
				_inPlay.click();
			}
		}
	}
	
	public void OnDown(tk2dUIItem item) {
		_timeClickStart = Time.timeSinceLevelLoad;
	}
	
	public void OnUp(tk2dUIItem item) {
	}
	
	/// <summary>
	/// The icon and name are set before show, and the ad is stored afterwards, so clicks go to it
	/// only once it is applied.
	/// </summary>
	public void ApplyInPlay(ChartboostSDK.CBInPlay inPlay) {
		
		icon = inPlay.appIcon;
		text = inPlay.appName;
		
		inPlay.show();
		
		_inPlay = inPlay;
	}
	
	#region public var
	public string text {
		get {
			if(_text != null) {
				return _text.text;
			}
			return string.Empty;
		}
		set {
			if(_text != null) {
				_text.text = value;
			}
		}
	}
	
	/// <summary>
	/// Scales the icon to textureSize; a 160 target with an 80-pixel-wide texture gives an x scale
	/// of 2. Rebuilds only when the texture changes.
	/// </summary>
	public Texture2D icon {
		get {
			return _icon.texture as Texture2D;
		}
		set {
			if(_icon == null) {
				_Init();
			}
			
			if(_icon.texture != value) {
				_icon.texture = value;
				_icon.ForceBuild();
				var sprite = _icon.GetComponent<tk2dSprite>();
				if(sprite != null) {
					var scale = new Vector2(textureSize/value.width, textureSize/value.height);
					sprite.SortingOrder = sortingOrder;
					sprite.scale = scale;
				}
			}
		}
	}
	#endregion
}
