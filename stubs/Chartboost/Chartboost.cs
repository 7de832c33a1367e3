// Stand-in for the Chartboost ad SDK: each cache request gets a blank ad (an in-play ad has a blank
// icon and a name); each show prints what is shown, then reports it displayed and closed.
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

		const string AD = "Blank ad";

		static bool _isInterstitial, _isRewardedVideo, _isInPlay;

		/// <summary>
		/// Caching always succeeds at once and fires didCacheInterstitial inside this call, where
		/// the SDK loads over the network and answers later, possibly with
		/// didFailToLoadInterstitial.
		/// </summary>
		public static void cacheInterstitial(CBLocation location) {
			_isInterstitial = true;
			if (didCacheInterstitial != null) didCacheInterstitial(location);
		}

		public static void cacheRewardedVideo(CBLocation location) {
			_isRewardedVideo = true;
			if (didCacheRewardedVideo != null) didCacheRewardedVideo(location);
		}

		public static void cacheInPlay(CBLocation location) {
			_isInPlay = true;
			if (didCacheInPlay != null) didCacheInPlay(location);
		}

		/// <summary>
		/// The location is ignored and the flags are never cleared, whereas the SDK keeps its cache
		/// per location.
		/// </summary>
		public static bool hasInterstitial(CBLocation location) { return _isInterstitial; }
		public static bool hasRewardedVideo(CBLocation location) { return _isRewardedVideo; }
		public static bool hasInPlay(CBLocation location) { return _isInPlay; }

		public static CBInPlay getInPlay(CBLocation location) {
			return _isInPlay ? new CBInPlay { appIcon = new Texture2D(80, 80) { name = AD }, appName = AD } : null;
		}

		public static bool isAnyViewVisible() { return false; }

		/// <summary>
		/// shouldDisplayInterstitial is not consulted, and close and dismiss follow at once, where
		/// the SDK asks before display and waits for the user to close the ad.
		/// </summary>
		public static void showInterstitial(CBLocation location) {
			Debug.Log("Chartboost: interstitial shown at " + location + ": " + AD);
			if (didDisplayInterstitial != null) didDisplayInterstitial(location);
			if (didCloseInterstitial != null) didCloseInterstitial(location);
			if (didDismissInterstitial != null) didDismissInterstitial(location);
		}

		// The video is watched to its end: it completes with its reward before it closes.
		public static void showRewardedVideo(CBLocation location) {
			Debug.Log("Chartboost: rewarded video shown at " + location + ": " + AD);
			if (didDisplayRewardedVideo != null) didDisplayRewardedVideo(location);
			if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, 1);
			if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
			if (didDismissRewardedVideo != null) didDismissRewardedVideo(location);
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

		public void show() { Debug.Log("Chartboost: in-play ad shown: " + appName); }
		public void click() { }
	}
}
