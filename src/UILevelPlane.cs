/*
 * Shows a level tile on the level map only while the tile is near the camera view. Each frame it
 * tests its position against the view rectangle widened by a margin, creates the levelPlane prefab
 * as a child when the position comes in, and destroys that child when it goes out. When the child
 * is created it is filled from storage with the level number, a padded score, a level colour and
 * coloured stars. A click on the child is passed on as the click event with level. The view
 * rectangle is refreshed on each screen-resize message.
 */
using UnityEngine;

public class UILevelPlane : UnityEngine.MonoBehaviour {
	public event System.Action<int> click;
	public GameObject levelPlane;
	public int level;
	private Transform _target;
	private Transform _transform;
	private Rect _view;
	
	/// <summary>
	/// Margin added on every side of the view rectangle, so a tile is built a little before it
	/// scrolls into view and removed a little after it leaves.
	/// </summary>
	private float _size = 230;
	
	private readonly Color[] STAR_COLORS = new Color[] {
		new Color(0, 0.62f, 1), new Color(1f, 0.67f, 0), new Color(0.75f, 0, 1)
	};
	
	// Use this for initialization
	private void Start () {
		_transform = transform;
		
		// Filling _view and running Update here builds the tile in the frame the component starts,
		// without waiting for a resize message.
		OnScreenResize(null);
		Update();
		
		Ref.mess.Listen(GameEvent.SCREEN_RESIZE, OnScreenResize);
	}
	
	private void OnScreenResize(MessageEvent e) {
			_view = Ref.levelCamera.view;
	}
	
	// Update is called once per frame
	private void Update () {
		// With a view at x 0 and width 1000, a tile at x -200 is inside -230..1230 and stays; at x
		// -300 it is removed.
		Vector3 position = _transform.position;
		if (position.x > _view.x - _size && 
			position.x < _view.x + _view.width + _size &&
			position.y > _view.y - _size && 
			position.y < _view.y + _view.height + _size) {
			
			if (_target == null) {
				_Create();
			}
		} else {
			if (_target != null) {
				_Destroy();
			}
		}
	}
	
	/// <summary>
	/// Drops the tile and every click subscriber, so the component keeps no handlers from an
	/// earlier use.
	/// </summary>
	private void OnDespawned() {
		_Destroy();
		click = null;
	}
	
	private void _Destroy() {
		if (_target != null) {
			Destroy(_target.gameObject);
			_target.FindChild("Container").GetComponent<tk2dUIItem>().OnClickUIItem -= _MenuScreenLevel_OnClick;
			_target = null;
		}
	}
	
	private void _Create() {
		Transform t = (Instantiate(levelPlane) as GameObject).transform;
		t.parent = transform;
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		t.localRotation = Quaternion.identity;
		
		Transform tr = t.FindChild("Container");
		_target = t;
		
		// BACK
		Transform tBack = tr.FindChild("Background");
		if (tBack != null) {
			tBack.GetComponent<tk2dSprite>().color = Color.white;
		}
		
		// CLICK
		tr.GetComponent<tk2dUIItem>().OnClickUIItem += _MenuScreenLevel_OnClick;
		
		// TEXT
		int levelInLocation = Labels.GetLevelInLocation(level);
		Transform tText = tr.FindChild("Text");
		if (tText != null) {
			TextMesh tLevelText = tText.GetComponent<TextMesh>(); 
			tLevelText.text = levelInLocation.ToString();
			tLevelText.color = Color.black;
			// One-digit numbers get the larger scale 2.3; numbers from 10 up, and negative
			// numbers, get 1.7.
			tLevelText.transform.localScale = (levelInLocation >= 0 && levelInLocation <= 9 ? 2.3f : 1.7f) * Vector3.one;
		}
		
		// SCORE
		Transform tScore = tr.FindChild("ScoreCounter/Text");
		if (tScore != null) {
			if (Ref.storage.GetLevelScore(level) > 0) {
				tScore.parent.gameObject.SetActive(true);
				// The score is zero-padded to four digits, so 57 shows as 0057. The counter is
				// then moved left by half its sprite width so it sits centred.
				tScore.GetComponent<TextMesh>().text = Ref.storage.GetLevelScore(level).ToString("0000");
				Transform tbgScore = tr.FindChild("ScoreCounter");
				tbgScore.localPosition = tbgScore.localPosition.SetX(-Utils.GetSpriteBound(tbgScore).size.x / 2);
			} else {
				tScore.parent.gameObject.SetActive(false);
			}
		}
		
		// FRONT
		tr.FindChild("Frontground").GetComponent<tk2dBaseSprite>().color = Ref.menu.GetSpectorColor(levelInLocation);
				
		// STAR
		tk2dBaseSprite[] stars = new tk2dBaseSprite[LevelManager.STAR_MAX];
		// If any StarN child is missing, the array is set to null and no star is shown or
		// coloured.
		for (int i = 0; i < stars.Length; i++) {
			Transform tStar = tr.FindChild("Star" + i);
			if (tStar != null) {
				stars[i] = tStar.GetComponent<tk2dBaseSprite>();
				stars[i].gameObject.SetActive(false);
			} else {
				stars = null;
				break;
			}
		}
		if (stars != null) {
			// One star shows only the middle sprite, two stars show the first two sprites, and any
			// other count leaves all of them hidden.
			switch (Ref.storage.GetStarCount(level))
			{
			case 1:
				stars[1].gameObject.SetActive(true);
				break;
			case 2:
				stars[0].gameObject.SetActive(true);
				stars[1].gameObject.SetActive(true);
				break;
			case 3:
				stars[0].gameObject.SetActive(true);
				stars[1].gameObject.SetActive(true);
				stars[2].gameObject.SetActive(true);
				break;
			}
			
			// Each visible sprite takes the colour of the next earned star after the last one
			// used. With stars 0 and 2 earned, sprite 0 gets colour 0 and k becomes 1; sprite 1
			// skips star 1 and gets colour 2.
			int k = 0;
			for (int i = 0; i < stars.Length; i++) {
				if (stars[i].gameObject.activeSelf) {
					for (int j = k; j < LevelManager.STAR_MAX; j++) {
						if (Ref.storage.GetStar(level, j)) {
							stars[i].color = STAR_COLORS[j];
							k = j + 1;
							break;
						}					
					}
					
				}
			}
		}
	}
	
	private void _MenuScreenLevel_OnClick(tk2dUIItem item) {
		if (click != null) {
			click(level);
		}
	}
	
	private void OnDestroy() {
		if (Ref.mess != null) {
			Ref.mess.Remove(GameEvent.SCREEN_RESIZE, OnScreenResize);
		}
	}
}
