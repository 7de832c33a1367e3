// Stand-in for 2D Toolkit (tk2d): UI items (taps are simulated), toggle button, progress bar, scrollable area, UI manager.
using System;
using UnityEngine;

/// <summary>
/// Turning its object off locks all UI input: items take no taps while no manager is active.
/// </summary>
public class tk2dUIManager : MonoBehaviour {
}

public struct tk2dUITouch {
	public Vector2 position;
	public int fingerId;
}

/// <summary>
/// A tap is SimulateDown then SimulateUp (or SimulateClick): down, then up, release and click,
/// each also sent by name with the item to sendMessageTarget (the item's own object if none).
/// </summary>
public class tk2dUIItem : MonoBehaviour {
	// A simulated tap belongs to no real finger.
	const int SIMULATED_FINGER_ID = -1;

	public GameObject sendMessageTarget;
	public string SendMessageOnDownMethodName = "";
	public string SendMessageOnUpMethodName = "";
	public string SendMessageOnClickMethodName = "";
	public string SendMessageOnReleaseMethodName = "";

	public event Action<tk2dUIItem> OnClickUIItem;

	bool _isPressed;

	public tk2dUITouch Touch { get; private set; }

	public void SimulateClick() {
		SimulateDown();
		SimulateUp();
	}

	public void SimulateDown() {
		if (_IsHittable()) {
			_isPressed = true;
			Touch = new tk2dUITouch { position = transform.position, fingerId = SIMULATED_FINGER_ID };
			_Send(SendMessageOnDownMethodName);
		}
	}

	// Up and release follow any press; the click only while the item can still be hit.
	public void SimulateUp() {
		if (_isPressed) {
			_isPressed = false;
			_Send(SendMessageOnUpMethodName);
			_Send(SendMessageOnReleaseMethodName);
			if (_IsHittable()) {
				if (OnClickUIItem != null) OnClickUIItem(this);
				_Send(SendMessageOnClickMethodName);
			}
		}
	}

	bool _IsHittable() {
		return enabled && gameObject.activeInHierarchy && (collider == null || collider.enabled)
			&& FindObjectOfType(typeof(tk2dUIManager)) != null;
	}

	void _Send(string methodName) {
		if (!string.IsNullOrEmpty(methodName)) {
			(sendMessageTarget != null ? sendMessageTarget : gameObject).SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

/// <summary>
/// Flips IsOn on each click of its item and sends SendMessageOnToggleMethodName with itself to
/// sendMessageTarget (its own object if none). Setting IsOn from code sends nothing.
/// </summary>
public class tk2dUIToggleButton : MonoBehaviour {
	public tk2dUIItem uiItem;
	public GameObject sendMessageTarget;
	public string SendMessageOnToggleMethodName = "";

	public bool IsOn { get; set; }

	void Awake() {
		if (uiItem == null) uiItem = GetComponent<tk2dUIItem>();
	}

	void OnEnable() {
		uiItem.OnClickUIItem += _OnClick;
	}

	void OnDisable() {
		uiItem.OnClickUIItem -= _OnClick;
	}

	void _OnClick(tk2dUIItem item) {
		IsOn = !IsOn;
		if (!string.IsNullOrEmpty(SendMessageOnToggleMethodName)) {
			(sendMessageTarget != null ? sendMessageTarget : gameObject).SendMessage(SendMessageOnToggleMethodName, this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

/// <summary>
/// Value 0..1; the clipped bar shows that part of its width.
/// </summary>
public class tk2dUIProgressBar : MonoBehaviour {
	public tk2dClippedSprite clippedSpriteBar;

	float _value;

	public float Value {
		get { return _value; }
		set {
			_value = Mathf.Clamp01(value);
			if (clippedSpriteBar != null) clippedSpriteBar.ClipRect = new Rect(0, 0, _value, 1);
		}
	}
}

/// <summary>
/// Value 0..1 scrolls contentContainer over the part of ContentLength that does not fit in
/// VisibleAreaLength: along x the content moves left (to -offset), along y it moves up (to +offset).
/// A finger that lands on backgroundUIItem's sprite presses that item and drags the content with
/// it; after release the content glides on at the speed of the last move, decaying each frame.
/// Each drag or glide step sends SendMessageOnScrollMethodName with the area to SendMessageTarget.
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour {
	public enum Axes { XAxis, YAxis }

	// Share of the glide speed kept from one frame to the next, and the speed at which it stops.
	const float SWIPE_DECAY = 0.92f;
	const float SWIPE_STOP = 0.05f;

	public Axes scrollAxes = Axes.XAxis;
	public GameObject contentContainer;
	public tk2dUIItem backgroundUIItem;
	public GameObject SendMessageTarget;
	public string SendMessageOnScrollMethodName = "";

	float _value;
	float _contentLength;
	float _visibleAreaLength;
	int _fingerId = -1;
	float _lastTouch;
	// World units per frame along the axis.
	float _velocity;

	public float swipeCurrVelocity {
		get { return _velocity; }
	}

	public float Value {
		get { return _value; }
		set { _value = Mathf.Clamp01(value); _MoveContent(); }
	}

	public float ContentLength {
		get { return _contentLength; }
		set { _contentLength = value; _MoveContent(); }
	}

	public float VisibleAreaLength {
		get { return _visibleAreaLength; }
		set { _visibleAreaLength = value; _MoveContent(); }
	}

	void Update() {
		if (backgroundUIItem == null) return;
		foreach (Touch t in Input.touches) {
			Vector3 world = Camera.main.ScreenToWorldPoint(t.position);
			float along = scrollAxes == Axes.XAxis ? world.x : world.y;
			if (t.phase == TouchPhase.Began && _fingerId < 0 && _IsOnBackground(world)) {
				_fingerId = t.fingerId;
				_lastTouch = along;
				_velocity = 0;
				backgroundUIItem.SimulateDown();
			} else if (t.fingerId == _fingerId && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)) {
				_fingerId = -1;
				backgroundUIItem.SimulateUp();
			} else if (t.fingerId == _fingerId && t.phase == TouchPhase.Moved) {
				_velocity = along - _lastTouch;
				_lastTouch = along;
				_Scroll(_velocity);
			}
		}
		if (_fingerId < 0 && _velocity != 0) {
			_velocity = Mathf.Abs(_velocity) < SWIPE_STOP ? 0 : _velocity * SWIPE_DECAY;
			_Scroll(_velocity);
		}
	}

	bool _IsOnBackground(Vector3 world) {
		Bounds bounds = backgroundUIItem.GetComponent<tk2dBaseSprite>().GetBounds();
		bounds.center += backgroundUIItem.transform.position;
		return backgroundUIItem.gameObject.activeInHierarchy && world.x >= bounds.min.x && world.x <= bounds.max.x && world.y >= bounds.min.y && world.y <= bounds.max.y;
	}

	// The content follows the finger: along x a drag to the right lowers Value, along y a drag up raises it.
	void _Scroll(float delta) {
		float length = _contentLength - _visibleAreaLength;
		if (delta == 0 || length <= 0) return;
		Value = _value + (scrollAxes == Axes.XAxis ? -delta : delta) / length;
		if (SendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnScrollMethodName)) {
			SendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	void _MoveContent() {
		float offset = Mathf.Max(0, _contentLength - _visibleAreaLength) * _value;
		Transform content = contentContainer.transform;
		Vector3 position = content.localPosition;
		if (scrollAxes == Axes.XAxis) position.x = -offset;
		else position.y = offset;
		content.localPosition = position;
	}
}
