/*
 * Keeps the child sprite's GameObject active and tinted to the parent TextMesh color only while
 * the level's score multiplier isn't 1 and the text isn't empty. Otherwise it deactivates it, and
 * the renderer stays off every frame either way.
 */
using UnityEngine;

public class BehaviourLikeText : MonoBehaviour
{
	private TextMesh _text;
	private tk2dSprite _sprite;
	private LevelManager _level;
	private GameObject _spriteObject;
	
	private void Awake()
	{
		_text = transform.parent.GetComponent<TextMesh>();
		_sprite = transform.GetChild(0).GetComponent<tk2dSprite>();
		_spriteObject = _sprite.gameObject;
		_level = Ref.level;
		Update();
	}
	
	private void Update()
	{
		if (_level.scoreMul != 1 && _text.text.Length > 0)
		{
			_sprite.color = _text.color;
			
			if (!_spriteObject.activeSelf)
				_spriteObject.SetActive(true);
		}
		else if (_spriteObject.activeSelf)
			_spriteObject.SetActive(false);
		
		// Không cho hiển thị luôn
		_sprite.enabled = false;
	}
}
