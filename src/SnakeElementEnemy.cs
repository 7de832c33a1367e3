/// <summary>
/// A snake segment that dies only on a missing pixel it cannot snap back from; armored pixels are
/// ignored. SelectablePixel always returns 3.
/// </summary>
public class SnakeElementEnemy : Enemy {
    protected override void OnPixel(GridLevel.GridPixel pixel) {
        if (!pixel.isExists) {
            if (TrySnapToNearPixel() == SideBorder.NONE) {
                OnDie();
            }
        }
    }

    protected override int SelectablePixel() {
        return 3;
    }
}
