// Stand-in for the Chartboost ad SDK: no ad is ever available.
using System;
using UnityEngine;

namespace ChartboostSDK {
	public static class Chartboost {
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Action<CBLocation> didDismissInterstitial;
		public static event Action<CBLocation> didCloseInterstitial;
		public static event Action<CBLocation> didClickInterstitial;
		public static event Action<CBLocation> didCacheInterstitial;
		public static event Func<CBLocation, bool> shouldDisplayInterstitial;
		public static event Action<CBLocation> didDisplayInterstitial;

		public static event Action<CBLocation, CBImpressionError> didFailToLoadMoreApps;
		public static event Action<CBLocation> didDismissMoreApps;
		public static event Action<CBLocation> didCloseMoreApps;
		public static event Action<CBLocation> didClickMoreApps;
		public static event Action<CBLocation> didCacheMoreApps;
		public static event Func<CBLocation, bool> shouldDisplayMoreApps;
		public static event Action<CBLocation> didDisplayMoreApps;

		public static event Action<CBLocation, CBImpressionError> didFailToRecordClick;

		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
		public static event Action<CBLocation> didDismissRewardedVideo;
		public static event Action<CBLocation> didCloseRewardedVideo;
		public static event Action<CBLocation> didClickRewardedVideo;
		public static event Action<CBLocation> didCacheRewardedVideo;
		public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Action<CBLocation> didDisplayRewardedVideo;

		public static event Action<CBLocation> didCacheInPlay;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInPlay;

		public static event Action didPauseClickForConfirmation;
		public static event Action<CBLocation> willDisplayVideo;

		// Caching finds no ad and reports it, as the SDK does on a device that gets none.
		public static void cacheInterstitial(CBLocation location) {
			if (didFailToLoadInterstitial != null) didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
		}

		public static void cacheRewardedVideo(CBLocation location) {
			if (didFailToLoadRewardedVideo != null) didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
		}

		public static void cacheInPlay(CBLocation location) {
			if (didFailToLoadInPlay != null) didFailToLoadInPlay(location, CBImpressionError.NoAdFound);
		}

		public static bool hasInterstitial(CBLocation location) { return false; }
		public static bool hasRewardedVideo(CBLocation location) { return false; }
		public static bool hasInPlay(CBLocation location) { return false; }
		public static CBInPlay getInPlay(CBLocation location) { return null; }
		public static bool isAnyViewVisible() { return false; }

		public static void showInterstitial(CBLocation location) {
			Debug.Log("Chartboost: showInterstitial at " + location + " (no ad)");
		}

		public static void showRewardedVideo(CBLocation location) {
			Debug.Log("Chartboost: showRewardedVideo at " + location + " (no ad)");
		}
	}

	public class CBLocation {
		public static readonly CBLocation Default = new CBLocation("Default");

		private readonly string _name;

		private CBLocation(string name) { _name = name; }

		public override string ToString() { return _name; }
	}

	public enum CBImpressionError {
		InternetUnavailable,
		NoAdFound,
		UserCancellation,
	}

	public class CBInPlay {
		public Texture2D appIcon;
		public string appName;

		public void show() { }
		public void click() { }
	}
}
