using UnityEngine;

/// <summary>
/// Opens the offer wall for crystals. The wall is not available here, so no view ever opens and
/// there are no earned points to credit.
/// </summary>
public class TapjoyManager : MonoBehaviour {

	public bool isViewShowing {
		get { return false; }
	}

	public void RefreshTapPoints() {
	}

	public void ShowOffers() {
		if (!TapjoyOfferWall.ShowOffers()) {
			Ref.mess.Send(GameEvent.TAPJOY_FAIL);
		}
	}
}
