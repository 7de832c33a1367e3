/*
 * Runs the dialog that buys one location with coins. Show(int) stores the location, shows the
 * dialog and subscribes to BUY_LOCATION, so any broadcast of that event closes it. _Hide removes
 * that subscription. Buying checks ownership and then coins, deducts the cost, marks the item
 * bought and loads the first level of that location.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuyLocationSubScreen : UISubScreen {

    /// <summary>
    /// Set by Show(int). Used for both the price label and the purchase.
    /// </summary>
    private int _location;

    public void Show(int location) {
        // Assigned before Show() so the price text refers to this location.
        _location = location;
        Show();
        // A listener is added on every Show(int) call and removed in _Hide.
        Ref.mess.Listen(GameEvent.BUY_LOCATION, OnBuyLocation);
    }

    private void OnBuyLocation(MessageEvent e) {
        Hide();
    }

    protected override void _OnButtonClick(string id) {
        switch (id) {
            case "Cancel":
                Hide();
                break;
            case "Shop":
                Reference.Get<ShopSubScreen>().Show();
                break;
            case "BuyLocation":
                // An owned location just closes the dialog and no coins are charged.
                if (!Ref.iap.IsItemBuyLocation(_location)) {
                    var cost = Ref.iap.GetItemLocation(_location).cost;
                    if (Labels.coin >= cost) {
                        
                        Labels.coin -= cost;
                        Ref.iap.BuyItemLocation(_location);

                        // The active screen, game or menu, loads the first level.
                        if (Labels.IsGame()) {
                            Reference.Get<GameScreen>().LoadFirstLevelAtLocation(_location);
                        } else {
                            Reference.Get<MenuScreen>().LoadFirstLevelAtLocation(_location);
                        }

                        Hide();
                    } else {
                        Reference.Get<MessageSubScreen>().Show("notEnough");
                    }
                } else {
                    Hide();
                }
                break;
        }
    }

    protected override void _Hide() {
        // Guards removal when the message system is already gone.
        if (Ref.mess != null) {
            Ref.mess.Remove(GameEvent.BUY_LOCATION, OnBuyLocation);
        }
    }

    protected override void _Show() {
        _screenForm.FindChild("Buttons/BuyLocationButton/TextMesh").GetComponent<TextMeshLocalization>().Force("buyLocation", Ref.iap.GetItemLocation(_location).cost.ToString(), Localization.Get("currency").ToLower());
    }
}
