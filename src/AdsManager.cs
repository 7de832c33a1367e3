/*
 * Drives the game's ads through two SDKs: Chartboost for in-play ads and rewarded video, and
 * RevMob for fullscreen ads. Each scene load registers handlers on Ref.mess for level start, menu
 * start and begin-screen hide, then may spawn an in-play ad object. Level starts advance a counter
 * kept in PlayerPrefs and show a RevMob fullscreen every startLevelPerShowAds starts, caching one
 * otherwise. Chartboost callbacks are attached in OnEnable and detached in OnDisable; display and
 * dismiss callbacks lock or unlock the GUI through AppManager.SetLockGui and send
 * SET_STATE_ADS_VIEW. Ref.iap.isRemoveAds turns off the level and menu ad logic.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdsManager : MonoBehaviour {
	
	/// <summary>
	/// Instantiated once in Start and parented under this object.
	/// </summary>
	public GameObject chartboostPrefab;
	/// <summary>
	/// Spawned at the origin when an in-play ad is available; it must carry a LevelAdsController,
	/// or GetComponent returns null and the ApplyInPlay call throws.
	/// </summary>
	public GameObject chartboostInPlayEnemy;
	
	/// <summary>
	/// Stays null if RevMob.Start returns null; every later RevMob call runs inside a try block
	/// that swallows exceptions.
	/// </summary>
	private RevMob _revMob;
	/// <summary>
	/// The fullscreen ad ready for the next show; _RevmobShow replaces it right after showing it.
	/// </summary>
	private RevMobFullscreen _revMobFullscreen;
	/// <summary>
	/// The fullscreen ad shown most recently, kept so the begin-screen-hide event can close it.
	/// </summary>
	private RevMobFullscreen _revMobFullscreenLast;
	
	/// <summary>
	/// Counted level starts between RevMob fullscreens; with 4, the ad shows on every fourth
	/// non-tutorial level start.
	/// </summary>
	public int startLevelPerShowAds = 4;
	
	/// <summary>
	/// Unity calls this on every scene load; the IsListen checks stop repeated loads from adding
	/// the same handler again, so each event runs its handler once.
	/// </summary>
	void OnLevelWasLoaded(int level) {
		if(!Ref.mess.IsListen(GameEvent.START_LEVEL, _Event_LevelStart)) {
			Ref.mess.Listen(GameEvent.START_LEVEL, _Event_LevelStart);
		}
		if(!Ref.mess.IsListen(GameEvent.START_MENU, _Event_MenuStart)) {
			Ref.mess.Listen(GameEvent.START_MENU, _Event_MenuStart);
		}
		
		if(!Ref.mess.IsListen(GameEvent.BEGIN_SCREEN_HIDE, _Event_BeginHideStart)) {
			Ref.mess.Listen(GameEvent.BEGIN_SCREEN_HIDE, _Event_BeginHideStart);
		}
		
		_Check_InPlay_InLevel();
	}
	
	void Start() {
		GameObject chartboost = Instantiate(chartboostPrefab) as GameObject;
		chartboost.transform.parent = transform;
		
		
		// The RevMob id map has a single Android entry; RevMob.Start also receives this object's
		// name.
		Dictionary<string, string> ids = new Dictionary<string, string>(){
			{"Android", Labels.REVMOB_ID}
		};
		_revMob = RevMob.Start(ids , gameObject.name);
		if(_revMob != null) {
			_revMobFullscreen = _revMob.CreateFullscreen();
		}
		
		DebugLog("AdsManager : Start");
	}
	
	/// <summary>
	/// All three conditions must hold: in-play enabled, the game scene, and ads not removed. The
	/// enemy object is spawned only when the SDK returns an in-play ad.
	/// </summary>
	private void _Check_InPlay_InLevel() {
		if(Labels.IsUseInPlay() && Labels.IsGame() && !Ref.iap.isRemoveAds) {
			var inPlay = ChartboostSDK.Chartboost.getInPlay(ChartboostSDK.CBLocation.Default);
			
			if(inPlay != null) {
				GameObject inPlayEnemy = Instantiate(chartboostInPlayEnemy, Vector3.zero, Quaternion.identity) as GameObject;
				inPlayEnemy.GetComponent<LevelAdsController>().ApplyInPlay(inPlay);
			}
		}
	}
	
	/// <summary>
	/// Stored in PlayerPrefs under "Ads:elsc", so the count carries over app restarts and starts at
	/// 0. Each read or write goes through PlayerPrefs.
	/// </summary>
	private int _eventLevelStartCounter {
		get {return PlayerPrefs.GetInt("Ads:elsc", 0);}
		set {PlayerPrefs.SetInt("Ads:elsc", value);}
	}
	
	/// <summary>
	/// Closes the fullscreen from the last _RevmobShow and clears the reference, so a second event
	/// does nothing; SDK exceptions are swallowed.
	/// </summary>
	private void _Event_BeginHideStart(MessageEvent e) {
		try {
			if(_revMobFullscreenLast != null) {
				_revMobFullscreenLast.Hide();
				_revMobFullscreenLast = null;
			}
		} catch (System.Exception ex) {
			
		}
	}
	
	/// <summary>
	/// The menu only caches an in-play ad, while level start also runs the interstitial counter. A
	/// null Ref.iap skips all ad logic.
	/// </summary>
	private void _Event_MenuStart(MessageEvent e) {
		if(Ref.iap != null && !Ref.iap.isRemoveAds) {
			_InPlayLogic();
		}
	}
	
	private void _Event_LevelStart(MessageEvent e) {
		if(Ref.iap != null && !Ref.iap.isRemoveAds) {
			_InterstitialLogic();
			_InPlayLogic();
		}
	}
	
	public void ShowRewardedVideo() {
		_ShowRewardedVideo();
	}
	
	public void CacheRewardedVideo() {
		_CacheRewardedVideo();
	}
	
	/// <summary>
	/// Trace with startLevelPerShowAds = 4 and the counter at 0: starts 1 to 3 raise it and cache,
	/// and start 4 reaches 4, resets it to 0 and shows. Tutorial levels neither count nor cache.
	/// </summary>
	private void _InterstitialLogic() {
		if(!Labels.IsLevelTutorial(LevelManager.staticCurrentLevel))	{
			_eventLevelStartCounter ++;
			if(_eventLevelStartCounter >= startLevelPerShowAds) {
				_eventLevelStartCounter = 0;
				_RevmobShow();
			} else {
				_RevmobCache();
			}
		}
	}
	
	/// <summary>
	/// Asks Chartboost to cache an in-play ad at the default location, for later use through
	/// getInPlay or _Check_InPlay_InLevel.
	/// </summary>
	private void _InPlayLogic() {
		
		ChartboostSDK.Chartboost.cacheInPlay(ChartboostSDK.CBLocation.Default);
		
		
	}
	
	
	
	/// <summary>
	/// Requests a cache only when no interstitial is already loaded.
	/// </summary>
	private void _CacheInterstitial() {
		if(!_isInterstitial) {
			ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.Default);
		}
	}
	
	/// <summary>
	/// Requests a cache only when no rewarded video is already loaded.
	/// </summary>
	private void _CacheRewardedVideo() {
		if(!_isRewardedVideo) {
			ChartboostSDK.Chartboost.cacheRewardedVideo(ChartboostSDK.CBLocation.Default);
		}
	}
	
	private void _ShowInterstitial() {
		if(_isInterstitial) {
			ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.Default);
		}
	}
	
	/// <summary>
	/// Calls show without an availability check; callers can test isRewardedVideo first.
	/// </summary>
	private void _ShowRewardedVideo() {
		ChartboostSDK.Chartboost.showRewardedVideo(ChartboostSDK.CBLocation.Default);
	}
	
	private bool _isInterstitial {
		get {
			return ChartboostSDK.Chartboost.hasInterstitial(ChartboostSDK.CBLocation.Default);
		}
	}
	
	private bool _isRewardedVideo {
		get {
			return ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default);
		}
	}
	
	private bool _isInPlay {
		get {
			return ChartboostSDK.Chartboost.hasInPlay(ChartboostSDK.CBLocation.Default);
		}
	}
	
	/// <summary>
	/// Returns null unless Chartboost has an in-play ad cached and Labels enables in-play.
	/// </summary>
	public ChartboostSDK.CBInPlay getInPlay {
		get {
			if(_isInPlay && Labels.IsUseInPlay()) {
				return ChartboostSDK.Chartboost.getInPlay(ChartboostSDK.CBLocation.Default);
			}
			return null;
		}
	}
	
	public bool isRewardedVideo {
		get {
			return ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default);
		}
	}
	
	/// <summary>
	/// True while any Chartboost view is on screen.
	/// </summary>
	public bool isViewShowing {
		get {
			return ChartboostSDK.Chartboost.isAnyViewVisible();
		}
	}
	
	private void _RevmobCache() {
		try {
			if(_revMobFullscreen == null) {
				_revMobFullscreen = _revMob.CreateFullscreen();
			}
		} catch (System.Exception e) {
			
		}
	}
	
	/// <summary>
	/// Shows the ready fullscreen, keeps it as the last one for later hiding, then creates a fresh
	/// one at once for the next show. If creation throws, the exception is swallowed and the field
	/// may stay null until the next cache or show.
	/// </summary>
	private void _RevmobShow() {
		try {
			if(_revMobFullscreen == null) {
				_revMobFullscreen = _revMob.CreateFullscreen();
			}
			if(_revMobFullscreen != null) {
				_revMobFullscreen.Show();
				_revMobFullscreenLast = _revMobFullscreen;
				_revMobFullscreen = _revMob.CreateFullscreen();
			}
		} catch (System.Exception e) {
			
		}
	}
	
	private void _RevmobHide() {
		try {
			if(_revMobFullscreen != null) {
				_revMobFullscreen.Hide();
			}
		} catch (System.Exception e) {
			
		}
	}
	
	public static void DebugLog(string message) {
		Debug.Log(message);
	}
	
	#region required
	
	/// <summary>
	/// The failure event carries the impression error as its single payload object.
	/// </summary>
	private void didFailToLoadRewardedVideo(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error) {
		DebugLog(string.Format("didFailToLoadRewardedVideo: {0} at location {1}", error, location));
		Ref.mess.Send(GameEvent.REWARDED_VIDEO_FAIL, new MessageEvent(new object[]{error}));
	}

	private void didCompleteRewardedVideo(ChartboostSDK.CBLocation location, int reward) {
		DebugLog(string.Format("didCompleteRewardedVideo: reward {0} at location {1}", reward, location));
		Ref.mess.Send(GameEvent.REWARDED_VIDEO_COMPLETE);
	}

	/// <summary>
	/// Display locks the GUI, which deactivates the tk2dUIManager object, and dismiss unlocks it;
	/// if a dismiss never arrives, the GUI stays off until AppManager unlocks it on the next scene
	/// load.
	/// </summary>
	private void didDisplayRewardedVideo(ChartboostSDK.CBLocation location) {
		DebugLog("didDisplayRewardedVideo: " + location);
		AppManager.SetLockGui(true);
		if(Ref.mess != null) {
			Ref.mess.Send(GameEvent.SET_STATE_ADS_VIEW);
		}
	}

	/// <summary>
	/// REWARDED_VIDEO_DISMISS is sent before the state event, and only when the messenger exists.
	/// </summary>
	private void didDismissRewardedVideo(ChartboostSDK.CBLocation location) {
		DebugLog("didDismissRewardedVideo: " + location);
		AppManager.SetLockGui(false);
		if(Ref.mess != null) {
			Ref.mess.Send(GameEvent.REWARDED_VIDEO_DISMISS);
			Ref.mess.Send(GameEvent.SET_STATE_ADS_VIEW);
		}
	}

	private void didDisplayInterstitial(ChartboostSDK.CBLocation location) {
		DebugLog("didDisplayInterstitial: " + location);
		AppManager.SetLockGui(true);
		if(Ref.mess != null) {
			Ref.mess.Send(GameEvent.SET_STATE_ADS_VIEW);
		}
	}

	private void didDismissInterstitial(ChartboostSDK.CBLocation location) {
		DebugLog("didDismissInterstitial: " + location);
		AppManager.SetLockGui(false);
		if(Ref.mess != null) {
			Ref.mess.Send(GameEvent.SET_STATE_ADS_VIEW);
		}
	}

	private void didCacheInPlay(ChartboostSDK.CBLocation location) {
		DebugLog("didCacheInPlay called: " + location);
	}
	
	private void didFailToLoadInPlay(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error) {
		DebugLog(string.Format("didFailToLoadInPlay: {0} at location: {1}", error, location));
	}
	

	#endregion

	#region recommended

	

	/// <summary>
	/// Returns true, so Chartboost is never stopped from showing a rewarded video.
	/// </summary>
	private bool shouldDisplayRewardedVideo(ChartboostSDK.CBLocation location) {
		DebugLog("shouldDisplayRewardedVideo: " + location);
		return true;
	}

	private void didCloseRewardedVideo(ChartboostSDK.CBLocation location) {
		DebugLog("didCloseRewardedVideo: " + location);
	}

	private void didClickRewardedVideo(ChartboostSDK.CBLocation location) {
		DebugLog("didClickRewardedVideo: " + location);
	}

	private void didCacheRewardedVideo(ChartboostSDK.CBLocation location) {
		DebugLog("didCacheRewardedVideo: " + location);
	}

	private void didFailToLoadInterstitial(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError  error) {
		DebugLog(string.Format("didFailToLoadInterstitial: {0} at location {1}", error, location));
	}

	private void didCloseInterstitial(ChartboostSDK.CBLocation location) {
		DebugLog("didCloseInterstitial: " + location);
	}

	private void didClickInterstitial(ChartboostSDK.CBLocation location) {
		DebugLog("didClickInterstitial: " + location);
	}

	private void didCacheInterstitial(ChartboostSDK.CBLocation location) {
		DebugLog("didCacheInterstitial: " + location);
	}
	
	/// <summary>
	/// Returns true, so interstitials are never blocked.
	/// </summary>
	private bool shouldDisplayInterstitial(ChartboostSDK.CBLocation location) {
		DebugLog("shouldDisplayInterstitial: " + location);
		return true;
	}
	
	private void didFailToLoadMoreApps(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error) {
		DebugLog(string.Format("didFailToLoadMoreApps: {0} at location: {1}", error, location));
	}

	/// <summary>
	/// Mirrors the interstitial dismiss by unlocking the GUI and sending the state event.
	/// </summary>
	private void didDismissMoreApps(ChartboostSDK.CBLocation location) {
		DebugLog(string.Format("didDismissMoreApps at location: {0}", location));
		AppManager.SetLockGui(false);
		if(Ref.mess != null) {
			Ref.mess.Send(GameEvent.SET_STATE_ADS_VIEW);
		}
	}

	private void didCloseMoreApps(ChartboostSDK.CBLocation location) {
		DebugLog(string.Format("didCloseMoreApps at location: {0}", location));
	}

	private void didClickMoreApps(ChartboostSDK.CBLocation location) {
		DebugLog(string.Format("didClickMoreApps at location: {0}", location));
	}

	private void didCacheMoreApps(ChartboostSDK.CBLocation location) {
		DebugLog(string.Format("didCacheMoreApps at location: {0}", location));
	}

	/// <summary>
	/// Returns true, so the more-apps page is never blocked.
	/// </summary>
	private bool shouldDisplayMoreApps(ChartboostSDK.CBLocation location) {
		DebugLog(string.Format("shouldDisplayMoreApps at location: {0}", location));
		return true;
	}

	/// <summary>
	/// Locks the GUI like the other display callbacks; didDismissMoreApps releases it.
	/// </summary>
	private void didDisplayMoreApps(ChartboostSDK.CBLocation location) {
		DebugLog("didDisplayMoreApps: " + location);
		AppManager.SetLockGui(true);
		if(Ref.mess != null) {
			Ref.mess.Send(GameEvent.SET_STATE_ADS_VIEW);
		}
	}
	
	private void didFailToRecordClick(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error) {
		DebugLog(string.Format("didFailToRecordClick: {0} at location: {1}", error, location));
	}

	private void didPauseClickForConfirmation() {
		DebugLog("didPauseClickForConfirmation called");
	}

	private void willDisplayVideo(ChartboostSDK.CBLocation location) {
		DebugLog("willDisplayVideo: " + location);
	}
	#endregion
	
	/// <summary>
	/// The Chartboost events are static, so each handler added here must be removed in OnDisable,
	/// or the SDK would keep calling this component after it is disabled or destroyed.
	/// </summary>
	private void OnEnable() {
		ChartboostSDK.Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
		ChartboostSDK.Chartboost.didDismissInterstitial += didDismissInterstitial;
		ChartboostSDK.Chartboost.didCloseInterstitial += didCloseInterstitial;
		ChartboostSDK.Chartboost.didClickInterstitial += didClickInterstitial;
		ChartboostSDK.Chartboost.didCacheInterstitial += didCacheInterstitial;
		ChartboostSDK.Chartboost.shouldDisplayInterstitial += shouldDisplayInterstitial;
		ChartboostSDK.Chartboost.didDisplayInterstitial += didDisplayInterstitial;
		
		ChartboostSDK.Chartboost.didFailToLoadMoreApps += didFailToLoadMoreApps;
		ChartboostSDK.Chartboost.didDismissMoreApps += didDismissMoreApps;
		ChartboostSDK.Chartboost.didCloseMoreApps += didCloseMoreApps;
		ChartboostSDK.Chartboost.didClickMoreApps += didClickMoreApps;
		ChartboostSDK.Chartboost.didCacheMoreApps += didCacheMoreApps;
		ChartboostSDK.Chartboost.shouldDisplayMoreApps += shouldDisplayMoreApps;
		ChartboostSDK.Chartboost.didDisplayMoreApps += didDisplayMoreApps;
		
		ChartboostSDK.Chartboost.didFailToRecordClick += didFailToRecordClick;
		
		//[RewardedVideo Delegate Methods]
		//Required
		ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
		ChartboostSDK.Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
		//Recommended
		ChartboostSDK.Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
		ChartboostSDK.Chartboost.didClickRewardedVideo += didClickRewardedVideo;
		ChartboostSDK.Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
		ChartboostSDK.Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideo;
		//Only if you are rewarding the user with virtual currency
		ChartboostSDK.Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
		//Optional
		ChartboostSDK.Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideo;
		
		ChartboostSDK.Chartboost.didCacheInPlay += didCacheInPlay;
		ChartboostSDK.Chartboost.didFailToLoadInPlay += didFailToLoadInPlay;

		ChartboostSDK.Chartboost.didPauseClickForConfirmation += didPauseClickForConfirmation;
		ChartboostSDK.Chartboost.willDisplayVideo += willDisplayVideo;
	}
	
	/// <summary>
	/// Removes exactly the handlers added in OnEnable.
	/// </summary>
	private void OnDisable() {
		ChartboostSDK.Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
		ChartboostSDK.Chartboost.didDismissInterstitial -= didDismissInterstitial;
		ChartboostSDK.Chartboost.didCloseInterstitial -= didCloseInterstitial;
		ChartboostSDK.Chartboost.didClickInterstitial -= didClickInterstitial;
		ChartboostSDK.Chartboost.didCacheInterstitial -= didCacheInterstitial;
		ChartboostSDK.Chartboost.shouldDisplayInterstitial -= shouldDisplayInterstitial;
		ChartboostSDK.Chartboost.didDisplayInterstitial -= didDisplayInterstitial;
		
		ChartboostSDK.Chartboost.didFailToLoadMoreApps -= didFailToLoadMoreApps;
		ChartboostSDK.Chartboost.didDismissMoreApps -= didDismissMoreApps;
		ChartboostSDK.Chartboost.didCloseMoreApps -= didCloseMoreApps;
		ChartboostSDK.Chartboost.didClickMoreApps -= didClickMoreApps;
		ChartboostSDK.Chartboost.didCacheMoreApps -= didCacheMoreApps;
		ChartboostSDK.Chartboost.shouldDisplayMoreApps -= shouldDisplayMoreApps;
		ChartboostSDK.Chartboost.didDisplayMoreApps -= didDisplayMoreApps;

		
		ChartboostSDK.Chartboost.didFailToRecordClick -= didFailToRecordClick;
		
		//[RewardedVideo Delegate Methods]
		//Required
		ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
		ChartboostSDK.Chartboost.didDismissRewardedVideo -= didDismissRewardedVideo;
		//Recommended
		ChartboostSDK.Chartboost.didCloseRewardedVideo -= didCloseRewardedVideo;
		ChartboostSDK.Chartboost.didClickRewardedVideo -= didClickRewardedVideo;
		ChartboostSDK.Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
		ChartboostSDK.Chartboost.shouldDisplayRewardedVideo -= shouldDisplayRewardedVideo;
		//Only if you are rewarding the user with virtual currency
		ChartboostSDK.Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
		//Optional
		ChartboostSDK.Chartboost.didDisplayRewardedVideo -= didDisplayRewardedVideo;
		
		ChartboostSDK.Chartboost.didCacheInPlay -= didCacheInPlay;
		ChartboostSDK.Chartboost.didFailToLoadInPlay -= didFailToLoadInPlay;
		
		ChartboostSDK.Chartboost.didPauseClickForConfirmation -= didPauseClickForConfirmation;
		ChartboostSDK.Chartboost.willDisplayVideo -= willDisplayVideo;
	}
}
