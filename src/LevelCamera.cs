/*
 * Tracks screen size and device orientation around a tk2d camera, and gives the visible area as a
 * Rect between two anchor children. In menus, Update sees a new physical orientation that differs
 * from the screen's, sends PRE_PRE_SCREEN_RESIZE, waits two frames, then rotates the screen and
 * rechecks its size. A size change calls DropCacheValueAll and sends PRE_SCREEN_RESIZE then
 * SCREEN_RESIZE. Awake turns off auto-rotation, so Screen.orientation changes only through
 * _SetDeviceOrientation.
 */
using UnityEngine;
using System;

public class LevelCamera:Reference {

	Vector2 _screen;
	DeviceOrientation _orentation;
	ShopSubScreen _shopSubScreen;

	public LevelCamera() {

	}

	tk2dCamera tk2dCamera {
		get {
			return FindAndCacheComponent<tk2dCamera>();
		}
	}

	public Rect view {
		get {
			return GetValue<Rect>(
				delegate {
					return _GetViewFromAchorCamera(tk2dCamera.transform, false);
				}
			);
		}
	}

	public Rect nativeView {
		get {
			return GetValue<Rect>(
				delegate {
					return _GetViewFromAchorCamera(tk2dCamera.transform, true);
				}
			);
		}
	}

	/// <summary>
	/// Forces both anchors to update so their local positions fit the current screen, then takes
	/// the lower of each coordinate as the origin and the absolute difference as the size. For
	/// example, anchors at (-5,-3) and (5,3) give Rect(-5,-3,10,6). Throws when the camera
	/// transform has fewer than two children.
	/// </summary>
	Rect _GetViewFromAchorCamera(Transform tr, bool isNative) {
		if(tr.childCount >= 2) {
			Transform[] achorList = _GetAchorCamera(tr, isNative);
			for(int i=0; i<achorList.Length; i++)
				achorList[i].GetComponent<tk2dCameraAnchor>().ForceUpdateTransform();
			
			Vector3 pos1 = achorList[0].transform.localPosition;
			Vector3 pos2 = achorList[1].transform.localPosition;
						
			Vector2 size = (Vector2)(pos1 - pos2);
			return new Rect(Mathf.Min(pos1.x, pos2.x), Mathf.Min(pos1.y, pos2.y), Mathf.Abs(size.x), Mathf.Abs(size.y));
		}else
			throw new Exception("Anchor in child transform < 2");
	}	

	Transform[] _GetAchorCamera(Transform tr, bool isNative) {
		if(isNative)
			return new Transform[]{
				tr.FindChild("NativeAnchor (LowerLeft)"),
				tr.FindChild("NativeAnchor (UpperRight)")
			};
		return new Transform[]{
			tr.FindChild("Anchor (LowerLeft)"),
			tr.FindChild("Anchor (UpperRight)")
		};
	}

	void Awake() {
		
		SetAutoRotateScreen(false);
		_shopSubScreen = Get<ShopSubScreen>();

	}

	void Start() {

		_Check_ScreenResize();
		// Start calls Update directly so the orientation checks also run in the first frame.
		Update();

	}

	public void SetAutoRotateScreen(bool enable) {
		Screen.autorotateToLandscapeLeft = enable;
		Screen.autorotateToLandscapeRight = enable;
		Screen.autorotateToPortrait = enable;
		Screen.autorotateToPortraitUpsideDown = enable;
	}
			
	/// <summary>
	/// -1 means no rotation is pending; 0 starts the count after a new orientation, and when it
	/// reaches 2, two Update calls later, the rotation is applied.
	/// </summary>
	int _pendingOrientationFrames = -1;

	// Update is called once per frame
	void Update() {
		// Orientation is handled only in menus, outside level loads, after the first half second
		// of a level, and while the shop sub-screen is hidden.
		if(AppManager.isMenu && !Application.isLoadingLevel && Time.timeSinceLevelLoad > 0.5f && !_shopSubScreen.isShow) {

			if(_pendingOrientationFrames >= 0) {
				
				_pendingOrientationFrames++;

				if(_pendingOrientationFrames >= 2) {
					_pendingOrientationFrames = -1;

					_SetDeviceOrientation();

					_Check_ScreenResize();
				}
			}

			if(_orentation != Input.deviceOrientation) {
				

				// Face-up, face-down and unknown readings are ignored, so _orentation keeps the
				// last usable orientation.
				if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft || 
				   	Input.deviceOrientation == DeviceOrientation.LandscapeRight || 
				   	Input.deviceOrientation == DeviceOrientation.Portrait || 
				   	Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown) {
					
					
					// A rotation starts only when the screen is not already in the matching
					// orientation.
					if(!(Input.deviceOrientation == DeviceOrientation.LandscapeLeft && Screen.orientation == ScreenOrientation.LandscapeLeft) && 
				   		!(Input.deviceOrientation == DeviceOrientation.LandscapeRight && Screen.orientation == ScreenOrientation.LandscapeRight) && 
				   		!(Input.deviceOrientation == DeviceOrientation.Portrait && Screen.orientation == ScreenOrientation.Portrait) && 
				   		!(Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown && Screen.orientation == ScreenOrientation.PortraitUpsideDown)) {
						
						_orentation = Input.deviceOrientation;

						Ref.mess.Send(GameEvent.PRE_PRE_SCREEN_RESIZE);
						
						_pendingOrientationFrames = 0;
						
						
					}
				}			
			}


			_Check_ScreenResize();
		}			
	}

	void _SetDeviceOrientation() {

		_orentation = Input.deviceOrientation;
		
		if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft) {
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
		else if(Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}
		else if(Input.deviceOrientation == DeviceOrientation.Portrait) {
			Screen.orientation = ScreenOrientation.Portrait;
		}
		else if(Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown) {
			Screen.orientation = ScreenOrientation.PortraitUpsideDown;
		}
	}

	void _Check_ScreenResize() {
		
		// _screen starts at (0,0), so the first call sends the events whenever the screen has a
		// nonzero size.
		if(_screen.x != Screen.width || _screen.y != Screen.height) {
			
			
			_screen = new Vector2(Screen.width, Screen.height);
			
			DropCacheValueAll();
			Ref.mess.Send(GameEvent.PRE_SCREEN_RESIZE);
			Ref.mess.Send(GameEvent.SCREEN_RESIZE);
			
			
			
		}
		
		
		
	}
	

}
