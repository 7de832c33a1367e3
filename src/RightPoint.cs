/*
 * Keeps the object at the middle of the right edge of the main camera's view. It recomputes the
 * position on awake, on start, on each screen-resize message and when Refresh is called.
 */
using UnityEngine;

public class RightPoint : MonoBehaviourExtension {

    void OnAwake() {
        Ref.mess.Listen(GameEvent.SCREEN_RESIZE, OnScreenResize);
        OnScreenResize(null);
    }

    void OnStart() {
        OnScreenResize(null);
    }

    void OnScreenResize(MessageEvent e) {
        Vector3 min = Camera.main.ScreenToWorldPoint(new Vector2(0, 0));
        Vector3 max = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
        // Taking the absolute value works whichever corner maps to the smaller world value. Center
        // plus half the width gives the right edge.
        Vector3 halfSize = (min - max).Abs() / 2;
        transform.position = (min + max) / 2;
        transform.position += new Vector3(halfSize.x, 0, 0);
        transform.localPosition = transform.localPosition.ZeroZ();
    }

    public void OnDestroy() {
        if (Ref.mess != null)
            Ref.mess.Remove(GameEvent.SCREEN_RESIZE, OnScreenResize);
    }

    public void Refresh() {
        OnScreenResize(null);
    }
}
