/*
 * Replaces the system pointer with a sprite that follows the mouse and survives scene loads,
 * switching to a pressed frame while the left button is down.
 */
using UnityEngine;

public class GameCursor : MonoBehaviour
{
  private void Awake()
  {
    Object.DontDestroyOnLoad(this.gameObject);
    Screen.showCursor = false;
  }

  private void Update()
  {
    // Screen position converted to world space, with z forced to 0 for the 2D plane.
    this.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition).SetZ(0f);
    if (Input.GetMouseButtonDown(0))
    {
      tk2dSpriteAnimator animator = this.GetComponentInChildren<tk2dSpriteAnimator>();
      // Frame 1 is the pressed look and is drawn 5 units lower; the release branch restores frame
      // 0 at y 60.
      animator.SetFrame(1);
      animator.transform.localPosition = new Vector3(-9f, 55f);
    }
    else
    {
      if (!Input.GetMouseButtonUp(0))
        return;
      tk2dSpriteAnimator animator = this.GetComponentInChildren<tk2dSpriteAnimator>();
      animator.SetFrame(0);
      animator.transform.localPosition = new Vector3(-9f, 60f);
    }
  }
}
