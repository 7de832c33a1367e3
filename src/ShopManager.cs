using System;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Owns what the player bought: crystal-bought items and the infinite-crystals flag are kept in
/// ObscuredPrefs; purchases for money go through the store's billing service. It never charges
/// crystals itself, callers subtract the cost first.
/// </summary>
public class ShopManager : MonoBehaviour {

	// Item ids the game data (Labels.shopItemsDetail) must use; a colour line's id is ITEM_LINE plus
	// its TypeLine name ("lineRED") and is also the name of its picker child, a paid location's id
	// is ITEM_LOCATION plus its number ("location3").
	public static readonly string ITEM_MULTILINE = "multiline";
	public static readonly string ITEM_REMOVE_ADS = "removeAds";
	public static readonly string ITEM_RECHARGE_BONUS = "rechargeBonus";
	public static readonly string ITEM_LINE = "line";
	public static readonly string ITEM_LOCATION = "location";

	private const string KEY_ITEM = "Shop:";
	private const string KEY_INFINITY = "Shop:infinityCrystals";

	public event Action<string> succeedBuy;
	public event Action<int, string> failBuy;

	public bool isMultiline {
		get { return IsBuyItem(ITEM_MULTILINE); }
	}

	public bool isRemoveAds {
		get { return IsBuyItem(ITEM_REMOVE_ADS); }
	}

	public bool isRechargeBonus {
		get { return IsBuyItem(ITEM_RECHARGE_BONUS); }
	}

	public bool isInfinityCrystals {
		get { return ObscuredPrefs.GetInt(KEY_INFINITY, 0) == 1; }
	}

	public Labels.ShopItemDetail GetItem(string id) {
		return Labels.shopItems.FirstOrDefault(p => p.id == id);
	}

	public bool IsBuyItem(string id) {
		return ObscuredPrefs.GetInt(KEY_ITEM + id, 0) == 1;
	}

	public void BuyItem(string id) {
		ObscuredPrefs.SetInt(KEY_ITEM + id, 1);
		if (id.StartsWith(ITEM_LOCATION)) {
			Ref.mess.Send(GameEvent.BUY_LOCATION);
		}
	}

	/// <summary>
	/// Asks the store for a purchase for money; its answer raises succeedBuy or failBuy.
	/// </summary>
	public void Buy(string sku) {
		Billing.Store.Purchase(sku, _OnPaid, _OnUnpaid);
	}

	public void BuyItemInfinity() {
		ObscuredPrefs.SetInt(KEY_INFINITY, 1);
		Ref.mess.Send(GameEvent.SET_CRYSTAL);
	}

	public bool IsItemBuyLocation(int location) {
		return location <= Labels.locationFreeMax || IsBuyItem(ITEM_LOCATION + location);
	}

	public Labels.ShopItemDetail GetItemLocation(int location) {
		return GetItem(ITEM_LOCATION + location);
	}

	public void BuyItemLocation(int location) {
		BuyItem(GetItemLocation(location).id);
	}

	/// <summary>
	/// Bought colour lines; grey is free and always among them.
	/// </summary>
	public Tuple<string, Labels.TypeLine>[] GetBuyColorLines() {
		return GetColorLineIds().Where(p => p.Item2 == Labels.TypeLine.GRAY || IsBuyItem(p.Item1)).ToArray();
	}

	public Tuple<string, Labels.TypeLine>[] GetColorLineIds() {
		return Labels.colorLines.Select(p => new Tuple<string, Labels.TypeLine>(ITEM_LINE + p.Item1, p.Item1)).ToArray();
	}

	private void _OnPaid(string sku) {
		if (succeedBuy != null) {
			succeedBuy(sku);
		}
	}

	private void _OnUnpaid(int errorCode, string errorMessage) {
		if (failBuy != null) {
			failBuy(errorCode, errorMessage);
		}
	}
}
