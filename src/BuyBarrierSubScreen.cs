/*
 * Runs the dialog that spends coins to unlock a level barrier. The buy button deducts the cost,
 * stores the current levelComplete value and broadcasts BUY_BARRIER. During a game it also counts
 * the level as complete and loads the next one. On show, the button label is filled with the cost
 * and currency.
 */
using UnityEngine;

public class BuyBarrierSubScreen : UISubScreen {

    protected override void _OnButtonClick(string id) {
        switch (id) {
            case "Cancel":
                Hide();
                break;
            case "Shop":
                Reference.Get<ShopSubScreen>().Show();
                break;
            case "BuyBarrier":
                if (Labels.coin >= Labels.ITEM_COST_UNLOCK_BARRIER) {
                    
                    Labels.coin -= Labels.ITEM_COST_UNLOCK_BARRIER;
                    // Stores the current levelComplete value, before any increment below, as the
                    // point where the barrier was bought.
                    Ref.storage.costUnlockLevelCompleteBarrier = Ref.storage.levelComplete;
                    Ref.mess.Send(GameEvent.BUY_BARRIER);

                    // завершение уровня, когда покупаем барьер на уровне
                    if (Labels.IsGame()) {
                        // The count is raised before TryLoadNextGame is called.
                        Ref.storage.levelComplete++;
                        AppManager.TryLoadNextGame();
                    }

                    Hide();
                } else {
                    // The dialog stays open, so the player can still reach the shop.
                    Reference.Get<MessageSubScreen>().Show("notEnough");
                }
                break;
        }
    }

    protected override void _Show() {
        _screenForm.FindChild("Buttons/BuyBarrierButton/TextMesh").GetComponent<TextMeshLocalization>().Force("buyBarrier", Labels.ITEM_COST_UNLOCK_BARRIER, Localization.Get("currency").ToLower());
    }
}
