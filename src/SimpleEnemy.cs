/// <summary>
/// An enemy that dies on a missing or armored pixel unless it can snap to a nearby border, and that
/// ignores cut lines.
/// </summary>
public class SimpleEnemy : Enemy {
    protected override void OnPixel(GridLevel.GridPixel pixel) {
        if (!pixel.isExists || pixel.isArmor) {
            SideBorder sideBorder = TrySnapToNearPixel();
            if (sideBorder == SideBorder.NONE) {
                OnDie();
            }
        }
    }

    protected override void OnTouchCutLine(int fingerId, UnityEngine.Collider coll) {
    }
}
