/*
 * Builds, shows and tears down a scrolling shop list, and routes each row's button to a purchase
 * path. Show creates the screen, then appends rows in a fixed order: crystal packs (skipped once
 * infinite crystals are owned), unowned items, owned items and a promo-code row. It then slides
 * the screen in with a tween. AddItem and AddItemPromo place each row from the current size of
 * _items and resize the scroll content, so the order of calls decides the layout. Clicks lead to a
 * store purchase, a rewarded video, Tapjoy offers or a spend of coins, and the owned or infinite
 * states restyle or remove rows in place. Message listeners added in Show and _BuyIemCrystal are
 * removed in Hide and OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;
using System.Linq;

public class ShopSubScreen : UISubScreen
{
	/// <summary>
	/// Height of one list row. Row n sits at y = -(n+1)*240 - 5, so the first row is at -245 and
	/// the third at -725.
	/// </summary>
	private const float ELEMENT_HEIGHT = 240;
	private const float HORIZONT_BORDER = 10;
	/// <summary>
	/// Also used as a divisor of 16 when turning view or row widths into sprite scales, and
	/// subtracted from single-column row scales.
	/// </summary>
	private const float RIGHT_SCROLL_BORDER = 16;
	/// <summary>
	/// Height of the header bar. The scroll area starts below it, and the visible scroll length is
	/// reduced by it.
	/// </summary>
	private const float HEAD_HEIGHT = 104;
	
	public GameObject				itemShop;
	public GameObject				itemShopCrystal;
	public GameObject				itemShopPromo;
	
	private tk2dUIScrollableArea	_scrollableArea;
	/// <summary>
	/// Pairs each row's id with its "Container" child, not the instantiated root. The count picks
	/// the next row's slot and column, and the ids are looked up again by _ForceToInfinity and
	/// _ForceToBuyItem.
	/// </summary>
	private List<Tuple<string, Transform>>	_items;
	private TextMesh				_totalCrystalCounterText;
	private Transform				_backButton;
	/// <summary>
	/// Stored so that _RefreshScrollableArea and _ForceToInfinity know the column count without
	/// being passed it.
	/// </summary>
	private bool					_isDouble;

	public override void	Show()
	{
		// Tap points are refreshed before the list is built, whenever Tapjoy is present.
		if (Ref.tapjoy != null) {
			Ref.tapjoy.RefreshTapPoints();
		}
		RegisterToShow();
		// Cancels any _TryRewardedShow retry still pending from an earlier visit.
		CancelInvoke();
		Rect			view = Ref.levelCamera.view;
		_screen = (Instantiate(screen) as GameObject).transform;
		_screen.parent = transform;
		// Starts one view height below its place; the tween at the end moves it to zero, so it
		// slides up into view.
		_screen.localPosition = new Vector3(0, -view.height);
		_screen.localRotation = Quaternion.identity;
		Transform		trans = _screen.FindChild("Scroll");
		trans.localPosition = new Vector3(0, view.height / 2 - HEAD_HEIGHT);
		_scrollableArea = trans.FindChild("LevelContainer").GetComponent<tk2dUIScrollableArea>();
		_items = new List<Tuple<string, Transform>>();
		bool			isDouble = Reference.Get<PortailScreen>().isLandscape;
		// These queries are deferred and run during the foreach loops below. Every shop item id
		// must resolve through GetItem, because isCrystal is read on the result.
		var				crystalPacks = Labels.shopItems.Where(p => Ref.iap.GetItem(p.id).isCrystal);
		var				otherItems = Labels.shopItems.Where(p => !Ref.iap.GetItem(p.id).isCrystal);
		var				boughtItems = otherItems.Where(p => Ref.iap.IsBuyItem(p.id));
		var				notBoughtItems = otherItems.Where(p => !Ref.iap.IsBuyItem(p.id));
		_isDouble = isDouble;
		// With infinite crystals owned, no crystal rows are built at all.
		if (!Ref.iap.isInfinityCrystals) {
			foreach (var item in crystalPacks.OrderBy(p => p.shopPosition)) {
				// Passing true selects the crystal prefab and keeps the row out of the owned
				// (greyed) styling.
				AddItem(item, isDouble, true);
			}
		}
		foreach (var item in notBoughtItems.OrderBy(p => p.shopPosition)) {
			AddItem(item, isDouble);
		}
		foreach (var item in boughtItems.OrderBy(p => p.shopPosition)) {
			AddItem(item, isDouble);
		}
		// Added after all items so the promo-code row is always the last slot.
		AddItemPromo(isDouble);
		tk2dBaseSprite	head = _screen.FindChild("Head").GetComponent<tk2dBaseSprite>();
		BoxCollider		boxCollider = _screen.FindChild("Head").GetComponent<BoxCollider>();
		Transform		counter = _screen.FindChild("Head/Text");
		counter.localPosition = new Vector3(30, 52);
		boxCollider.center = new Vector3(view.width, HEAD_HEIGHT) / 2;
		boxCollider.size = new Vector3(view.width, HEAD_HEIGHT, boxCollider.size.z);
		_totalCrystalCounterText = _screen.FindChild("Head/TotalCrystalCounter/Text").GetComponent<TextMesh>();
		// Called with null to fill and position the coin counter once; later updates come from
		// SET_CRYSTAL.
		_OnChangeCrystal(null);
		head.scale = new Vector3(view.width / 8, 13);
		head.transform.localPosition = new Vector3(-view.width / 2, view.height / 2 - HEAD_HEIGHT);
		tk2dBaseSprite background = _screen.FindChild("Background").GetComponent<tk2dBaseSprite>();
		background.scale = new Vector3(view.width, view.height) / RIGHT_SCROLL_BORDER;
		Transform		headDown = _screen.FindChild("Head/SpriteDown");
		// SetY(0.5f) * 2 keeps double the background's x scale and gives a y scale of 1.
		headDown.GetComponent<tk2dBaseSprite>().scale = background.scale.SetY(0.5f) * 2;
		Transform		headUp = _screen.FindChild("Head/SpriteUp");
		headUp.GetComponent<tk2dBaseSprite>().scale = background.scale.SetY(0.5f) * 2;
		headUp.transform.localPosition = new Vector3(0, 96);
		_backButton = _screen.FindChild("BackShopButton");
		_backButton.localPosition = new Vector3(-view.width / 2 + 100, -view.height / 2 + 100);
		// The time-independent update lets the slide play even while the game's time scale is
		// zero. When it finishes, _ShopCompleteShow announces the shop.
		HOTween.To(_screen, 0.4f, new TweenParms().Prop("localPosition", Vector3.zero).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInOutSine).OnComplete(_ShopCompleteShow).AutoKill(true));
		Ref.mess.Listen(GameEvent.SET_CRYSTAL, _OnChangeCrystal);
	}

	private void	_ShopCompleteShow()
	{
		// Hide clears _screen, so SHOP_SHOW is not sent for a screen that is already leaving.
		if (_screen != null) {
			Ref.mess.Send(GameEvent.SHOP_SHOW);
		}
	}

	public void		AddItemPromo(bool isDouble)
	{
		Rect			view = Ref.levelCamera.view;
		// In two-column mode an even count means the left column. For example, with 5 rows already
		// present the promo goes in the right column (x = 5) at y = -(5/2+1)*240 - 5 = -725. In
		// single-column mode it goes at -(5+1)*240 - 5 = -1445.
		bool			isLeftColumn = _items.Count % 2 == 0;
		Transform		item = (Instantiate(itemShopPromo) as GameObject).transform;
		item.parent = _scrollableArea.contentContainer.transform;
		if (isDouble) {
			item.localPosition = new Vector3(isLeftColumn ? -view.width / 2 + HORIZONT_BORDER : 5, -(_items.Count / 2 + 1) * ELEMENT_HEIGHT - 5);
		} else {
			item.localPosition = new Vector3(-view.width / 2 + HORIZONT_BORDER, -(_items.Count + 1) * ELEMENT_HEIGHT - 5);
		}
		Transform		container = item.FindChild("Container");
		container.gameObject.name = "PROMOCODEButton";
		BoxCollider		boxCollider = container.collider as BoxCollider;
		if (isDouble) {
			// The collider covers half the view minus 20 in two-column mode and the full view
			// minus 148 in single-column mode.
			boxCollider.center = new Vector3(view.width / 4 - HORIZONT_BORDER, 120);
			boxCollider.size = new Vector3(view.width / 2 - 20, ELEMENT_HEIGHT, boxCollider.size.z);
		} else {
			boxCollider.center = new Vector3(view.width / 2 - HORIZONT_BORDER - 64, 120);
			boxCollider.size = new Vector3(view.width - 148, ELEMENT_HEIGHT, boxCollider.size.z);
		}
		Transform		bck = container.FindChild("Background");
		Transform		click = container.FindChild("Click");
		// scale.x * 8 is used as the row's pixel width further down. For a 1000-wide view,
		// two-column gives 960/16 = 60 (480 wide) and single-column gives 980/8 - 16 = 106.5 (852
		// wide).
		Vector3			scale = isDouble ? new Vector3((view.width - 40) / RIGHT_SCROLL_BORDER, 28, 1) : new Vector3((view.width - 20) / 8 - RIGHT_SCROLL_BORDER, 28, 1);
		tk2dBaseSprite	square = bck.GetComponent<tk2dBaseSprite>();
		square.scale = scale;
		click.GetComponent<tk2dBaseSprite>().scale = scale;
		Transform		scrollPane = container.FindChild("ScrollPane");
		if (isDouble) {
			// The side pane only exists in single-column mode, where it sits just right of the
			// background's right edge.
			scrollPane.gameObject.SetActive(false);
		} else {
			Transform		scene = scrollPane.transform;
			scene.localPosition = new Vector3(scale.x * 8 + HORIZONT_BORDER, scene.localPosition.y);
			scene.GetComponent<tk2dSprite>().scale = new Vector3(14.75f, 28);
		}
		TextMeshLocalization	textMeshLoc = container.FindChild("Head").GetComponent<TextMeshLocalization>();
		TextMesh				startTextMesh = container.FindChild("Head/Head").GetComponent<TextMesh>();
		// Title and description wrap widths come from half the row width, scale.x * 4, minus fixed
		// insets.
		textMeshLoc.wrapSize = scale.x * 4 - 202.5f;
		textMeshLoc.Force("promoCode");
		startTextMesh.GetComponent<TextMeshLocalization>().ForceFontSelect();
		// The localized title is copied into the inner Head/Head mesh after that mesh picks its
		// font.
		startTextMesh.text = textMeshLoc.GetComponent<TextMesh>().text;
		TextMeshLocalization	descronTextMesh = container.FindChild("Text").GetComponent<TextMeshLocalization>();
		descronTextMesh.wrapSize = scale.x * 4 - 127.5f;
		descronTextMesh.Force("promoCodeText");
		float			symbolsOffset = Reference.Get<LocalizationManager>().isSymbolLanguage ? 25 : HORIZONT_BORDER;
		// The description goes below the title's rendered height, with a gap of 25 for symbol
		// languages and 10 otherwise.
		descronTextMesh.transform.localPosition = descronTextMesh.transform.localPosition.SetY(textMeshLoc.transform.localPosition.y - textMeshLoc.GetComponent<TextMesh>().Size().y - symbolsOffset);
		_items.Add(new Tuple<string, Transform>("PROMOCODE", container));
		_RefreshScrollableArea();
		_scrollableArea.VisibleAreaLength = view.height - HEAD_HEIGHT - 170;
	}

	public void		AddItem(Labels.ShopItemDetail item, bool isDouble, bool isCrystal = false)
	{
		Rect			view = Ref.levelCamera.view;
		bool			isLeftColumn = _items.Count % 2 == 0;
		// True only for a non-crystal item that is already owned. Such rows are greyed and show
		// BuyThis instead of a price.
		bool			isIAP = Ref.iap.IsBuyItem(item.id) && !isCrystal;
		Transform		element = (Instantiate(isCrystal ? itemShopCrystal : itemShop) as GameObject).transform;
		element.parent = _scrollableArea.contentContainer.transform;
		if (isDouble) {
			element.localPosition = new Vector3(isLeftColumn ? -view.width / 2 + HORIZONT_BORDER : 5, -(_items.Count / 2 + 1) * ELEMENT_HEIGHT - 5);
		} else {
			element.localPosition = new Vector3(-view.width / 2 + HORIZONT_BORDER, -(_items.Count + 1) * ELEMENT_HEIGHT - 5);
		}
		Transform		container = element.FindChild("Container");
		container.gameObject.name = item.id + "Button";
		BoxCollider		boxCollider = container.collider as BoxCollider;
		if (isDouble) {
			boxCollider.center = new Vector3(view.width / 4 - HORIZONT_BORDER, 120);
			boxCollider.size = new Vector3(view.width / 2 - 20, ELEMENT_HEIGHT, boxCollider.size.z);
		} else {
			boxCollider.center = new Vector3(view.width / 2 - HORIZONT_BORDER - 64, 120);
			boxCollider.size = new Vector3(view.width - 148, ELEMENT_HEIGHT, boxCollider.size.z);
		}
		if (!string.IsNullOrEmpty(item.icon)) {
			container.FindChild("Icon").GetComponent<tk2dBaseSprite>().SetSprite(item.icon);
		}
		Transform		bck = container.FindChild("Background");
		Transform		click = container.FindChild("Click");
		Vector3			scale = isDouble ? new Vector3((view.width - 40) / RIGHT_SCROLL_BORDER, 28, 1) : new Vector3((view.width - 20) / 8 - RIGHT_SCROLL_BORDER, 28, 1);
		tk2dBaseSprite	square = bck.GetComponent<tk2dBaseSprite>();
		square.scale = scale;
		if (isIAP) {
			// Owned rows get a fully transparent click overlay and a grey background. Other rows
			// get an overlay sized to the background.
			click.GetComponent<tk2dBaseSprite>().color = new Color(1, 1, 1, 0);
			square.color = new Color(0.32f, 0.36f, 0.32f);
		} else {
			click.GetComponent<tk2dBaseSprite>().scale = scale;
		}
		Transform		scrollPane = container.FindChild("ScrollPane");
		if (isDouble) {
			scrollPane.gameObject.SetActive(false);
		} else {
			Transform		scene = scrollPane.transform;
			scene.localPosition = new Vector3(scale.x * 8 + HORIZONT_BORDER, scene.localPosition.y);
			scene.GetComponent<tk2dSprite>().scale = new Vector3(14.75f, 28);
		}
		TextMeshLocalization	textMeshLoc = container.FindChild("Head").GetComponent<TextMeshLocalization>();
		TextMesh				startTextMesh = container.FindChild("Head/Head").GetComponent<TextMesh>();
		textMeshLoc.wrapSize = scale.x * 4 - 202.5f;
		textMeshLoc.Force(item.name);
		startTextMesh.GetComponent<TextMeshLocalization>().ForceFontSelect();
		startTextMesh.text = textMeshLoc.GetComponent<TextMesh>().text;
		TextMeshLocalization	descronTextMesh = container.FindChild("Text").GetComponent<TextMeshLocalization>();
		descronTextMesh.wrapSize = scale.x * 4 - 127.5f;
		// Description arguments depend on the id: crystal3 gets ∞ and a price, crystal0-2 get a
		// count and a price, and crystal4 gets only a count. Every other id, crystal5 included,
		// takes the plain description.
		if (item.isCrystal && (item.id == "crystal0" || item.id == "crystal1" || item.id == "crystal2" || item.id == "crystal3" || item.id == "crystal4")) {
			if (item.id == "crystal3") {
				descronTextMesh.Force(item.description, "∞", item.costMoney + "$");
			} else if (item.id == "crystal0" || item.id == "crystal1" || item.id == "crystal2") {
				descronTextMesh.Force(item.description, item.cost, item.costMoney + "$");
			} else {
				descronTextMesh.Force(item.description, item.cost);
			}
		} else {
			descronTextMesh.Force(item.description);
		}
		float			symbolsOffset = Reference.Get<LocalizationManager>().isSymbolLanguage ? 25 : HORIZONT_BORDER;
		descronTextMesh.transform.localPosition = descronTextMesh.transform.localPosition.SetY(textMeshLoc.transform.localPosition.y - textMeshLoc.GetComponent<TextMesh>().Size().y - symbolsOffset);
		Transform		total = container.FindChild("TotalCrystalCounter");
		Transform		buyThis = container.FindChild("BuyThis");
		if (!isIAP) {
			if (total != null) {
				int		cost = item.cost;
				TextMesh	totalTextMesh = total.FindChild("Text").GetComponent<TextMesh>();
				// Prices use at least two digits (5 becomes "05", 120 stays "120"). -1 shows ∞, -2
				// shows nothing, and any other negative leaves the prefab's text.
				if (cost >= 0) {
					totalTextMesh.text = item.cost.ToString("00");
				} else if (cost == -1) {
					totalTextMesh.text = "∞";
				} else if (cost == -2) { 
					totalTextMesh.text = "";
				}
				Vector3		size = total.GetSpriteBound().size;
				// Right-aligns the counter: x = row width - counter width - 10.
				total.localPosition = new Vector3(scale.x * 8 - size.x - HORIZONT_BORDER, 181);
			}
			if (buyThis != null) {
				buyThis.gameObject.SetActive(false);
			}
		} else {
			if (buyThis != null) {
				Vector3		size = buyThis.GetSpriteBound().size;
				tk2dSprite	c_scale = container.FindChild("Background").GetComponent<tk2dSprite>();
				// Reads the background scale set above, so this must come after square.scale is
				// assigned.
				buyThis.localPosition = new Vector3(c_scale.scale.x * 8 - size.x - 14, 181);
			}
			if (total != null) {
				total.gameObject.SetActive(false);
			}
		}
		_items.Add(new Tuple<string, Transform>(item.id, container));
		_RefreshScrollableArea();
		_scrollableArea.VisibleAreaLength = view.height - HEAD_HEIGHT - 170;
	}

	private void	_RefreshScrollableArea()
	{
		// Rows times height plus a border. For 7 rows that is ceil(3.5) = 4 rows, 4*240 + 10 =
		// 970, in two-column mode, and 7*240 + 10 = 1690 in single-column mode.
		_scrollableArea.ContentLength = Mathf.Ceil(_items.Count / (_isDouble ? 2f : 1)) * ELEMENT_HEIGHT + HORIZONT_BORDER;
	}

	public override void	Hide()
	{
		// Does nothing when the screen is not shown, so repeated calls are harmless.
		if (_screen != null) {
			CancelInvoke();
			BoxCollider		boxCollider = _screen.FindChild("Locker").GetComponent<BoxCollider>();
			boxCollider.size = boxCollider.size.SetZ(boxCollider.size.z * 2);
			_items.Clear();
			// Stops a still-running show tween so it does not fight the hide tween over
			// localPosition.
			HOTween.Kill(_screen);
			// Slides left by one view width. The GameObject is passed as a tween parameter because
			// _screen is cleared on the next line, and _DestroyI needs it.
			HOTween.To(_screen, 0.3f, new TweenParms().Prop("localPosition", new Vector3(-Ref.levelCamera.view.width, 0)).UpdateType(UpdateType.TimeScaleIndependentUpdate).Ease(EaseType.EaseInOutSine).OnComplete(_DestroyI, _screen.gameObject).AutoKill(true));
			_screen = null;
			Ref.mess.Remove(GameEvent.SET_CRYSTAL, _OnChangeCrystal);
			// Also drops the video and Tapjoy listeners that _BuyIemCrystal may have added.
			Ref.mess.Remove(GameEvent.REWARDED_VIDEO_COMPLETE, _REWARDED_VIDEO_COMPLETE);
			Ref.mess.Remove(GameEvent.REWARDED_VIDEO_DISMISS, _REWARDED_VIDEO_DISMISS);
			Ref.mess.Remove(GameEvent.REWARDED_VIDEO_FAIL, _REWARDED_VIDEO_FAIL);
			Ref.mess.Remove(GameEvent.TAPJOY_FAIL, _TAPJOY_FAIL);
			Ref.mess.Send(GameEvent.SHOP_HIDE);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		// The messenger may already be gone when this object is destroyed during teardown.
		if (Ref.mess != null) {
			Ref.mess.Remove(GameEvent.SET_CRYSTAL, _OnChangeCrystal);
			Ref.mess.Remove(GameEvent.REWARDED_VIDEO_COMPLETE, _REWARDED_VIDEO_COMPLETE);
			Ref.mess.Remove(GameEvent.REWARDED_VIDEO_DISMISS, _REWARDED_VIDEO_DISMISS);
			Ref.mess.Remove(GameEvent.REWARDED_VIDEO_FAIL, _REWARDED_VIDEO_FAIL);
			Ref.mess.Remove(GameEvent.TAPJOY_FAIL, _TAPJOY_FAIL);
		}
	}

	private void	_OnChangeCrystal(MessageEvent e)
	{
		_totalCrystalCounterText.text = Labels.coinText;
		Transform	trans = _totalCrystalCounterText.transform.parent;
		Vector3		size = trans.GetSpriteBound().size;
		// The counter is right-aligned 30 units from the view's edge. Its width changes with the
		// text, so the position is recomputed on every change.
		trans.localPosition = new Vector3(Ref.levelCamera.view.width - size.x - 30, 52);
	}

	private void	_DestroyI(TweenEvent e)
	{
		// parms[0] is the screen object that Hide passed to OnComplete.
		GameObject	screenObject = e.parms[0] as GameObject;
		GameObject.Destroy(screenObject);
	}

	protected override void	_OnButtonClick(string id)
	{
		switch (id) {
		// Fixed crystal ids go to _BuyIemCrystal, and PROMOCODE opens the promo-code screen. Any
		// other id is treated as an item paid for with coins.
		case "BackShop":
			Hide();
			break;
		case "crystal0":
		case "crystal1":
		case "crystal2":
		case "crystal3":
		case "crystal4":
		case "crystal5":
			_BuyIemCrystal(id);
			break;
		case "PROMOCODE":
			Reference.Get<PromocodeSubScreen>().Show();
			break;
		default:
			_BuyItem(id);
			break;
		}
	}
	
	private void	_BuyIemCrystal(string id)
	{
		Labels.ShopItemDetail	shopItem = Ref.iap.GetItem(id);
		if (shopItem != null && shopItem.isCrystal) {
			switch (id) {
			case "crystal0":
			case "crystal1":
			case "crystal2":
			case "crystal3":
				// Removing before adding leaves exactly one subscription of each handler, however
				// many times a pack is tapped.
				Ref.iap.failBuy -= iap_failBuy;
				Ref.iap.succeedBuy -= iap_succeedBuy;
				Ref.iap.failBuy += iap_failBuy;
				Ref.iap.succeedBuy += iap_succeedBuy;
				// The store purchase uses the item's skuId, not its shop id.
				Ref.iap.Buy(shopItem.skuId);
				break;
			case "crystal4":
				// The loading message goes up first. _TryRewardedShow plays the video only while
				// that message is still showing, so closing it cancels the attempt.
				Reference.Get<MessageSubScreen>().Show("loadingVideo");
				Ref.mess.Listen(GameEvent.REWARDED_VIDEO_COMPLETE, _REWARDED_VIDEO_COMPLETE);
				Ref.mess.Listen(GameEvent.REWARDED_VIDEO_DISMISS, _REWARDED_VIDEO_DISMISS);
				Ref.mess.Listen(GameEvent.REWARDED_VIDEO_FAIL, _REWARDED_VIDEO_FAIL);
				Ref.ads.CacheRewardedVideo();
				_TryRewardedShow();
				break;
			case "crystal5":
				Ref.mess.Listen(GameEvent.TAPJOY_FAIL, _TAPJOY_FAIL);
				if (Ref.tapjoy != null) {
					Ref.tapjoy.ShowOffers();
				} else {
					// Without Tapjoy the failure message is shown at once through the same
					// handler.
					_TAPJOY_FAIL(null);
				}
				break;
			}
		}
	}

	void	iap_succeedBuy(string sku)
	{
		// Looks up the item by sku; an unknown sku is ignored. The sku "crystal3" unlocks infinite
		// crystals and removes the crystal rows. Any other known sku adds its cost to the coins.
		Labels.ShopItemDetail	item = Labels.shopItems.FirstOrDefault(p => p.skuId == sku);
		if (item != null) {
			if (sku == "crystal3") {
				Ref.iap.BuyItemInfinity();
				_ForceToInfinity();
			} else {
				Labels.coin += item.cost;
			}
		}
	}

	void	iap_failBuy(int errorCode, string errorMessage)
	{
		Reference.Get<MessageSubScreen>().Show("buyCrystalFail", errorMessage);
	}

	private void _REWARDED_VIDEO_COMPLETE(MessageEvent e)
	{
		// The reward is the cost value of crystal4. The loading message is closed only if it is
		// still the one shown.
		Labels.coin += Ref.iap.GetItem("crystal4").cost;
		MessageSubScreen	scr = Reference.Get<MessageSubScreen>();
		if (scr.isShow && scr.textId == "loadingVideo") {
			scr.Hide();
		}
	}
	
	private void _REWARDED_VIDEO_DISMISS(MessageEvent e)
	{
		MessageSubScreen	scr = Reference.Get<MessageSubScreen>();
		if (scr.isShow && scr.textId == "loadingVideo") {
			scr.Hide();
		}
	}
	
	private void _REWARDED_VIDEO_FAIL(MessageEvent e)
	{
		MessageSubScreen	scr = Reference.Get<MessageSubScreen>();
		if (scr.isShow && scr.textId == "loadingVideo") {
			scr.Hide();
			// Runs only while the loading message is up. It maps the impression error onto a
			// message id, and any error not listed shows the generic one.
			switch (e.Get<ChartboostSDK.CBImpressionError>())
			{
			case ChartboostSDK.CBImpressionError.NoAdFound:
				scr.Show("videoNoAdFound");
				break;
			case ChartboostSDK.CBImpressionError.InternetUnavailable:
				scr.Show("videoNetworkFailure");
				break;
			case ChartboostSDK.CBImpressionError.UserCancellation:
				scr.Show("videoUserCancellation");
				break;
			default:
				scr.Show("videoOtherError");
				break;
			}
		}
	}

	private void	_TAPJOY_FAIL(MessageEvent e)
	{
		Reference.Get<MessageSubScreen>().Show("tapjoyFail");
	}

	private void	_TryRewardedShow()
	{
		// Polls every 0.3 s until a video is ready, and only while a message screen is shown.
		// Closing the message ends the polling, and Show and Hide cancel any pending retry.
		if (Ref.ads.isRewardedVideo) {
			MessageSubScreen	scr = Reference.Get<MessageSubScreen>();
			if (scr.isShow && scr.textId == "loadingVideo") {
				Ref.ads.ShowRewardedVideo();
			}
		} else {
			if (Reference.Get<MessageSubScreen>().isShow) {
				Invoke(_TryRewardedShow, 0.3f);
			}
		}
	}

	private void	_BuyItem(string id)
	{
		// Owned items and crystal ids are ignored. With 50 coins and a cost of 80 the player sees
		// notEnough; with 100 coins, 20 remain after the purchase.
		if (!Ref.iap.IsBuyItem(id)) {
			Labels.ShopItemDetail	item = Ref.iap.GetItem(id);
			if (item != null && !item.isCrystal) {
				if (Labels.coin < item.cost) {
					Reference.Get<MessageSubScreen>().Show("notEnough");
				} else {
					Labels.coin -= item.cost;
					Ref.iap.BuyItem(id);
					// Restyles the existing row as owned instead of rebuilding the list.
					_ForceToBuyItem(item.id);
					Ref.sound.PlaySfx("BuyItem", 1);
				}
			}
		}
	}

	private void	_ForceToInfinity()
	{
		Tuple<string, Transform>[]	buyItems = _items.Where(p => p.Item1.StartsWith("crystal")).ToArray();
		_items.RemoveAll(p => p.Item1.StartsWith("crystal"));
		foreach (var item in buyItems) {
			// Item2 is the Container, so its parent is the whole instantiated row.
			Destroy(item.Item2.parent.gameObject);
		}
		// Moves the remaining Containers up by the rows removed. For 5 crystal rows that is 5/2 =
		// 2 rows (480) in two-column mode and 1200 in single-column mode.
		Vector3		offset = new Vector3(0, (_isDouble ? buyItems.Length / 2 : buyItems.Length) * ELEMENT_HEIGHT);
		foreach (var item in _items) {
			item.Item2.localPosition += offset;
		}
		_RefreshScrollableArea();
	}

	private void	_ForceToBuyItem(string itemId)
	{
		// Expects a row with this id; First throws if there is none. The steps below repeat the
		// owned styling from AddItem.
		Transform		trans = _items.First(p => p.Item1 == itemId).Item2;
		trans.FindChild("TotalCrystalCounter").gameObject.SetActive(false);
		Transform		buyThis = trans.FindChild("BuyThis");
		buyThis.gameObject.SetActive(true);
		Vector3			size = buyThis.GetSpriteBound().size;
		tk2dSprite		c_scale = trans.FindChild("Background").GetComponent<tk2dSprite>();
		buyThis.localPosition = new Vector3(c_scale.scale.x * 8 - size.x - 14, 181);
		Transform		click = trans.FindChild("Click");
		click.GetComponent<tk2dBaseSprite>().color = new Color(1, 1, 1, 0);
		Transform		bck = trans.FindChild("Background");
		bck.GetComponent<tk2dBaseSprite>().color = new Color(0.32f, 0.36f, 0.32f);
	}

	protected override void	_OnAndroidBackClick()
	{
		// The Android back key does the same as the BackShop button.
		Hide();
	}
}
