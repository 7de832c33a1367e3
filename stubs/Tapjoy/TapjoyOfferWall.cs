// Stand-in for the Tapjoy offer wall: the wall is never available.
using UnityEngine;

public static class TapjoyOfferWall {
	/// <summary>Opens the wall; false when it cannot be shown.</summary>
	public static bool ShowOffers() {
		Debug.Log("Tapjoy: offer wall requested (unavailable)");
		return false;
	}
}
